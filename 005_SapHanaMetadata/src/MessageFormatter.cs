using System;
using System.Globalization;
using SapHana.Metadata;

/// <summary>
/// Formats messages with string.Format placeholders and builds the EvaluationException raised
/// with them. Messages passed with a table are first looked up in it for the current UI
/// language; the tables hold translations for K only, so other languages keep the given text.
/// </summary>
internal static class MessageFormatter
{
	public const string K = "ja";

	public const string DefaultLanguage = K;

	/// <summary>
	/// Without arguments the format is returned as it is, so braces need no escaping.
	/// </summary>
	public static string i(string format, params object[] args)
	{
		if (format == null || args == null || args.Length == 0)
		{
			return format;
		}
		return string.Format(CultureInfo.CurrentCulture, format, args);
	}

	public static string Format(string format, params object[] args)
	{
		return i(format, args);
	}

	public static EvaluationException i(string category, string format, object[] args)
	{
		return new EvaluationException(category, i(format, args));
	}

	public static EvaluationException CreateException(string category, string format, object[] args)
	{
		return i(category, format, args);
	}

	public static EvaluationException G(string category, string format, Exception inner, object[] args)
	{
		return new EvaluationException(category, i(format, args), inner);
	}

	public static string Format(ErrorFactoryBase messages, string message, object[] args)
	{
		return i(messages.Localize(CultureInfo.CurrentUICulture.TwoLetterISOLanguageName, message), args);
	}

	public static string n(ErrorFactoryBase messages, string message, object[] args)
	{
		return Format(messages, message, args);
	}

	public static EvaluationException CreateException(ErrorFactoryBase messages, string category, string message, object[] args)
	{
		return new EvaluationException(category, Format(messages, message, args));
	}

	public static EvaluationException R(ErrorFactoryBase messages, string category, string message, object[] args)
	{
		return CreateException(messages, category, message, args);
	}
}
