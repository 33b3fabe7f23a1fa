using System;
using NotepadPB_DotNet;
using NotepadPB_Speech;

namespace NotepadPB_Example
{
    /// <summary>
    /// Does the editor's part with one file: reads it, prints it beautified and its word count,
    /// then reads it aloud until Enter is pressed (or standard input ends).
    /// </summary>
    public class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.Error.WriteLine("usage: dotnet run --project example -- FILE");
                return 1;
            }
            DotNetUtilities utilities = new DotNetUtilities();
            string text = utilities.ReadFile(args[0]);
            Console.Write(utilities.BeautifyPB(text));
            Console.WriteLine(utilities.GetWordCount(text));
            NotepadPBSpeech speech = new NotepadPBSpeech();
            speech.SpeakAsync(text);
            Console.ReadLine();
            speech.Stop();
            return 0;
        }
    }
}
