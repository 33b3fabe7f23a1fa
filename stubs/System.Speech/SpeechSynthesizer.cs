// Stand-in for Windows' speech synthesizer (System.Speech) on other systems: it speaks through
// Debian's espeak-ng, which needs a sound server such as PulseAudio. It holds only the members
// that NotepadPBSpeech calls.
using System.Diagnostics;

namespace System.Speech.Synthesis
{
    public enum SynthesizerState
    {
        Ready,
        Speaking,
        Paused
    }

    public class SpeechSynthesizer : IDisposable
    {
        Process speaker;
        bool paused;
        bool disposed;

        public SynthesizerState State
        {
            get
            {
                if (disposed)
                {
                    throw new ObjectDisposedException(nameof(SpeechSynthesizer));
                }
                if (speaker == null || speaker.HasExited)
                {
                    return SynthesizerState.Ready;
                }
                return paused ? SynthesizerState.Paused : SynthesizerState.Speaking;
            }
        }

        public void SpeakAsync(string textToSpeak)
        {
            // The text goes in on standard input, so a text starting with "-" is not an option.
            speaker = Process.Start(new ProcessStartInfo("espeak-ng", "--stdin") { UseShellExecute = false, RedirectStandardInput = true });
            speaker.StandardInput.Write(textToSpeak);
            speaker.StandardInput.Close();
        }

        public void Pause()
        {
            Signal("STOP");
            paused = true;
        }

        public void Resume()
        {
            Signal("CONT");
            paused = false;
        }

        public void Dispose()
        {
            disposed = true;
            if (speaker != null && !speaker.HasExited)
            {
                speaker.Kill();
                speaker.WaitForExit();
            }
        }

        void Signal(string name)
        {
            if (speaker != null && !speaker.HasExited)
            {
                Process.Start("kill", "-" + name + " " + speaker.Id).WaitForExit();
            }
        }
    }
}
