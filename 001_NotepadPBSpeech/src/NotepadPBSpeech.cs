using System.Speech.Synthesis;

namespace NotepadPB_Speech
{
    /// <summary>
    /// Wraps one SpeechSynthesizer at a time; Pause and Resume act only when its state matches.
    /// </summary>
    public class NotepadPBSpeech
    {
        SpeechSynthesizer reader = new SpeechSynthesizer();
        public void SpeakAsync(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return;
            }
            // Disposing the old synthesizer ends any reading still in progress, so a new call
            // replaces it rather than queuing behind it. A null or empty text returns early and
            // leaves current reading untouched.
            reader?.Dispose();
            reader = new SpeechSynthesizer();
            reader.SpeakAsync(text);
        }
        public void Pause()
        {
            if (reader != null && reader.State == SynthesizerState.Speaking)
            {
                reader.Pause();
            }
        }
        public void Resume()
        {
            if (reader != null && reader.State == SynthesizerState.Paused)
            {
                reader.Resume();
            }
        }
        public void Stop()
        {
            // Stop disposes the synthesizer and drops it, so Pause and Resume do nothing until the
            // next SpeakAsync creates a new one.
            reader?.Dispose();
            reader = null;
        }
    }
}
