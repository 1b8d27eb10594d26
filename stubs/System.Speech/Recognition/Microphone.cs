// Stand-in for the default audio input device: a microphone that hears the first line of the text file named by TOWERSPEAK_MIC.
using System;
using System.IO;
using System.Threading;

namespace System.Speech.Recognition
{
	internal static class Microphone
	{
		public const string Variable = "TOWERSPEAK_MIC";

		// Waits until the file (named when listening starts) holds a line and returns its words, or null
		// when stopped first. A word ending in '?' was heard unclearly.
		public static string[] Listen(Func<bool> stopped)
		{
			string file = Environment.GetEnvironmentVariable(Variable);
			while (!stopped())
			{
				string line = ReadLine(file);
				if (line != null)
					return line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
				Thread.Sleep(50);
			}
			return null;
		}

		static string ReadLine(string file)
		{
			if (string.IsNullOrEmpty(file) || !File.Exists(file))
				return null;
			try
			{
				using (FileStream fs = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
				using (StreamReader sr = new StreamReader(fs))
				{
					string line;
					while ((line = sr.ReadLine()) != null)
						if (line.Trim().Length > 0)
							return line;
				}
			}
			catch (IOException)
			{
			}
			return null;
		}
	}
}
