/*
 * Speaks text that other processes write into a named shared memory map. Main prepares a speech
 * synthesizer and selects a voice; if the voice is not installed, it copies voice token keys
 * between registry locations and tries again. It then creates a 10000-byte map and a named mutex,
 * and every 250 ms reads one length-prefixed string from the map while holding the mutex. "#stop#"
 * cancels the current prompt, other text is spoken asynchronously or queued while speech is
 * running, and a ProcessExit handler releases the static mutex and synthesizer.
 */
using System.IO.MemoryMappedFiles;
using System.Speech.Synthesis;
using System.Collections.Generic;
using System;
using System.Threading;
using Microsoft.Win32;

namespace TTS
{
    class Program
    {
        /// <summary>
        /// Used by Main, SelectVoice and the exit handler, and replaced once in Main after the
        /// registry copy so that later calls see the refreshed voice list.
        /// </summary>
        static private SpeechSynthesizer synthesizer;
        /// <summary>
        /// Static so the exit handler can release and dispose the same mutex that the polling loop
        /// waits on.
        /// </summary>
        private static Mutex mutex;

        /// <summary>
        /// Speaks the messages written to the shared memory map.
        /// The message "#stop#" cancels the current prompt.
        /// </summary>
        /// <param name="args">
        /// The name of the voice to select
        /// </param>
        static int Main(string[] args)
        {
            // Registered before either field is assigned, which is why the handler checks both
            // fields for null.
            AppDomain.CurrentDomain.ProcessExit += new EventHandler(CurrentDomain_ProcessExit);

            Console.WriteLine("Starting the TTS engine...");
            synthesizer = new SpeechSynthesizer();

            Console.WriteLine("\tSetting up the output");
            synthesizer.SetOutputToDefaultAudioDevice();

            Console.WriteLine("\tListing installed voices");
            string voiceToSelect = "Microsoft Julie";

            // Only the first argument is used; any extra arguments are ignored.
            if (args != null && args.Length > 0)
                voiceToSelect = args[0];

            //Change the voice if it's present
            if (!SelectVoice(voiceToSelect))
                try 
                {
                    // The source and both destinations are opened writable under the local machine
                    // hive. A missing source path gives a null key, and the copy then throws into
                    // the catch below, which leaves the synthesizer's current voice in place.
                    string sourcePath= "software\\Microsoft\\Speech_OneCore\\Voices\\Tokens";
                    RegistryKey sourceKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(
                        sourcePath, true);

                    string destinationPath = "SOFTWARE\\Microsoft\\Speech\\Voices\\Tokens";
                    RegistryKey destinationKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(
                        destinationPath, true);

                    string destinationPathWOW = "SOFTWARE\\WOW6432Node\\Microsoft\\SPEECH\\Voices\\Tokens";
                    RegistryKey destinationKeyWOW = 
                        Microsoft.Win32.Registry.LocalMachine.OpenSubKey(destinationPathWOW, true);

                    CopyRegistryKey(sourceKey, destinationKey);
                    CopyRegistryKey(sourceKey, destinationKeyWOW);

                    // A new synthesizer re-reads the installed voices so that tokens copied just
                    // above can be found by SelectVoice.
                    synthesizer = new SpeechSynthesizer();
                    SelectVoice(voiceToSelect);
                }
                catch (Exception ex) 
                {
                    Console.WriteLine(ex.ToString());
                }

            Console.WriteLine("... TTS engine started !");

            // Create the Memory Mapped File that the clients write to.
            using (MemoryMappedFile mmf = MemoryMappedFile.CreateNew("TTSmap", 10000))
            {                            
                Console.Write("Creating the mutex...");
                bool mutexCreated;
                // With initial ownership requested, this thread owns the mutex only when
                // mutexCreated is true, so it releases only in that case.
                mutex = new Mutex(true, "ZALRAZO_TTS_Mutex", out mutexCreated);
                Console.WriteLine("done with result = {0}", mutexCreated);

                if (mutexCreated) 
                {
                    mutex.ReleaseMutex();
                }

                Prompt currentPrompt = null;
                // Holds messages that arrived while speech was running, each text at most once, in
                // arrival order.
                Queue<string> missedCalls = new Queue<string>();
                // Compared with each read so the same text left in the map is not spoken again on
                // every poll.
                string lastMessage = string.Empty;

                Console.WriteLine("Ready !");
                Console.WriteLine();

                while (true)
                {
                    try
                    {
                        // Blocks until no client holds the mutex, so a message is not read while
                        // it is being written.
                        mutex.WaitOne();

                        // Create a stream from the mmf
                        using (MemoryMappedViewStream mmfstream = mmf.CreateViewStream())
                        {
                            if (mmfstream.Length > 0) 
                            {
                                // Create a reader from the stream an read a message
                                string message = new System.IO.BinaryReader(mmfstream).ReadString();

                                //If there is something new
                                if (!string.IsNullOrEmpty(message) && message != lastMessage) 
                                {
                                    //Cancel the current prompt
                                    if (message == "#stop#")
                                    {
                                        // Storing the stop text means a stop left in the map is
                                        // handled once, until different text arrives.
                                        lastMessage = message;
                                        Console.WriteLine("Received a stop instruction");

                                        if (currentPrompt != null)
                                        {
                                            Console.WriteLine("\tStopping the current prompt");
                                            synthesizer.SpeakAsyncCancel(currentPrompt);

                                            currentPrompt = null;
                                        }
                                        else
                                        {
                                            Console.WriteLine("No prompt to stop");
                                        }
                                    }

                                    //Speak the new one
                                    else
                                    {
                                        if (synthesizer.State == SynthesizerState.Ready)
                                        {
                                            //Play the oldest pooled message first
                                            if (missedCalls.Count > 0)
                                            {
                                                Console.WriteLine("Getting a pooled message");
                                                if (!missedCalls.Contains(message)) missedCalls.Enqueue(message);
                                                message = missedCalls.Dequeue();
                                            }

                                            Console.WriteLine("Playing : {0}", message);

                                            currentPrompt = synthesizer.SpeakAsync(message);
                                            lastMessage = message;
                                        }
                                        else if (!missedCalls.Contains(message))
                                        {
                                            Console.WriteLine("A prompt is already running, pooling the message : {0}", message);
                                            missedCalls.Enqueue(message);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (ObjectDisposedException ode)
                    {
                        Console.WriteLine(ode.Message);
                    }
                    catch (AbandonedMutexException ame)
                    {
                        Console.WriteLine(ame.Message);
                    }
                    catch (InvalidOperationException ioe)
                    {
                        Console.WriteLine(ioe.Message);
                    }
                    finally 
                    {
                        // Releasing on every pass lets clients write to the map during the sleep
                        // that follows.
                        mutex.ReleaseMutex();
                    }
                        System.Threading.Thread.Sleep(250);
                }
            }
        }


        /// <summary>
        /// Copies every subkey of source that destination lacks, with all its values, recursing
        /// into each new subkey when recursive is true. A subkey that already exists in destination
        /// is neither updated nor descended into.
        /// </summary>
        private static void CopyRegistryKey(
            RegistryKey source, RegistryKey destination, bool recursive = true)
        {
            string[] names = source.GetSubKeyNames();
            foreach (string name in names)
            {
                try
                {
                    RegistryKey keyNew = destination.OpenSubKey(name, true);

                    if (keyNew == null)
                    {
                        keyNew = destination.CreateSubKey(name, true);
                        RegistryKey keySource = source.OpenSubKey(name);

                        string[] valueNames = keySource.GetValueNames();

                        foreach (var valueName in valueNames)
                        {
                            var value = keySource.GetValue(valueName);
                            keyNew.SetValue(valueName, value);
                        }

                        if (recursive)
                            CopyRegistryKey(keySource, keyNew, recursive);
                    }
                }
                catch (Exception ex) 
                {
                    Console.WriteLine(ex.Message);
                }
            }
        }


        /// <summary>
        /// Prints every installed voice and selects voiceToSelect only if it matches one of the
        /// names exactly. It returns false for a null or empty name or no match, leaving the
        /// current voice unchanged.
        /// </summary>
        static bool SelectVoice(string voiceToSelect = "Microsoft Julie")
        {
            List<string> voiceNames = new List<string>(10);
            foreach (InstalledVoice iv in synthesizer.GetInstalledVoices())
            {
                voiceNames.Add(iv.VoiceInfo.Name);
                Console.WriteLine("\t\t-{0}", iv.VoiceInfo.Name);
            }
            bool result = false;
            if (!string.IsNullOrEmpty(voiceToSelect) && voiceNames.Contains(voiceToSelect)) 
            {
                synthesizer.SelectVoice(voiceToSelect);
                Console.WriteLine("\tThe voice \"{0}\" has been selected", synthesizer.Voice.Name);
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Releases the mutex, then cancels any running speech and disposes the synthesizer.
        /// </summary>
        private static void CurrentDomain_ProcessExit(object sender, EventArgs e)
        {
            if (mutex != null)
            {
                try
                {
                    // ReleaseMutex throws if the calling thread does not own the mutex, and that
                    // exception is only printed here.
                    mutex.ReleaseMutex();
                    mutex.Dispose();
                }
                catch (Exception ex) 
                {
                    Console.WriteLine(ex.Message);
                }
            }

            if (synthesizer != null)
            {
                // Cancelling first keeps queued or running prompts from continuing once the
                // synthesizer is disposed.
                if (synthesizer.State != SynthesizerState.Ready)
                    synthesizer.SpeakAsyncCancelAll();

                synthesizer.Dispose();
            }

            Console.WriteLine("Exit");
        }
    }
}
