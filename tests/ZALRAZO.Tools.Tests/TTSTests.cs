using System;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Linq;
using System.Reflection;
using System.Threading;
using Xunit;

namespace ZALRAZO.Tools.Tests
{
    // Runs the real TTS program in this process: Mono shares the named map and mutex only inside one process.
    public class TtsService
    {
        readonly StringWriter output = new StringWriter();
        readonly TextWriter writer;

        public TtsService()
        {
            // The TTS thread writes while tests read. Lines locks this same wrapper so that reads
            // do not interleave with writes.
            writer = TextWriter.Synchronized(output);
            // SetOut is process-wide, so everything the program prints ends up in output.
            Console.SetOut(writer);
            // Main is static and non-public, so it is found by reflection in the "TTS" assembly.
            MethodInfo main = Assembly.Load("TTS").GetType("TTS.Program").GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic);
            // A background thread does not keep the test process alive. The argument is the voice
            // to select.
            new Thread(() => main.Invoke(null, new object[] { new[] { "Microsoft Hortense" } })) { IsBackground = true }.Start();
            // Waiting for "Ready !" ensures that the map and mutex exist before any PlayText call.
            WaitFor("Ready !");
        }

        /// <summary>
        /// Lines are split on \n and trimmed of \r, so CRLF output compares equal.
        /// </summary>
        public string[] Lines { get { lock (writer) return output.ToString().Split('\n').Select(l => l.TrimEnd('\r')).ToArray(); } }

        public int Count(string line) { return Lines.Count(l => l == line); }

        public void WaitFor(string line)
        {
            // Up to 100 polls of 100 ms, about 10 s, before the assertion reports the missing
            // line.
            for (int i = 0; i < 100 && Count(line) == 0; i++) Thread.Sleep(100);
            Assert.Contains(line, Lines);
        }

        // Writes as the XR TTS.PlayTextThreaded does: under the named mutex, a length-prefixed string at the start of the map.
        public void PlayText(string text)
        {
            Mutex mutex;
            // The program must already have created the mutex.
            Assert.True(Mutex.TryOpenExisting("ZALRAZO_TTS_Mutex", out mutex));
            mutex.WaitOne();
            try
            {
                using (MemoryMappedFile mmf = MemoryMappedFile.OpenExisting("TTSmap"))
                using (MemoryMappedViewStream stream = mmf.CreateViewStream())
                    new BinaryWriter(stream).Write(text);
            }
            finally { mutex.ReleaseMutex(); }
        }
    }

    /// <summary>
    /// All tests share one running service, so output accumulates across them. Each test uses its
    /// own message text and counts lines rather than reading the last one.
    /// </summary>
    public class TTSTests : IClassFixture<TtsService>
    {
        readonly TtsService tts;

        public TTSTests(TtsService tts) { this.tts = tts; }

        [Fact]
        public void VoiceNamedOnTheCommandLineIsSelected()
        {
            tts.WaitFor("\t\t-Microsoft Hortense");
            tts.WaitFor("\tThe voice \"Microsoft Hortense\" has been selected");
        }

        [Fact]
        public void SpeaksTwoMessagesInOrder()
        {
            tts.PlayText("first message");
            tts.WaitFor("[speech] speaking: first message");
            tts.PlayText("second message");
            tts.WaitFor("[speech] completed: second message");
            var lines = tts.Lines.ToList();
            // The first message completes before the second one starts.
            Assert.True(lines.IndexOf("[speech] completed: first message") < lines.IndexOf("[speech] speaking: second message"));
        }

        [Fact]
        public void StopCancelsTheCurrentPrompt()
        {
            tts.PlayText("a long announcement that the stop instruction cuts off");
            tts.WaitFor("[speech] speaking: a long announcement that the stop instruction cuts off");
            // "#stop#" is read as an instruction, not as text to speak.
            tts.PlayText("#stop#");
            tts.WaitFor("[speech] cancelled: a long announcement that the stop instruction cuts off");
            // The stopped prompt is reported as cancelled and never as completed.
            Assert.Equal(0, tts.Count("[speech] completed: a long announcement that the stop instruction cuts off"));
        }

        [Fact]
        public void UnchangedMessageIsNotSpokenTwice()
        {
            tts.PlayText("message one is being spoken");
            tts.WaitFor("[speech] speaking: message one is being spoken");
            // Message two stays unchanged in the map over several passes while message one is spoken.
            tts.PlayText("message two");
            tts.WaitFor("[speech] completed: message two");
            tts.PlayText("message three");
            tts.WaitFor("[speech] completed: message three");
            // Each text is spoken once, even though the map is read again while it is unchanged.
            Assert.Equal(1, tts.Count("[speech] speaking: message one is being spoken"));
            Assert.Equal(1, tts.Count("[speech] speaking: message two"));
        }
    }
}
