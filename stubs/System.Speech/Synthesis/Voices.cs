// Stand-in for the installed-voice descriptions of System.Speech.Synthesis (InstalledVoice, VoiceInfo, VoiceGender, VoiceAge).
using System.Globalization;

namespace System.Speech.Synthesis
{
	public enum VoiceGender
	{
		NotSet,
		Male,
		Female,
		Neutral
	}

	public enum VoiceAge
	{
		NotSet = 0,
		Child = 10,
		Teen = 15,
		Adult = 30,
		Senior = 65
	}

	public class InstalledVoice
	{
		internal InstalledVoice(VoiceInfo info)
		{
			VoiceInfo = info;
		}

		public bool Enabled { get { return true; } }
		public VoiceInfo VoiceInfo { get; private set; }
	}

	public class VoiceInfo
	{
		internal VoiceInfo(string name, VoiceGender gender)
		{
			Name = name;
			Gender = gender;
			Id = name.Replace(" ", "_");
		}

		public string Name { get; private set; }
		public string Id { get; private set; }
		public VoiceGender Gender { get; private set; }
		/// <summary>
		/// Description, Age and Culture are fixed here, whereas System.Speech reads them from the
		/// installed voice.
		/// </summary>
		public string Description { get { return Name + " - English (United States)"; } }
		public VoiceAge Age { get { return VoiceAge.Adult; } }
		public CultureInfo Culture { get { return CultureInfo.GetCultureInfo("en-US"); } }
	}
}
