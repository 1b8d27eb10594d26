// Stand-in for System.Speech.Recognition.SpeechRecognitionEngine: hears one utterance from the stand-in microphone per RecognizeAsync and matches its words against the loaded grammars.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;

namespace System.Speech.Recognition
{
	public enum AudioState
	{
		Stopped,
		Silence,
		Speech
	}

	public enum RecognizeMode
	{
		/// <summary>
		/// Only Single exists in this stub; the real enum also has Multiple, which keeps
		/// recognizing until the engine is stopped.
		/// </summary>
		Single
	}

	public class SpeechRecognitionEngine
	{
		// How long the stand-in speaker takes for one word.
		const int WordMilliseconds = 50;

		readonly List<Grammar> grammars = new List<Grammar>();
		bool input;
		volatile bool stop;
		volatile AudioState audioState = AudioState.Stopped;

		/// <summary>
		/// The culture is ignored here, unlike the real engine, which throws when no recognizer for
		/// that culture is installed.
		/// </summary>
		public SpeechRecognitionEngine(CultureInfo culture)
		{
		}

		public event EventHandler<SpeechRecognizedEventArgs> SpeechRecognized;
		public event EventHandler<SpeechHypothesizedEventArgs> SpeechHypothesized;
		public event EventHandler<RecognizeCompletedEventArgs> RecognizeCompleted;

		public AudioState AudioState
		{
			get { return audioState; }
		}

		// The silence after the last word that ends the utterance.
		public TimeSpan EndSilenceTimeout { get; set; } = TimeSpan.FromMilliseconds(150);

		/// <summary>
		/// A null grammar is added as is in this stub, while the real engine throws
		/// ArgumentNullException.
		/// </summary>
		public void LoadGrammar(Grammar grammar)
		{
			lock (grammars)
				grammars.Add(grammar);
		}

		public void SetInputToDefaultAudioDevice()
		{
			input = true;
		}

		public void RecognizeAsync(RecognizeMode mode)
		{
			if (!input)
				throw new InvalidOperationException("Cannot perform this operation while the recognizer has no audio input.");
			if (grammars.Count == 0)
				throw new InvalidOperationException("No grammar is loaded.");
			if (audioState != AudioState.Stopped)
				throw new InvalidOperationException("Cannot perform this operation while the recognizer is doing recognition.");

			stop = false;
			audioState = AudioState.Silence;
			Thread t = new Thread(Listen);
			t.IsBackground = true;
			t.Start();
		}

		// The microphone stops; what was heard so far is still recognised and RecognizeCompleted follows.
		public void RecognizeAsyncStop()
		{
			stop = true;
		}

		void Listen()
		{
			string[] heard = Microphone.Listen(() => stop);
			if (heard != null)
			{
				List<string> wl = new List<string>();
				List<bool> cl = new List<bool>();
				foreach (string w in heard)
					if (Hearing.Normalize(w).Length > 0)
					{
						wl.Add(Hearing.Normalize(w));
						cl.Add(!w.EndsWith("?"));
					}
				string[] words = wl.ToArray();
				bool[] clear = cl.ToArray();

				audioState = AudioState.Speech;
				int count = 0;
				bool fits = true;
				while (count < words.Length && !stop)
				{
					Thread.Sleep(WordMilliseconds);
					count++;
					if (fits)
					{
						RecognitionResult hypothesis = Match(words, clear, count, true);
						fits = hypothesis != null;
						if (fits && SpeechHypothesized != null)
							SpeechHypothesized(this, new SpeechHypothesizedEventArgs(hypothesis));
					}
				}

				audioState = AudioState.Silence;
				if (!stop)
					Thread.Sleep(EndSilenceTimeout);

				// An utterance that fits no path of the grammars is rejected: no SpeechRecognized.
				RecognitionResult result = count > 0 ? Match(words, clear, count, false) : null;
				if (result != null && SpeechRecognized != null)
					SpeechRecognized(this, new SpeechRecognizedEventArgs(result));
			}

			audioState = AudioState.Stopped;
			if (RecognizeCompleted != null)
				RecognizeCompleted(this, new RecognizeCompletedEventArgs());
		}

		RecognitionResult Match(string[] words, bool[] clear, int count, bool prefix)
		{
			lock (grammars)
				return new Hearing(words, clear, count, prefix).Match(grammars);
		}
	}
}
