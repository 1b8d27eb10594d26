/*
 * Listens on the default microphone for spoken commands and publishes the matched command text in
 * the registry value "recogstring". Loop builds an en-US grammar through CreateCommands, which
 * reads word lists from registry values via CreateKey and command patterns from tower3d.rec in the
 * folder given to the constructor. Loop then polls "recogbutton", starting one recognition on a
 * press and stopping it on release. Recognized and hypothesized results with confidence 0.5 or
 * more pass through HandleText, which scores the spoken text against every pattern line and
 * rebuilds the best line with its slot values; SetRecogString then stores that text. keypairs and
 * cmds are filled while the grammar is built and read later by the callbacks, and the static run
 * and exited flags form the shutdown handshake with Program.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;
using System.Speech.Recognition;
using System.Speech.Recognition.SrgsGrammar;
using System.Speech.Synthesis;
using System.Threading;
using System.Globalization;

namespace towerspeakbridge
{
    class Recog
    {
        SpeechRecognitionEngine rec;
        string path;
        /// <summary>
        /// Cleared by CloseAll from the main thread; Loop checks it between setup steps and on
        /// every poll pass.
        /// </summary>
        public static bool run;
        /// <summary>
        /// Set on every exit from Loop; Program waits on it before closing the log.
        /// </summary>
        public static bool exited;
        /// <summary>
        /// Every non-empty line of the pattern file in file order, including lines that
        /// CreateCommands left out of the grammar; HandleText's winner index points into this
        /// array.
        /// </summary>
        string[] cmds;

        /// <summary>
        /// One grammar item recorded by CreateKey: key is the item's semantic value and val the
        /// phrase that is spoken, both carrying the slot's space suffix.
        /// </summary>
        class Stringblock
        {
            public string key;
            public string val;
            public Stringblock (string k, string v)
            {
                key=k;
                val=v;
            }
        }

        List<Stringblock> keypairs;

        /// <summary>
        /// Each pass turns every double space into one, so five passes collapse runs of up to 32
        /// spaces, e.g. four spaces become two and then one.
        /// </summary>
        void SetRecogString(string rcs)
        {
            rcs=rcs.Replace("  ", " ");
            rcs=rcs.Replace("  ", " ");
            rcs=rcs.Replace("  ", " ");
            rcs=rcs.Replace("  ", " ");
            rcs=rcs.Replace("  ", " ");
            Registry.SetValue("HKEY_CURRENT_USER\\SOFTWARE\\"+Program.companyName+"\\"+Program.productName, "recogstring", rcs);
        }

        public bool GetRecogBTNState()
        {
            // Only the exact string "1" counts as pressed; an absent value reads as "0".
            // Speak.Loop calls this as well.
            String v = Registry.GetValue("HKEY_CURRENT_USER\\SOFTWARE\\"+Program.companyName+"\\"+Program.productName, "recogbutton", "0") as String;
            return v.Equals("1");
        }


        public Recog(string p)
        {
            path=p;
            run=true;
            // Empties recogstring before the thread starts, so no text from before is left in the
            // value.
            SetRecogString("");
        }

        /// <summary>
        /// Splits pattern parts into words on spaces and on ';'.
        /// </summary>
        char[] fullsep={' ', ';'};
        /// <summary>
        /// The button state last acted on; cb_End resets it to false when a recognition completes,
        /// so a button still held starts a new recognition.
        /// </summary>
        private bool prevbtn=false;
        
        /// <summary>
        /// Parallel arrays: key1[i] is a slot token as written in pattern lines, and key2[i] is the
        /// semantic key CreateKey names for it (list name plus 1-based slot number). HandleText
        /// tries the pairs in this order.
        /// </summary>
        string[] key1={"#airplane1", "#runway1",    "#runway2",    "#taxiway1",   "#taxiway2",   "#taxiway3",   "#taxiway4",   "#taxiway5",   "#taxiway6",   "#number1",        "#number2",        "#bignumber1",};
        string[] key2={"recog_airplanes1", "recog_runways1", "recog_runways2", "recog_taxiways1", "recog_taxiways2", "recog_taxiways3", "recog_taxiways4", "recog_taxiways5", "recog_taxiways6", "recog_numbers1", "recog_numbers2", "recog_bignumbers1"};

        /// <summary>
        /// Returns null when part is not k1 or the slot was not recognised, so the caller tries the
        /// next pair. Otherwise the slot's spoken phrase in testresult is replaced by "*".
        /// </summary>
        string RemoveKeystring(string testresult, string part, string k1, string k2, RecognitionResult result)
        {
            if (part.Equals(k1) && result.Semantics.ContainsKey(k2))
            {
                // The semantic value is mapped back to its spoken phrase through GetKeypairVal,
                // and Replace then swaps every occurrence of that phrase, not only the first.
                string key=result.Semantics[k2].Value.ToString();
                string val=GetKeypairVal(key).Trim();
                testresult=testresult.Replace(val, "*");
                Console.WriteLine("len+1: "+k1+"  key: "+key+"   val: " + val + "   remaining: "+testresult);
                return testresult;
            }

            return null;
        }

        /// <summary>
        /// Set to 50 after a final result; Loop counts it down once per 51 ms pass, about 2.5 s,
        /// before reacting to the button again.
        /// </summary>
        int holdtimer=0;

        // result.Text contains the complete millions pronunciation i.e. million six thousand one hundred ninety two
        // but for some reason we need to take the xml tags...
        //  <SML confidence="88.00694" text="taxiway golf eight and field five" utteranceConfidence="95.57055">
	    //      <taxiway1>
        //          <taxiway1>j</taxiway1>
        //          <number1>
        //              <number1>8</number1>
        //          </number1>
        //      </taxiway1>
        //      <runway2>
        //          <runway2>36</runway2>
        //      </runway2>
	    //  </SML>


        string HandleText(RecognitionResult result)
        {
            // Results without semantic slots skip matching and are returned as spoken, so lines
            // made only of fixed words are never rebuilt.
            string testresult=result.Text;
            Console.WriteLine("REC : "+result.Text);

            if (result.Semantics!=null && result.Semantics.Count>0)
            {
                // The line with the most matched parts wins; because the test is strict, ties go
                // to the earliest line and a line matching nothing cannot win.
                int winner=-1;
                int max=0;

                int cmdidx=0;
                while (cmdidx<cmds.Length)
                {
                    bool fail=false;                    
                    testresult=cmds[cmdidx];
                    string[] commands=cmds[cmdidx].Split(';');

                    int ok_commandcount=0;
                    int ok_charactercount=0;

                    // Starts as the full spoken text and shrinks as each part is consumed, so one
                    // spoken word cannot satisfy two parts.
                    string unmatched=result.Text;
                    

                    for (int i=0; i<commands.Length; i++)
                    {
                        // An empty part, e.g. from ";;" or a trailing ';', matches nothing and
                        // is skipped, as in the grammar.
                        if (commands[i].Length>0 && commands[i][0]=='#')
                        {
                            string rest=null;

                            // Tries each slot pair until one accepts the token; a token that is
                            // not a known slot, or whose slot was not filled in this result, fails
                            // the line.
                            for (int f=0; rest==null && f<key1.Length; f++)
                            {
                                rest=RemoveKeystring(unmatched, commands[i], key1[f], key2[f], result);
                            }

                            if (rest!=null)
                            {
                                unmatched=rest;
                                ok_commandcount++;
                            }
                            else
                                fail=true;
                        }
                        else
                        {
                            // Each word must still occur in the remaining text, then its first
                            // occurrence is cut out; Contains matches substrings, so "one" is also
                            // found inside "someone".
                            string[] chars=commands[i].Split(fullsep, StringSplitOptions.RemoveEmptyEntries);
                            for (int a=0; a<chars.Length && !fail; a++)
                            {
                                if (unmatched.Contains(chars[a]))
                                {
                                    string buf=chars[a].Trim();

                                    int pos=unmatched.IndexOf(buf);
                                    unmatched=unmatched.Remove(pos, buf.Length);

                                    ok_charactercount+=(20-i)*77+(20-a)*77;
                                    // Every matched word and every filled slot adds one to the
                                    // line's count.
                                    ok_commandcount++;
                                }
                                else
                                    fail=true;
                            }
                        }

                        // A failure ends the line but keeps the parts matched so far, so a line
                        // can still win on a matching prefix.
                        if (fail)
                            break;
                    }

                    if (max<ok_commandcount)
                        {max=ok_commandcount;winner=cmdidx;}
                    cmdidx++;
                }


                if (winner>=0)
                {
                    Console.WriteLine("winner idx: "+winner);

                    testresult=cmds[winner];
                    // Example: the line "#airplane1;taxi to;#runway1" with max 4 splits into four
                    // tokens, and the loop below joins them as "#airplane1 taxi to #runway1".
                    string[] matchcommands=testresult.Split(fullsep, StringSplitOptions.RemoveEmptyEntries);
                    testresult="";


                    for (int i=0; i<max; i++)
                    {
                        if (i>0)
                            testresult+=' ';

                        testresult+=matchcommands[i];
                    }

                    // Each slot token becomes its semantic value, or is removed when the slot was
                    // not recognised.
                    for (int i=0; i<key1.Length; i++)
                    {
                        if (result.Semantics.ContainsKey(key2[i]))
                            testresult=testresult.Replace(key1[i], result.Semantics[key2[i]].Value.ToString());
                        else
                            testresult=testresult.Replace(key1[i], "");
                    }
                    
                    // Trim drops the edge space left when a slot at either end was replaced by an
                    // empty string.
                    testresult=testresult.Trim();
                    testresult=testresult.Replace(";", "");
                }

                else
                    testresult=result.Text;
            }
            return testresult;
        }


		void cb_SpeechRecognized(object sender, SpeechRecognizedEventArgs e)
		{
            // Final results under 0.5 confidence are dropped, leaving the earlier text in the
            // value.
            if (e.Result.Confidence<0.5)
                return;

            SetRecogString(HandleText(e.Result));
            // Blocks button handling for about 2.5 s so the stored result is not cleared by an
            // immediate restart while the button is still held.
            holdtimer=50;
		}


        /// <summary>
        /// Hypotheses update recogstring while the user is still speaking; unlike final results
        /// they do not start the hold timer.
        /// </summary>
        void cb_SpeechHypothesized(object sender, SpeechHypothesizedEventArgs e)
        {        
            if (e.Result.Confidence<0.5)
                return;

            SetRecogString(HandleText(e.Result));            
        }



        void cb_End(object sender, RecognizeCompletedEventArgs e)
        {
            // Lets the next poll treat a held button as a new press once the hold timer has run
            // out.
            prevbtn=false;
        }






        void AddKeypair(string k, string v)
        {
            keypairs.Add(new Stringblock(k, v));
        }

        /// <summary>
        /// Linear search in insertion order that matches k against either field and returns the
        /// phrase; the first match wins, so a value repeated across lists resolves to the earliest
        /// entry. Nothing found returns the marker "*null*".
        /// </summary>
        string GetKeypairVal(string k)
        {
            for (int i=0; i<keypairs.Count; i++)
            {
                if (k.Equals(keypairs[i].key))
                    return keypairs[i].val;

                if (k.Equals(keypairs[i].val))
                    return keypairs[i].val;
            }
            return "*null*";
        }

        /// <summary>
        /// Reads registry value regkey as "value;phrase|value;phrase|..." (a trailing '|' is
        /// allowed) and builds `indexes` slots from the same items, named regkey1, regkey2 and so
        /// on. Slot a adds a trailing spaces to both value and phrase, so "5;five" gives "5"/"five"
        /// in slot 1 and "5 "/"five " in slot 2.
        /// </summary>
        GrammarBuilder[] CreateKey(string regkey, int indexes)
        {
            Console.WriteLine("Create key: "+regkey);

            SemanticResultValue v;
            // When the value is absent, the default gives one item whose value is regkey plus "x"
            // and whose phrase is regkey itself.
            string val=Registry.GetValue("HKEY_CURRENT_USER\\SOFTWARE\\"+Program.companyName+"\\"+Program.productName, regkey, regkey+"x;"+regkey) as String;
            string[] items=val.TrimEnd('|').Split('|');

            GrammarBuilder[] slots=new GrammarBuilder[indexes];

            string idx="";
            for (int a=0; a<indexes; a++)
            {

                Choices semantic=new Choices();
                int itemnum=0;

                for (int i=0; i<items.Length; i++)
                {
                    string[] p=items[i].Split(';');
                    // Items without exactly one ';' are skipped and not counted.
                    if (p.Length==2)
                    {
                        v=new SemanticResultValue(p[1]+idx, p[0]+idx);
                        AddKeypair(p[0]+idx, p[1]+idx);
                        semantic.Add(v);
                        itemnum++;
                    }
                }

                Console.WriteLine("Add key: "+regkey+(a+1)+" itemnum: "+itemnum);
                SemanticResultKey key=new SemanticResultKey(regkey+(a+1), semantic);
                slots[a]=key.ToGrammarBuilder();
                idx+=" ";
            }

            return slots;
        }

		GrammarBuilder CreateCommands()
		{
            Console.WriteLine("-- 1 --");
            // Recreated here, so building the grammar again does not keep pairs from an earlier
            // build.
            keypairs=new List<Stringblock>();
			Console.WriteLine("CREATE COMMANDS...");




            // The slot counts must cover every index used by the tokens below, e.g. #taxiway6
            // reads taxiways[5].
            GrammarBuilder[] numbers=CreateKey("recog_numbers", 2);
            GrammarBuilder[] taxiways=CreateKey("recog_taxiways", 6);
            GrammarBuilder[] runways=CreateKey("recog_runways", 2);
            GrammarBuilder[] airplanes=CreateKey("recog_airplanes", 1);
            GrammarBuilder[] bignumbers=CreateKey("recog_bignumbers", 1);


            Console.WriteLine("Read parse file: "+path+"/tower3d.rec");
            string PATTERNS=File.ReadAllText(path + "/tower3d.rec");
            // Splitting on both '\n' and '\r' with empty entries removed handles CRLF endings and
            // drops blank lines.
            cmds=PATTERNS.Split(new char[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);            


            Choices commands=new Choices();

            for (int i=0; i<cmds.Length; i++)
            {
                // One-character lines, and lines with no ';', stay in cmds but are not added to
                // the grammar.
                if (cmds[i].Length>1)
                {
                    GrammarBuilder gb=new GrammarBuilder();

                    Console.WriteLine("PARSE: "+cmds[i]);

                    string[] parts=cmds[i].Split(';');
                    int wordcount = 0;

                    if (parts.Length>1)
                    {

                        for (int partId = 0; partId < parts.Length; ++partId)
                        {
                            if (parts[partId].Equals("#airplane1"))
                                gb.Append(airplanes[0]);

                            // runways
                            else if (parts[partId].Equals("#runway1"))
                                gb.Append(runways[0]);
                            else if (parts[partId].Equals("#runway2"))
                                gb.Append(runways[1]);

                            // taxiways                  
                            else if (parts[partId].Equals("#taxiway1"))
                                gb.Append(taxiways[0]);
                            else if (parts[partId].Equals("#taxiway2"))
                                gb.Append(taxiways[1]);
                            else if (parts[partId].Equals("#taxiway3"))
                                gb.Append(taxiways[2]);
                            else if (parts[partId].Equals("#taxiway4"))
                                gb.Append(taxiways[3]);
                            else if (parts[partId].Equals("#taxiway5"))
                                gb.Append(taxiways[4]);
                            else if (parts[partId].Equals("#taxiway6"))
                                gb.Append(taxiways[5]);


                            // numbers normal
                            else if (parts[partId].Equals("#number1"))
                                gb.Append(numbers[0]);
                            else if (parts[partId].Equals("#number2"))
                                gb.Append(numbers[1]);

                            //bignumbers
                            else if (parts[partId].Equals("#bignumber1"))
                                gb.Append(bignumbers[0]);

							// asr
							else if (parts[partId].Length>0)
							{
                                // Each word is appended separately, so the words are required in
                                // this order.
                                string[] words = parts[partId].Split(fullsep, StringSplitOptions.RemoveEmptyEntries);
								for (int j = 0; j < words.Length; ++j)
								{
									gb.Append(words[j]);
									++wordcount;

                                    Console.WriteLine("idx: "+partId+"  add txt: "+words[j]+"  cmdlen: "+wordcount);
								}
							}
						}


                        // A line made only of slot tokens adds no fixed words and is left out, so
                        // every alternative contains at least one fixed word.
                        if (wordcount>0)
					    {
    						commands.Add(gb);
                        }
                    }
				}
			}

            Console.WriteLine("-- 2 --");
			return commands.ToGrammarBuilder();
        }

        public void CloseAll()
        {
            // Only clears the flag; Loop notices it at its next check, within one 51 ms sleep once
            // it is polling.
            run=false;
        }

		public void Loop()
		{
            Console.SetOut(Program.writer);
            try
            {
                // create speech recognition engine for the en-us locale
                CultureInfo ci= CultureInfo.GetCultureInfo("en-US");
                Thread.CurrentThread.CurrentCulture = ci;
                // Creating the engine fails if no en-US recognizer is installed; that lands in the
                // outer catch, which still sets exited.
                rec = new SpeechRecognitionEngine(ci);

                GrammarBuilder cmd=CreateCommands();
                Console.WriteLine("-- 3 --");

                // These checks between slow setup steps let CloseAll end setup early, and each
                // sets exited so Program's wait finishes.
                if (!run) {    exited=true; return;    }
                Grammar grammar = new Grammar(cmd);
                if (!run) {    exited=true; return;    }
                Console.WriteLine("-- 4 --");

                if (!run) {    exited=true; return;    }
                rec.LoadGrammar(grammar);
                if (!run) {    exited=true; return;    }

                rec.SpeechRecognized += cb_SpeechRecognized;
                rec.SpeechHypothesized += cb_SpeechHypothesized;
                rec.RecognizeCompleted += cb_End;
                rec.SetInputToDefaultAudioDevice();
                // One second of silence ends the utterance.
                rec.EndSilenceTimeout=new TimeSpan(0, 0, 0, 1, 0);


                prevbtn=false;


                Console.WriteLine("-- 5 --");
                while (run)
                {
                    System.Threading.Thread.Sleep(51);
                    bool btn=GetRecogBTNState();

                    // Releasing the button clears the hold, so a release is handled on this same
                    // pass.
                    if (!btn)
                        holdtimer=0;

                    if (holdtimer>0)
                        holdtimer--;
                    else
                    if (prevbtn!=GetRecogBTNState() )
                    {
                        if (btn)
                        {
                            prevbtn=btn;
                            Console.WriteLine("recog_start");
                            // Empties the value at each press, so the previous command does not
                            // show during a new one.
                            SetRecogString("");
                            // Starts only when the engine is idle; Single mode ends after one
                            // phrase, which raises RecognizeCompleted and reaches cb_End.
                            if (rec.AudioState == AudioState.Stopped)
                            {
                                try
                                {
                                    rec.RecognizeAsync(RecognizeMode.Single);
                                }
                                catch (Exception e)
                                {
                                    Console.WriteLine("EXCEPTION base:" + e.Message);
                                    Console.WriteLine("EXCEPTION src:" + e.Source);
                                    Console.WriteLine("EXCEPTION stack:" + e.StackTrace);                                
                                }
                                      
                            }
                        }
                        else
                        {
                            prevbtn=btn;
                            Console.WriteLine("recog_stop");
                            if (rec.AudioState != AudioState.Stopped)
                            {
                                try
                                {
                                    rec.RecognizeAsyncStop();
                                }
                                catch (Exception e)
                                {
                                    Console.WriteLine("EXCEPTION base:" + e.Message);
                                    Console.WriteLine("EXCEPTION src:" + e.Source);
                                    Console.WriteLine("EXCEPTION stack:" + e.StackTrace);                                
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("EXCEPTION base:" + e.Message);
                Console.WriteLine("EXCEPTION src:" + e.Source);
                Console.WriteLine("EXCEPTION stack:" + e.StackTrace);
            }
            // Reached after a normal stop or a caught exception, so the flag is always set when
            // Loop returns.
            exited=true;
		}
	}
}
