/*
 * Runs the speech helper's Program.Main through reflection on a background thread and plays the
 * game's side through string values under a per-test HKCU registry key, then checks those values
 * and the speech.log the helper writes into a per-test temp folder. The constructor builds the key
 * and folder, and Dispose stops a running helper and deletes both. speakstate carries a handshake:
 * the test sets 1, the helper answers 2, and 0 tells it to close. speakstring carries
 * volume|rate|pitch|gender|text to speak, and recogstring receives the recognised command.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using Microsoft.Win32;
using towerspeakbridge;
using Xunit;

namespace Tests
{
	// The helper swaps Console and keeps static state, so these tests run alone, one after another.
	[CollectionDefinition("Speech", DisableParallelization = true)]
	public class SpeechCollection
	{
	}

	// The speech helper in-process: Program.Main on a thread, the game's side played through the registry.
	[Collection("Speech")]
	public class SpeechTests : IDisposable
	{
		/// <summary>
		/// This is what a fully heard sentence should fill in from SetupRecognition's lists:
		/// AMERICAN ONE TWO THREE gives AAL123, TWO EIGHT gives 28 and ALFA gives A.
		/// </summary>
		const string Full = "AAL123 TAXI TO RUNWAY 28 VIA A";

		/// <summary>
		/// A new GUID for each test instance gives every test its own registry key and temp folder,
		/// so leftovers of earlier runs do not mix in.
		/// </summary>
		readonly string company = "SpeechTest" + Guid.NewGuid().ToString("N");
		readonly string product = "LightSpots_spc";
		readonly string folder;
		readonly string key;
		readonly TextWriter console = Console.Out;
		Thread main;

		public SpeechTests()
		{
			folder = Path.Combine(Path.GetTempPath(), company);
			Directory.CreateDirectory(folder);
			key = @"HKEY_CURRENT_USER\SOFTWARE\" + company + @"\" + product;
			// Environment variables are process-wide, so the helper running on a thread of this
			// process reads this path too.
			Environment.SetEnvironmentVariable("TOWERSPEAK_MIC", Path.Combine(folder, "mic.txt"));
		}

		public void Dispose()
		{
			if (main != null && main.IsAlive)
			{
				// Release the button so a recognition in progress ends before the helper does.
				Set("recogbutton", "0");
				// A condition that never holds turns this into a 400 ms wait that still answers
				// pings, so the helper stays up meanwhile.
				WaitFor(() => false, 400);
				Set("speakstate", "0");
				main.Join(5000);
			}
			Thread.Sleep(300); // the speak thread ends at its next poll
			Console.SetOut(console);
			GameTests.DeleteRegistry(company);
			Directory.Delete(folder, true);
		}

		static void RunMain(string[] args)
		{
			// Main is static and non-public, so it is reached by reflection. args is wrapped in a
			// new object[] because Invoke takes that array as the parameter list, and a bare
			// string[] would be spread over it.
			typeof(towerspeakbridge.Program).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { args });
		}

		void Start(string mode)
		{
			Recog.exited = false;
			main = new Thread(() => RunMain(new[] { company, product, mode, folder }));
			main.Start();
		}

		string Get(string name)
		{
			// Gives null while the key or value does not exist yet, and also for any value that is
			// not a string.
			return Registry.GetValue(key, name, null) as string;
		}

		void Set(string name, string value)
		{
			Registry.SetValue(key, name, value);
		}

		string Log()
		{
			// FileShare.ReadWrite lets the log be read while the helper still holds it open for
			// writing.
			using (FileStream fs = new FileStream(Path.Combine(folder, "speech.log"), FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
			using (StreamReader sr = new StreamReader(fs))
				return sr.ReadToEnd();
		}

		// Waits up to ms for cond; meanwhile answers the helper's 2 with a new ping, as the game does.
		bool WaitFor(Func<bool> cond, int ms, bool ping = true)
		{
			Stopwatch sw = Stopwatch.StartNew();
			while (sw.ElapsedMilliseconds < ms)
			{
				if (cond())
					return true;
				if (ping && Get("speakstate") == "2")
					Set("speakstate", "1");
				Thread.Sleep(10);
			}
			// A last check at the deadline, so a condition met during the final sleep still
			// counts.
			return cond();
		}

		// PRO mode: the shipped pattern file, small word lists and what the microphone hears.
		void SetupRecognition(string heard, [CallerFilePath] string here = "")
		{
			// CallerFilePath is fixed at compile time to this source file's path, so the pattern
			// file is found in the source tree next to the tests, not in the build output.
			File.Copy(Path.Combine(Path.GetDirectoryName(here), "..", "002_towerspeakbridge", "tower3d.rec"), Path.Combine(folder, "tower3d.rec"));
			File.WriteAllText(Path.Combine(folder, "mic.txt"), heard + "\n");
			// Each entry is a value, a semicolon and the words that say it, closed by a bar.
			Set("recog_numbers", "5; FIVE|90; NINER ZERO|270; TWO SEVEN ZERO|");
			Set("recog_bignumbers", "3000;3 THOUSANDS|");
			Set("recog_runways", "28;TWO EIGHT |10;ONE ZERO |");
			Set("recog_taxiways", "A;ALFA|B;BRAVO|");
			Set("recog_airplanes", "AAL123;AMERICAN ONE TWO THREE|");
			Set("speakstate", "1");
			Set("recogbutton", "1");
		}

		[Fact]
		public void SpeechStartAppendsToLog()
		{
			File.WriteAllText(Path.Combine(folder, "speech.log"), "earlier run\n");
			Set("speakstate", "0");
			Start("NORMAL");
			Assert.True(main.Join(5000));
			string log = Log();
			Assert.StartsWith("earlier run\n", log);
			Assert.Contains("Tower 3d  speak and recognition handler service", log);
			Assert.Contains("PRO MODE: False", log);
			Assert.Contains("Close from app", log);
		}

		[Fact]
		public void SpeechHandshakeAnswersPingAndClosesOnZero()
		{
			Set("speakstate", "1");
			Start("NORMAL");
			Assert.True(WaitFor(() => Get("speakstate") == "2", 3000, false));
			Set("speakstate", "1");
			Assert.True(WaitFor(() => Get("speakstate") == "2", 3000, false));
			Set("speakstate", "0");
			Assert.True(main.Join(3000));
			Assert.Contains("Close from app", Log());
		}

		[Fact]
		public void SpeechHandshakeClosesWithoutPing()
		{
			Set("speakstate", "1");
			Start("NORMAL");
			Assert.True(WaitFor(() => Get("speakstate") == "2", 3000, false));
			Stopwatch sw = Stopwatch.StartNew();
			Assert.True(main.Join(6000));
			// With no answer the helper ends on its own within 2 to 4.5 seconds, and the missing
			// Close from app line sets this apart from a requested close.
			Assert.InRange(sw.ElapsedMilliseconds, 2000, 4500);
			Assert.DoesNotContain("Close from app", Log());
		}

		[Fact]
		public void SpeechSpeaksAndClears()
		{
			Set("speakstate", "1");
			// The parts are volume|rate|pitch|gender|text: 0.5 is logged as volume=50, female as
			// gender=Female and -5 as pitch=-5Hz.
			Set("speakstring", "0.5|2|-5|female|Hello tower");
			Start("NORMAL");
			Assert.True(WaitFor(() => Get("speakstring") == "" && Log().Contains("SPEAK"), 3000));
			Assert.Contains("SPEAK gender=Female voice=Stand-in Female volume=50 rate=2 pitch=-5Hz text=Hello tower", Log());
		}

		[Fact]
		public void SpeechTextWithMarkupIsSpokenAsText()
		{
			Set("speakstate", "1");
			Set("speakstring", "1|0|0|male|Runways 28 & 10 <closed>");
			Start("NORMAL");
			Assert.True(WaitFor(() => Get("speakstring") == "" && Log().Contains("text=Runways 28 & 10 <closed>"), 3000), "markup not spoken as text");
			Set("speakstring", "1|0|0|male|Next");
			Assert.True(WaitFor(() => Get("speakstring") == "" && Log().Contains("text=Next"), 3000), "speech loop ended");
		}

		[Fact]
		public void SpeechPatternWithEmptyPartsRecognized()
		{
			SetupRecognition("american one two three go around");
			File.WriteAllText(Path.Combine(folder, "tower3d.rec"), "#airplane1;;GO AROUND;\n");
			Start("PRO");
			Assert.True(WaitFor(() => Get("recogstring") == "AAL123 GO AROUND", 8000), "recogstring: " + Get("recogstring"));
		}

		[Fact]
		public void SpeechRecognitionWritesFilledCommand()
		{
			SetupRecognition("american one two three taxi to runway two eight via alfa");
			Start("PRO");
			Assert.True(WaitFor(() => Get("recogstring") == Full, 8000));
		}

		[Fact]
		public void SpeechWrongArgumentCountPrintsBannerOnly()
		{
			StringWriter sw = new StringWriter();
			Console.SetOut(sw);
			RunMain(new[] { company, product, "PRO" });
			Assert.Contains("it works only with Tower3d game", sw.ToString());
			Assert.False(File.Exists(Path.Combine(folder, "speech.log")));
		}

		[Fact]
		public void SpeechVolumeZeroIsSilent()
		{
			Set("speakstate", "1");
			Set("speakstring", "0|0|0|male|Not heard");
			Start("NORMAL");
			// A volume of 0 is taken and cleared but never spoken or logged, and the next request
			// shows the loop goes on.
			Assert.True(WaitFor(() => Get("speakstring") == "", 3000));
			Set("speakstring", "1|0|0|male|Heard");
			Assert.True(WaitFor(() => Log().Contains("text=Heard"), 3000));
			Assert.DoesNotContain("Not heard", Log());
		}

		[Fact]
		public void SpeechWaitsWhileRecognitionButtonHeld()
		{
			SetupRecognition("");
			Set("speakstring", "1|0|0|male|After release");
			Start("PRO");
			WaitFor(() => false, 800);
			Assert.Equal("1|0|0|male|After release", Get("speakstring"));
			Assert.DoesNotContain("After release", Log());
			Set("recogbutton", "0");
			Assert.True(WaitFor(() => Log().Contains("text=After release"), 3000));
		}

		[Fact]
		public void SpeechSlotNotHeardIsLeftOut()
		{
			SetupRecognition("american one two three taxi to runway");
			Start("PRO");
			// The expected text ends at RUNWAY, because the runway number and taxiway that were
			// not heard add no words.
			Assert.True(WaitFor(() => Get("recogstring") == "AAL123 TAXI TO RUNWAY", 8000));
		}

		[Fact]
		public void SpeechResultUnderConfidenceBarIgnored()
		{
			// Words marked '?' are heard unclearly: the final result has 4 of 11 clear words.
			SetupRecognition("american one two three taxi? to? runway? two? eight? via? alfa?");
			Start("PRO");
			bool full = false;
			Assert.True(WaitFor(() => Get("recogstring") == "AAL123", 8000));
			// full |= latches, so if Full shows up at any poll it counts, even if recogstring
			// changes again afterwards.
			WaitFor(() => (full |= Get("recogstring") == Full), 2500);
			Assert.False(full);
		}
	}
}
