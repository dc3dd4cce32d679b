using System.IO;
using System.Text;

namespace SapHana.Metadata
{
	/// <summary>
	/// Writes the log files of a secure EDI exchange: each file is the log file name (without
	/// extension) plus a suffix such as ".log". With no file name set, nothing is written.
	/// </summary>
	internal class LogFileWriter
	{
		private readonly SecureEdiHandler owner;
		private string fileName = "";

		public LogFileWriter(SecureEdiHandler owner)
		{
			this.owner = owner;
		}

		public string GetFileName()
		{
			return fileName;
		}

		public void SetFileName(string value)
		{
			fileName = value ?? "";
		}

		public void Append(string suffix, string text)
		{
			if (fileName.Length == 0 || string.IsNullOrEmpty(text))
			{
				return;
			}
			string directory = System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(fileName + suffix));
			if (!string.IsNullOrEmpty(directory))
			{
				Directory.CreateDirectory(directory);
			}
			File.AppendAllText(fileName + suffix, text, Encoding.UTF8);
		}

		/// <summary>Adds a line to the exchange's ".log" file.</summary>
		public void WriteMessage(string text)
		{
			Append(".log", text + ConnectionContext.NewLine);
		}
	}
}
