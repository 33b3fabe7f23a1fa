/*
 * xUnit tests that check DotNetUtilities only through its public results: reading files by byte
 * order mark or error message, word counts, trimming, splitting and joining, GUIDs, literal and
 * left-to-right replacement, and BeautifyPB's layout of script text. The BeautifyPB tests go
 * through AssertBeautified, which compares leading lines and accepts any trailing empty lines.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;
using NotepadPB_DotNet;

namespace NotepadPB_Tests
{
	public class DotNetUtilitiesTests
	{
		/// <summary>
		/// xUnit builds a new instance of the test class for each test, so no test sees state left
		/// by another.
		/// </summary>
		DotNetUtilities util = new DotNetUtilities();

		// BeautifyPB's lines must start with these; every line after them is empty.
		void AssertBeautified(string source, params string[] expected)
		{
			// Splitting on Environment.NewLine means the beautified output must use the platform's
			// line ending.
			string[] lines = util.BeautifyPB(source).Split(new[] { Environment.NewLine }, StringSplitOptions.None);
			Assert.Equal(expected, lines.Take(expected.Length));
			// Output that ends in extra line breaks still passes, because those lines are empty.
			Assert.All(lines.Skip(expected.Length), l => Assert.Equal("", l));
		}

		[Fact]
		public void ReadFile_HonoursByteOrderMark()
		{
			string path = Path.GetTempFileName();
			// UTF-8 without a preamble, then UTF-16 big- and little-endian, which
			// File.WriteAllText writes with a byte order mark; the non-ASCII letters come out
			// wrong if ReadFile guesses the encoding wrongly.
			foreach (Encoding enc in new Encoding[] { new UTF8Encoding(false), Encoding.BigEndianUnicode, Encoding.Unicode })
			{
				File.WriteAllText(path, "café ü", enc);
				Assert.Equal("café ü", util.ReadFile(path));
			}
			File.Delete(path);
		}

		[Fact]
		public void ReadFile_ReturnsMessageOnFailure()
		{
			string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".srw");
			// The expected text is the message File.OpenRead throws for the same missing path, so
			// ReadFile must return that message instead of throwing.
			Assert.Equal(Assert.Throws<FileNotFoundException>(() => File.OpenRead(path)).Message, util.ReadFile(path));
		}

		[Fact]
		public void GetWordCount_CountsRunsOfBlanksAsOneSeparator()
		{
			// The words are if, a, b and then: the leading space, the double space, tab and CRLF
			// each count as one separator, and no empty word is counted at either end.
			Assert.Equal(4, util.GetWordCount(" if  a\r\nb\tthen\r\n"));
		}

		[Fact]
		public void Trim_RemovesOnlySpacesAndTabs()
		{
			Assert.Equal("a b", util.Trim(" \ta b\t "));
			Assert.Equal("a b\t ", util.TrimStart(" \ta b\t "));
			Assert.Equal(" \ta b", util.TrimEnd(" \ta b\t "));
			// The CRLF stays, since only spaces and tabs are removed.
			Assert.Equal("a\r\n", util.Trim(" a\r\n"));
		}

		[Fact]
		public void SplitAndJoin_KeepEmptyParts()
		{
			string[] parts = util.Split("a,,b, ,c", ",", false);
			Assert.Equal(new[] { "a", "", "b", " ", "c" }, parts);
			Assert.Equal("a,,b, ,c", util.Join(parts, ","));
		}

		[Fact]
		public void Split_RemovesEmptyAndWhitespaceOnlyParts()
		{
			// Both "" and " \t" are dropped, but " b" keeps its space: kept parts are not trimmed.
			Assert.Equal(new[] { "a", " b" }, util.Split("a,, \t, b", ",", true));
		}

		[Fact]
		public void NewGuid_GivesANewGuidEachCall()
		{
			string guid = util.NewGuid();
			Assert.True(Guid.TryParse(guid, out _));
			Assert.NotEqual(guid, util.NewGuid());
		}

		[Fact]
		public void ReplaceText_TakesPatternAndReplacementLiterally()
		{
			// "axb" is left alone, so '.' is no wildcard, and "$1" is inserted as it stands rather
			// than as a group reference.
			Assert.Equal("$1 axb $1", util.ReplaceText("A.b axb a.B", "a.b", "$1", true));
			Assert.Equal("A.b axb $1", util.ReplaceText("A.b axb a.b", "a.b", "$1", false));
		}

		[Fact]
		public void ReplaceText2_ReplacesLeftToRight()
		{
			// The match at 0 consumes "aa" and scanning resumes after it, so the last "a" is kept:
			// "aaa" becomes "ba".
			Assert.Equal("ba", util.ReplaceText2("aaa", "aa", "b", false));
			Assert.Equal("x-x", util.ReplaceText2("End-END", "end", "x", true));
			// A null replacement deletes each match; with case mattering only "END" goes.
			Assert.Equal("End-", util.ReplaceText2("End-END", "END", null, false));
		}

		[Fact]
		public void ReplaceText2_RejectsEmptyOldValue()
		{
			Assert.Throws<ArgumentException>(() => util.ReplaceText2("abc", "", "x", false));
		}

		[Fact]
		public void BeautifyPB_IndentsNestedBlocksAndUppercasesKeywords()
		{
			// Keywords are uppercased, each nesting level adds one tab, a blank line comes before
			// FOR and before RETURN after the block, and every line gets a trailing space.
			AssertBeautified("integer li_i\r\nli_i = 0\r\nfor li_i = 1 to 3\r\nif li_i > 1 then\r\nli_i = 0\r\nend if\r\nnext\r\nreturn li_i\r\n",
				"Integer li_i ", "li_i = 0 ", "", "FOR li_i = 1 TO 3 ", "\tIF li_i > 1 THEN ", "\t\tli_i = 0 ", "\tEND IF ", "NEXT ", "", "RETURN li_i ");
		}

		[Fact]
		public void BeautifyPB_IndentsChooseCaseOnTwoLevels()
		{
			AssertBeautified("choose case li_x\r\ncase 1\r\nli_y = 1\r\ncase else\r\nli_y = 2\r\nend choose\r\nreturn li_y\r\n",
				"CHOOSE CASE li_x ", "\tCASE 1 ", "\t\tli_y = 1 ", "\tCASE ELSE ", "\t\tli_y = 2 ", "END CHOOSE ", "", "RETURN li_y ");
		}

		[Fact]
		public void BeautifyPB_PadsContinuationLineUnderKeyword()
		{
			// A line after one ending in "&" is padded with three spaces inside IF, but gets the
			// body's tab after "+ &".
			AssertBeautified("if li_a > 0 and &\r\nli_b > 0 then\r\nli_c = 1\r\nls_s = \"a\" + &\r\n\"b\"\r\nend if\r\n",
				"IF li_a > 0 AND & ", "   li_b > 0 THEN ", "\tli_c = 1 ", "\tls_s = \"a\" + & ", "\t\"b\"", "END IF ");
		}

		[Fact]
		public void BeautifyPB_LeavesTextInQuotes()
		{
			AssertBeautified("ls_s = \" it's \" + \"say ~\"hi~\"\" + 'http://x'\r\nls_s = \"if  then end\"\r\nls_s = 'for x'\r\n",
				"ls_s = \" it's \" + \"say ~\"hi~\"\" + 'http://x'", "ls_s = \"if  then end\"", "ls_s = 'for x'");
		}

		[Fact]
		public void BeautifyPB_IgnoresQuotesInComments()
		{
			AssertBeautified("// it's\r\n/* don't */\r\nif li_a > 0 then\r\nli_b = 1\r\nend if\r\n",
				"//it 's ", "/*don 't */", "", "IF li_a > 0 THEN ", "\tli_b = 1 ", "END IF ");
		}

		[Fact]
		public void BeautifyPB_SetsBlankLinesAroundBlocksAndOneLineIfs()
		{
			// Consecutive one-line IFs share one blank line before them, and DO ... LOOP gets a
			// blank line on each side.
			AssertBeautified("li_a = 1\r\nif li_a > 0 then li_b = 1\r\nif li_a > 1 then li_b = 2\r\ndo while li_a < 3\r\nli_a ++\r\nloop\r\nli_c = 2\r\n",
				"li_a = 1 ", "", "IF li_a > 0 THEN li_b = 1 ", "IF li_a > 1 THEN li_b = 2 ", "", "DO WHILE li_a < 3 ", "\tli_a ++ ", "LOOP ", "", "li_c = 2 ");
		}
	}
}
