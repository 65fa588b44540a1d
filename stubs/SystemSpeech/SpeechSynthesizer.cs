// Stand-in for System.Speech.Synthesis (an audio device): two installed voices, selected by name; each prompt "plays" 50 ms per character and is reported on stdout.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;

namespace System.Speech.Synthesis
{
    public enum SynthesizerState { Ready, Speaking, Paused }

    public class VoiceInfo { public string Name { get; internal set; } }

    public class InstalledVoice { public VoiceInfo VoiceInfo { get; internal set; } }

    public class Prompt
    {
        internal string text;
        internal Timer timer;
        internal Prompt(string text) { this.text = text; }
    }

    public class SpeechSynthesizer : IDisposable
    {
        readonly List<Prompt> prompts = new List<Prompt>();
        static readonly string[] voices = { "Microsoft Hortense", "Microsoft Paul" };

        public VoiceInfo Voice { get; private set; } = new VoiceInfo();

        public SynthesizerState State { get { lock (prompts) return prompts.Count > 0 ? SynthesizerState.Speaking : SynthesizerState.Ready; } }

        /// <summary>
        /// Does nothing here; System.Speech would send the audio to the default device, while this
        /// stub only prints each prompt.
        /// </summary>
        public void SetOutputToDefaultAudioDevice() { }

        public ReadOnlyCollection<InstalledVoice> GetInstalledVoices() { return Array.AsReadOnly(Array.ConvertAll(voices, v => new InstalledVoice { VoiceInfo = new VoiceInfo { Name = v } })); }

        public void SelectVoice(string name) { if (Array.IndexOf(voices, name) < 0) throw new ArgumentException("Voice not installed: " + name); Voice = new VoiceInfo { Name = name }; }

        public Prompt SpeakAsync(string textToSpeak)
        {
            var prompt = new Prompt(textToSpeak);
            lock (prompts)
            {
                prompts.Add(prompt);
                if (prompts.Count == 1) Start(prompt);
            }
            return prompt;
        }

        void Start(Prompt prompt)
        {
            Console.WriteLine("[speech] speaking: {0}", prompt.text);
            prompt.timer = new Timer(_ => End(prompt, "completed"), null, 50 * prompt.text.Length, Timeout.Infinite);
        }

        void End(Prompt prompt, string how)
        {
            lock (prompts)
            {
                int index = prompts.IndexOf(prompt);
                if (index < 0) return;
                prompts.RemoveAt(index);
                prompt.timer?.Dispose();
                Console.WriteLine("[speech] {0}: {1}", how, prompt.text);
                if (index == 0 && prompts.Count > 0) Start(prompts[0]);
            }
        }

        public void SpeakAsyncCancel(Prompt prompt) { End(prompt, "cancelled"); }

        public void SpeakAsyncCancelAll()
        {
            lock (prompts) while (prompts.Count > 0) End(prompts[prompts.Count - 1], "cancelled");
        }

        public void Dispose() { SpeakAsyncCancelAll(); }
    }
}
