/*
 * Runs a background bridge that exchanges data with a host application through registry values
 * under HKEY_CURRENT_USER\SOFTWARE\<first argument>\<second argument>. Main requires exactly four
 * arguments and redirects all console output into speech.log in the folder named by the fourth. It
 * then starts a text-to-speech thread, and a recognition thread only when the third argument is
 * "PRO". The main thread polls "speakstate" every 25 ms as a heartbeat until the host asks it to
 * close or stops answering. On the way out it stops both workers, waits for them, and closes the
 * log. The static fields are shared with the Speak and Recog threads.
 */
using System;
using System.IO;
using Microsoft.Win32;


namespace towerspeakbridge
{
    class Program
    {
        static void Main (string[] args)
        {
            // Any other argument count prints a banner to the real console and exits before the
            // log or the registry is touched.
            if (args.Length!=4)
            {
                Console.WriteLine("Tower3d speak and recognition handler, it works only with Tower3d game!  (c) Gallalio 2016 v3");
                return;
            }


            try
            {
                // The second argument true appends, so every run adds to the same log file; the
                // path is the fourth argument joined with '/'.
                writer = new StreamWriter(args[3]+"/speech.log", true);
            }
            catch (Exception e)
            {
                Console.WriteLine("Cannot open speech.log for writing!");
                Console.WriteLine(e.Message);
                return;
            }
            // AutoFlush keeps each line on disk as it is written, and SetOut sends every later
            // Console.WriteLine into this log, including those from the worker threads.
            writer.AutoFlush=true;
            Console.SetOut(writer);
            
            Console.WriteLine("----------------------------------------------------------");
            Console.WriteLine("Tower 3d  speak and recognition handler service  v3.0b");
            Console.WriteLine("----------------------------------------------------------\n");
            Console.WriteLine("TIME: "+DateTime.Now+"\n");

            companyName=args[0];
            productName=args[1];
            // The comparison is exact and case-sensitive, so "pro" or "PRO " leave PRO false.
            PRO=args[2].Equals("PRO");


            Console.WriteLine("PRO MODE: " +PRO);

            
            Console.WriteLine("\nInitialize TTS thread...");
            Speak speak=new Speak();
            System.Threading.Thread speakthread=new System.Threading.Thread(speak.Loop);
            speakthread.Start();



            // Speak reads this field to mute speech while the recognition button is held; outside
            // PRO mode it stays null and that check is skipped.
            recog=null;
            System.Threading.Thread recogthread=null;
            if (PRO)
            {
                Console.WriteLine("\nInitialize recognition thread...");
                recog=new Recog(args[3]);
                recogthread=new System.Threading.Thread(recog.Loop);
                recogthread.Start();
            }


            try
            {
                bool run=true;
                int trytoclosecount=0;
                while (run)
                {
                    System.Threading.Thread.Sleep(25);
                    // The default "0" is returned when the key exists but the value does not, and
                    // null when the key itself is missing; "as String" also turns a non-string
                    // value into null.
                    string v = Registry.GetValue("HKEY_CURRENT_USER\\SOFTWARE\\"+companyName+"\\"+productName, "speakstate", "0") as String;
                    if (v==null)
                    {
                        run=false;
                        continue;
                    }

                    // Values other than 0, 1 and 2 match no case and change nothing; non-numeric
                    // text makes int.Parse throw into the outer catch.
                    switch (int.Parse(v))
                    {
                        case 0: // close from main
                        {
                            run=false;
                            Console.WriteLine("Close from app");
                        }
                        break;
                    
                        case 1: // main wants to ping us
                        {
                            // Writing 2 answers the ping, and the counter restarts so the timeout
                            // below counts from this answer.
                            Registry.SetValue("HKEY_CURRENT_USER\\SOFTWARE\\"+companyName+"\\"+productName, "speakstate", "2");
                            trytoclosecount=0;
                        }
                        break;
                    
                        case 2:
                        {
                            // A 2 that has not been turned back into 1 adds one per 25 ms pass, so
                            // after 101 passes, about 2.5 s plus registry time, the loop ends.
                            trytoclosecount++;
                            if (trytoclosecount>100) // 2500ms
                                run=false;
                        }
                        break;
                    }
                }

                if (speakthread != null)
                {
                    Console.WriteLine("Close TTS thread...");
                    speak.CloseAll();
                    // Waits for the speak thread's last pass, so nothing is spoken into the closed log.
                    speakthread.Join();
                }

                if (recogthread!=null)
                {
                    Console.WriteLine("Close recognition thread...");
                    recog.CloseAll();
                    // There is no join for this thread; Recog.Loop sets the static exited flag on
                    // each way out, and this loop polls it, logging every wait.
                    while (!Recog.exited)
                    {
                        Console.WriteLine("trytoclose_recog");
                        System.Threading.Thread.Sleep(25);
                    }
                }

                Console.WriteLine("----------------------------------------------------------\n");
            }
            catch (Exception exc)
            {
                Console.WriteLine("EXCEPTION base:" + exc.Message);
                Console.WriteLine("EXCEPTION src:" + exc.Source);
                Console.WriteLine("EXCEPTION stack:" + exc.StackTrace);                
            }
            
            // Closing last keeps the shutdown messages from both workers in the log.
            writer.Close();

        }

        public static string companyName;
        public static string productName;
        public static bool PRO;
        public static bool VERBOSE = true;
        public static StreamWriter writer;
        public static Recog recog;
    }
}
