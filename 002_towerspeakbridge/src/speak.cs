/*
 * Speaks text that the host writes into the registry value "speakstring" as
 * volume|rate|pitch|gender|text. Loop polls every 100 ms and waits while the value is empty or the
 * recognition button is held; it then clears the value and passes the fields to Say. Say calls
 * Setup for voice, volume, rate and pitch, then speaks SSML through the default audio device.
 * SpeakSsml blocks, so no new message is read until speech ends. The constructor logs the
 * installed voices, and CloseAll clears the run flag that ends the loop.
 */
using System;
using System.Speech.Synthesis;
using System.Threading;
using System.Globalization;
using Microsoft.Win32;

namespace towerspeakbridge
{
    class Speak
    {
        /// <summary>
        /// SSML template with FREQ and MYTEXT placeholders; Setup copies it into BASE on every call
        /// so each message starts from fresh placeholders.
        /// </summary>
        static string BASE_ori = "<?xml version=\"1.0\"?> <speak version=\"1.0\" xmlns=\"http://www.w3.org/2001/10/synthesis\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xsi:schemaLocation=\"http://www.w3.org/2001/10/synthesis http://www.w3.org/TR/speech-synthesis/synthesis.xsd\" xml:lang=\"en-US\">  <prosody pitch=\"FREQHz\">MYTEXT</prosody></speak>";
        static string BASE;
        public static bool run;
        public static SpeechSynthesizer synth;


        public Speak ()
        {
            run = true;
            DumpVoices();
        }
		
		

		public void Loop()
		{
            Console.SetOut(Program.writer);
            try
            {                
                Thread.CurrentThread.CurrentCulture = CultureInfo.GetCultureInfo("en-US");
                synth = new SpeechSynthesizer();
                synth.SetOutputToDefaultAudioDevice();
                
                while (run)
                {
                    Thread.Sleep(100);
                    string v = Registry.GetValue("HKEY_CURRENT_USER\\SOFTWARE\\"+Program.companyName+"\\"+Program.productName, "speakstring", "") as String;

                    // While the button is held the value is left in place, so a message queued
                    // during recognition is spoken after release.
                    if (!(v != null && v.Length > 0) || (Program.recog !=null && Program.recog.GetRecogBTNState()))   // don't say if recog button down
                        continue;

                    // Cleared before speaking so the same message is not read again on the next
                    // pass.
                    Registry.SetValue("HKEY_CURRENT_USER\\SOFTWARE\\"+Program.companyName+"\\"+Program.productName, "speakstring", "");

                    // Say expects five fields; a '|' inside the text splits it further, and only
                    // the part before it is spoken.
                    string[] vals=v.Split('|');
                    Say(vals);                    
                }
            }
            catch (Exception exc)
            {
                Console.WriteLine("EXCEPTION base:" + exc.Message);
                Console.WriteLine("EXCEPTION src:" + exc.Source);
                Console.WriteLine("EXCEPTION stack:" + exc.StackTrace);                
            }
        }

        public void CloseAll()
        {
            run = false;
        }


        
        public void Setup(float volume, int speed, int pitch, bool female)
        {            
            BASE = BASE_ori;
            
			if (female)
                synth.SelectVoiceByHints(VoiceGender.Female);
			else
                synth.SelectVoiceByHints(VoiceGender.Male);
				
            // Volume arrives as a fraction, e.g. 0.5 becomes 50. Rate is passed through unchanged,
            // and SpeechSynthesizer accepts only -10 to 10.
            synth.Volume = (int)(volume * 100.0f);
            synth.Rate = speed;

            // Positive pitch gets an explicit '+': 5 gives pitch="+5Hz", -3 gives "-3Hz" and 0
            // gives "0Hz".
            if (pitch>0)
                BASE=BASE.Replace("FREQ", "+" + pitch.ToString(CultureInfo.InvariantCulture));
            else 
                BASE=BASE.Replace("FREQ", pitch.ToString(CultureInfo.InvariantCulture));
        }


        public void DumpVoices()
        {
            Console.WriteLine("Installed voices:");
            // Loop creates its own synthesizer later, and that one replaces this instance.
            synth = new SpeechSynthesizer();
            System.Collections.ObjectModel.ReadOnlyCollection<InstalledVoice> voices= synth.GetInstalledVoices();
            
            for (int i = 0; i < voices.Count; ++i)
            {
                VoiceInfo voiceInfo = voices[i].VoiceInfo;
                Console.WriteLine("------------------------------------------------------------------------");
                Console.WriteLine("idx: " + i + " enabled: " + voices[i].Enabled + "\n " + voiceInfo.Name + ", " + voiceInfo.Description);
                Console.WriteLine(" gender: " + voiceInfo.Gender + "   age: " + voiceInfo.Age + "   language: "+voiceInfo.Culture.ThreeLetterWindowsLanguageName+"/"+voiceInfo.Culture.ThreeLetterISOLanguageName+"/"+voiceInfo.Culture.TwoLetterISOLanguageName);
                Console.WriteLine(" id: " + voiceInfo.Id);
            }

            Console.WriteLine("------------------------------------------------------------------------");
        }

        void Say (string[] args)
        {            
            // A volume of zero means nothing is spoken; float.Parse uses this thread's en-US
            // culture, so the decimal mark is '.'.
            if (float.Parse(args[0]) == 0)
                return;

            Setup(float.Parse(args[0]), int.Parse(args[1]), int.Parse(args[2]), args[3].Equals("female"));
            // The text is escaped for XML, so characters like '<' or '&' are spoken as text.
            BASE = BASE.Replace("MYTEXT", System.Security.SecurityElement.Escape(args[4]));
            synth.SpeakSsml(BASE);
        }
    }	
}
