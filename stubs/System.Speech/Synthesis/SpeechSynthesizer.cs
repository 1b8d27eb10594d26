// Stand-in for System.Speech.Synthesis.SpeechSynthesizer: instead of speaking, it writes one line per utterance to Console.
using System;
using System.Collections.ObjectModel;
using System.Text;
using System.Xml;

namespace System.Speech.Synthesis
{
	public class SpeechSynthesizer
	{
		static readonly InstalledVoice[] voices =
		{
			new InstalledVoice(new VoiceInfo("Stand-in Male", VoiceGender.Male)),
			new InstalledVoice(new VoiceInfo("Stand-in Female", VoiceGender.Female)),
		};

		InstalledVoice voice = voices[0];
		int volume = 100;
		int rate;

		public int Volume
		{
			get { return volume; }
			set
			{
				if (value < 0 || value > 100)
					throw new ArgumentOutOfRangeException("value", value, "Volume must be between 0 and 100.");
				volume = value;
			}
		}

		public int Rate
		{
			get { return rate; }
			set
			{
				if (value < -10 || value > 10)
					throw new ArgumentOutOfRangeException("value", value, "Rate must be between -10 and 10.");
				rate = value;
			}
		}

		public ReadOnlyCollection<InstalledVoice> GetInstalledVoices()
		{
			return new ReadOnlyCollection<InstalledVoice>(voices);
		}

		// Picks the first installed voice of that gender and keeps the current one when none fits.
		public void SelectVoiceByHints(VoiceGender gender)
		{
			foreach (InstalledVoice v in voices)
				if (v.VoiceInfo.Gender == gender)
				{
					voice = v;
					return;
				}
		}

		// The audio device is the console.
		public void SetOutputToDefaultAudioDevice()
		{
		}

		// Malformed XML throws XmlException; a root other than <speak> throws FormatException.
		public void SpeakSsml(string textToSpeak)
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(textToSpeak);
			XmlElement root = doc.DocumentElement;
			if (root.LocalName != "speak" || root.NamespaceURI != "http://www.w3.org/2001/10/synthesis")
				throw new FormatException("The SSML root element must be <speak> in the synthesis namespace.");

			StringBuilder text = new StringBuilder();
			string pitch = null;
			Collect(root, "default", text, ref pitch);

			Console.WriteLine("SPEAK gender=" + voice.VoiceInfo.Gender + " voice=" + voice.VoiceInfo.Name
				+ " volume=" + volume + " rate=" + rate + " pitch=" + (pitch ?? "default")
				+ " text=" + string.Join(" ", text.ToString().Split((char[])null, StringSplitOptions.RemoveEmptyEntries)));
		}

		// Gathers the spoken text; the pitch is the one of the prosody element around the first text.
		static void Collect(XmlNode node, string curpitch, StringBuilder text, ref string pitch)
		{
			if (node is XmlElement el && el.LocalName == "prosody" && el.HasAttribute("pitch"))
				curpitch = el.GetAttribute("pitch");

			foreach (XmlNode child in node.ChildNodes)
			{
				if (child is XmlText || child is XmlCDataSection)
				{
					if (child.Value.Trim().Length == 0)
						continue;
					if (pitch == null)
						pitch = curpitch;
					text.Append(' ').Append(child.Value);
				}
				else if (child is XmlElement)
					Collect(child, curpitch, text, ref pitch);
			}
		}
	}
}
