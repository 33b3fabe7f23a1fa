/*
 * Drives NotepadPBSpeech on Linux and checks it by watching the espeak-ng processes this test
 * process started. Readers scans /proc for them, StateOf gives one process's state letter, and
 * WaitFor polls until a state change shows or 20 seconds pass.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;
using NotepadPB_Speech;

namespace NotepadPB_Tests
{
    public class NotepadPBSpeechTests
    {
        const string Sentence = "The quick brown fox jumps over the lazy dog, then it runs far away across the green fields and over the hills until the evening comes.";

        // The espeak-ng processes this test process started, each with its state letter from /proc.
        static Dictionary<int, char> Readers()
        {
            var found = new Dictionary<int, char>();
            // Entries of /proc that are no process, or processes that end before being read, fail
            // the read and are skipped.
            foreach (string dir in Directory.GetDirectories("/proc"))
            {
                string stat;
                try
                {
                    stat = File.ReadAllText(Path.Combine(dir, "stat"));
                }
                catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
                {
                    continue;
                }
                // The name in parentheses may hold spaces, so the last ')' is used; for "1234
                // (espeak-ng) S 1200 ...", fields[0] is "S" and fields[1] is the parent id "1200".
                int close = stat.LastIndexOf(')');
                string[] fields = stat.Substring(close + 2).Split(' ');
                if (stat.Substring(stat.IndexOf('(') + 1, close - stat.IndexOf('(') - 1) == "espeak-ng" && int.Parse(fields[1]) == Environment.ProcessId)
                {
                    found[int.Parse(stat.Substring(0, stat.IndexOf(' ')))] = fields[0][0];
                }
            }
            return found;
        }

        static char StateOf(int pid)
        {
            // '-' stands for no such reader.
            return Readers().TryGetValue(pid, out char state) ? state : '-';
        }

        static void WaitFor(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            while (!condition() && watch.Elapsed < TimeSpan.FromSeconds(20))
            {
                Thread.Sleep(50);
            }
            // Rechecking after the loop turns a timeout into a failed assertion.
            Assert.True(condition());
        }

        [Fact]
        public void SpeakAsync_ReadsAloudWithPauseResumeAndStop()
        {
            var speech = new NotepadPBSpeech();
            speech.SpeakAsync(Sentence);
            int first = Assert.Single(Readers()).Key;
            // R, S and D (running, sleeping, waiting on disk) all count as not paused.
            Assert.Contains(StateOf(first), "RSD");

            speech.Pause();
            // 'T' is the stopped state in /proc.
            WaitFor(() => StateOf(first) == 'T');
            speech.Resume();
            WaitFor(() => "RSD".Contains(StateOf(first)));

            speech.SpeakAsync("");
            // Empty text starts no reader and leaves the first one speaking.
            Assert.Equal(first, Assert.Single(Readers()).Key);

            // A leading "-" must still be spoken, and the new reader replaces the first.
            speech.SpeakAsync("-" + Sentence);
            var second = Assert.Single(Readers());
            Assert.NotEqual(first, second.Key);
            Assert.Contains(second.Value, "RSD");

            speech.Stop();
            Assert.Empty(Readers());

            // With nothing speaking, Pause and Resume must not throw, and speaking still works
            // afterwards.
            speech.Pause();
            speech.Resume();
            speech.SpeakAsync(Sentence);
            Assert.Single(Readers());
            speech.Stop();
        }
    }
}
