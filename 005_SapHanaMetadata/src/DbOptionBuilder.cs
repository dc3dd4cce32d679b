using System;
using System.Collections.Generic;
using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>The driver's option table: Config sets an option, the getters read it back with a default.</summary>
	internal class DbOptionBuilder
	{
		private readonly Dictionary<DbOptions, object> options = new Dictionary<DbOptions, object>();

		public void Config(DbOptions option, object value)
		{
			lock (options)
			{
				options[option] = value;
			}
		}

		/// <summary>The value set for the option, or null.</summary>
		public object GetConfig(DbOptions option)
		{
			lock (options)
			{
				object value;
				return options.TryGetValue(option, out value) ? value : null;
			}
		}

		public bool GetConfigAsBoolean(DbOptions option)
		{
			return GetConfigAsBoolean(option, false);
		}

		/// <summary>A bool value as is; a text value through the usual true/false words.</summary>
		public bool GetConfigAsBoolean(DbOptions option, bool defaultValue)
		{
			object value = GetConfig(option);
			if (value is bool)
			{
				return (bool)value;
			}
			return value == null ? defaultValue : StringUtil.St(Convert.ToString(value), defaultValue);
		}

		/// <summary>A text value as is, a list joined with commas, null when unset.</summary>
		public string GetConfigAsString(DbOptions option)
		{
			object value = GetConfig(option);
			if (value is string[])
			{
				return string.Join(",", (string[])value);
			}
			return value == null ? null : Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
		}
	}
}
