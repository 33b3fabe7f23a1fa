using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Linq;

namespace NotepadPB_DotNet
{
	/// <summary>
	/// Stateless helpers; every public method works only on its arguments, so one instance can
	/// serve any number of calls.
	/// </summary>
	public class DotNetUtilities
	{
		// ********************************************************

		/// <summary>
		/// Reads the specified filename and returns the contents in .NET
		/// Returns  the Exception message
		/// </summary>
		/// <param name="filename"></param>
		/// <returns></returns>
		public string ReadFile(string filename)
		{

			// On failure this holds the exception message, so callers get that text in place of
			// the file contents and cannot tell the two apart by return type.
			string RetVal;
			try
			{
				// The file is opened twice: once to sniff the byte order mark, then again to read
				// it. The StreamReader still does its own byte order mark detection on top of the
				// encoding passed here.
				using (StreamReader SR = new StreamReader(filename, GetFileEncoding(filename)))
				{
					RetVal = SR.ReadToEnd();
				}
			}
			catch (Exception E)
			{
				RetVal = E.Message;
			}
			return RetVal;
		}
		private Encoding GetFileEncoding(string srcFile)
		{
			// *** Use Default of UTF8
			Encoding enc = Encoding.UTF8;

			// *** Detect byte order mark if any - otherwise assume default
			byte[] buffer = new byte[5];
			// Reads at most 5 bytes. For a shorter file the rest of the buffer stays zero, which
			// matches none of the marks below, so UTF-8 is used.
			FileStream file = new FileStream(srcFile, FileMode.Open, FileAccess.Read);
			file.Read(buffer, 0, 5);
			file.Close();

			// Any file without a recognised mark falls through to UTF-8.
			if (buffer[0] == 0xef && buffer[1] == 0xbb && buffer[2] == 0xbf)
				enc = Encoding.UTF8;
			else if (buffer[0] == 0xfe && buffer[1] == 0xff)
				enc = Encoding.Unicode;
			else if (buffer[0] == 0 && buffer[1] == 0 && buffer[2] == 0xfe && buffer[3] == 0xff)
				enc = Encoding.UTF32;
			else if (buffer[0] == 0x2b && buffer[1] == 0x2f && buffer[2] == 0x76)
				enc = Encoding.UTF7;
			return enc;
		}
		/// <summary>
		/// Returns the number of words in a string
		/// </summary>
		/// <param name="source"></param>
		/// <returns></returns>
		public long GetWordCount(string source)
		{
			// Runs of spaces, tabs, CR and LF count as one separator. For example "a  b\r\nc"
			// gives 3, and an empty or all-blank string gives 0.
			return source.Split(new string[] { " ", "\t", "\r", "\n" }, StringSplitOptions.RemoveEmptyEntries).Length;
		}
		/// <summary>
		/// Trims spaces and tabs from the end
		/// </summary>
		/// <param name="source"></param>
		/// <returns></returns>
		public string TrimEnd(string source)
		{
			return source.TrimEnd(new [] { ' ', '\t' });
		}
		/// <summary>
		/// Trims spaces and tabs from the beginning
		/// </summary>
		/// <param name="source"></param>
		/// <returns></returns>
		public string TrimStart(string source)
		{
			return source.TrimStart(new [] { ' ', '\t' });
		}
		/// <summary>
		/// Trims spaces and tabs from the beginning and end
		/// </summary>
		/// <param name="source"></param>
		/// <returns></returns>
		public string Trim(string source)
		{
			return source.Trim(new[] { ' ', '\t' });
		}
		/// <summary>
		/// Splits the specified string into an array of strings
		/// </summary>
		/// <param name="source"></param>
		/// <param name="deliminator"></param>
		/// <param name="removeemptyentries"></param>
		/// <returns></returns>
		public string[] Split(string source, string deliminator, bool removeemptyentries)
		{
			if (!removeemptyentries)
			{
				// Keeps empty parts, so "a,,b" split on "," gives three entries.
				return source.Split(new string[] { deliminator }, StringSplitOptions.None);
			}
			else
			{
				// This is to handle empty entries with multiple spaces
				var parts = source.Split(new string[] { deliminator }, StringSplitOptions.RemoveEmptyEntries);
				var result = new List<string>();
				foreach (var p in parts)
				{
					// Beyond the framework's empty-entry removal, this also drops parts made only
					// of whitespace. For example "a, ,b" split on "," gives "a" and "b". The parts
					// that are kept are not trimmed.
					if (!string.IsNullOrWhiteSpace(p))
					{
						result.Add(p);
					}
				}
				return result.ToArray();
			}
		}
		/// <summary>
		/// Joins an array of strings together with the specified deliminator
		/// </summary>
		/// <param name="source"></param>
		/// <param name="deliminator"></param>
		/// <returns></returns>
		public string Join(string[] source, string deliminator)
		{
			return string.Join(deliminator, source);
		}
		/// <summary>
		/// Generates a new GUID and returns it as a string
		/// </summary>
		/// <returns></returns>
		public string NewGuid()
		{
			return Guid.NewGuid().ToString();
		}
		/// <summary>
		/// Replaces the specified string
		/// </summary>
		/// <param name="source"></param>
		/// <param name="findthis"></param>
		/// <param name="replacewiththis"></param>
		/// <param name="ignorecase"></param>
		/// <returns></returns>
		public string ReplaceText(string source, string findthis, string replacewiththis, bool ignorecase)
		{
			// Escaping the pattern and doubling "$" make both sides literal, so "a.b" matches only
			// itself and a replacement of "$1" is inserted as "$1", not as a group reference.
			return Regex.Replace(source, Regex.Escape(findthis), replacewiththis.Replace("$", "$$"), ignorecase ? RegexOptions.IgnoreCase : RegexOptions.None);
		}
		/// <summary>
		/// Replaces the specified string
		/// </summary>
		/// <param name="str"></param>
		/// <param name="oldValue"></param>
		/// <param name="newValue"></param>
		/// <param name="ignorecase"></param>
		/// <returns></returns>
		public string ReplaceText2(string str, string oldValue, string newValue, bool ignorecase)
		{
			StringComparison sc = ignorecase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
			// The null check on str comes first, but an empty str returns before oldValue is
			// validated, so ("", null) returns "" without throwing.
			if (str == null)
				throw new ArgumentNullException("str");
			if (str.Length == 0)
				return str;
			if (oldValue == null)
				throw new ArgumentNullException("oldValue");
			if (oldValue.Length == 0)
				throw new ArgumentException("String cannot be of zero length.");

			StringBuilder sb = new StringBuilder(str.Length);

			// A null or empty newValue deletes every match.
			bool skipNew = String.IsNullOrEmpty(newValue);

			int foundAt;
			int startSearchFrom = 0;
			// Matches do not overlap and are taken left to right. For example "aaa" with "aa"
			// replaced by "b" gives "ba".
			while ((foundAt = str.IndexOf(oldValue, startSearchFrom, sc)) != -1)
			{
				int charsUntilReplacment = foundAt - startSearchFrom;
				if (charsUntilReplacment != 0)
				{ //it's 0, when Source starts with oldValue or two olds are side by side
					sb.Append(str, startSearchFrom, charsUntilReplacment); //append everything between two replacements
				}
				if (!skipNew)
					sb.Append(newValue);
				startSearchFrom = foundAt + oldValue.Length;
				if (startSearchFrom == str.Length)
				{
					//we just replaced the end of the string, skip the rest (which would be appending 0 chars)
					return sb.ToString();
				}
			}

			//append the ending (from last match to end of string)
			int charsUntilStringEnd = str.Length - startSearchFrom;
			sb.Append(str, startSearchFrom, charsUntilStringEnd);
			return sb.ToString();
		}
		// ********************************************************
		/// <summary>
		/// Formats PowerBuilder code to be easier to read / maintain
		/// </summary>
		/// <param name="source"></param>
		/// <returns></returns>
		public string BeautifyPB(string source)
		{
			List<string> PBKeywords = Split("alias and autoinstantiate call case catch choose close commit connect constant continue create cursor declare delete describe descriptor destroy disconnect do dynamic else elseif end enumerated event execute exit external false fetch finally first for forward from function global goto halt if immediate indirect insert into intrinsic is last library loop next not of on open or parent post prepare prior private privateread privatewrite procedure protected protectedread protectedwrite prototypes public readonly ref return rollback rpcfunc select selectblob shared static step subroutine super system systemread systemwrite then this throw throws to trigger true try type until update updateblob using variables while with within _debug", " ", true).ToList();
			// Keywords that increase indent (controlflows) start and end blocks (if-end, for-next, do-loop) 
			List<string> PBStatementIncreasesIndent = Split("case else elseif finally for if insert into do select selectblob try update updateblob", " ", true).ToList();
			List<string> PBDataTypesLower = Split("blob longlong boolean long char character real date string datetime time decimal dec unsignedinteger unsignedint uint double unsignedlong ulong integer int ", " ", true).ToList();
			// Must list the same types as PBDataTypesLower. Each lowercase hit is mapped back
			// through a case-insensitive Find here, and a type missing from this list would append
			// nothing.
			List<string> PBDataTypes = Split("Blob LongLong Boolean Long Char Character Real Date String DateTime Time Decimal Dec UnsignedInteger UnsignedInt UInt Double UnsignedLong Ulong Integer Int ", " ", true).ToList();

			// Split using spaces
			source = source.Replace("//", " // ");
			// Padding comment markers and CRLF with spaces makes each one a separate token after
			// the split below. A lone LF is not padded, so it stays glued to its neighbours.
			source = source.Replace("/*", " /* ");
			source = source.Replace("*/", " */ ");
			source = source.Replace("\r\n", " \r\n ");
			// Empty entries are kept on purpose. Inside quotes each empty token is written back as
			// a space, which preserves runs of spaces in string literals, and IsOneLineIf skips
			// them.
			string[] values = source.Split(new string[] { " ", "\t" }, StringSplitOptions.None);
			List<string> lst = new List<string>();
			// Tokens that stood with no space after them in the code, such as abc in "abc"
			HashSet<int> gluedToNext = new HashSet<int>();
			StringBuilder sb = new StringBuilder();
			int i = 0; // counter
			int indent = 0;  // the intent. default is at 0
			string lastWordParm = "";
			bool inQuotes = false;
			bool inSingleQuote = false;
			bool inDoubleQuote = false;
			bool onNewLine = false;
			bool inChooseCase = false;
			bool inSingleLineComment = false;
			bool inBlockComment = false;
			string NextVal = string.Empty;

			foreach (string val in values)
			{
				if (val.Contains("\"") || val.Contains("'"))
				{
					// Every quote character becomes its own token, so "'abc'" becomes ', abc, '. A
					// token that is only a quote character falls through and is added as is.
					if (val.Length > 1)
					{
						int firstPiece = lst.Count;
						string partialVal = string.Empty;
						for (int handleInnerQuote = 0; handleInnerQuote < val.Length; handleInnerQuote++)
						{
							if (val.Substring(handleInnerQuote, 1) == "\"")
							{
								if (partialVal.Length > 0)
								{
									lst.Add(partialVal);
									partialVal = string.Empty;
								}
								lst.Add("\"");
							}
							else if (val.Substring(handleInnerQuote, 1) == "'")
							{
								if (partialVal.Length > 0)
								{
									lst.Add(partialVal);
									partialVal = string.Empty;
								}
								lst.Add("'");
							}
							else
							{
								partialVal += val.Substring(handleInnerQuote, 1);
							}
						}
						if (partialVal.Length > 0)
						{
							lst.Add(partialVal);
						}
						gluedToNext.UnionWith(Enumerable.Range(firstPiece, lst.Count - 1 - firstPiece));
						continue;
					}
				}
				if (val == "//" || val == "/*" || val == "*/")
				{
					// The space added before a comment marker is not the code's own, which matters
					// inside a string, such as "http://x".
					gluedToNext.Add(lst.Count - 1);
				}
				lst.Add(val);
			}
			// First Pass - Add tabs and uppercase keywords
			var fixedPB = lst.ToArray();
			foreach (string val in fixedPB)
			{
				NextVal = string.Empty;
				if (i < Enumerable.Count(fixedPB) - 1)
				{
					NextVal = fixedPB[i + 1];
				}
				// Keywords inside string literals are left untouched. Inside comments they are
				// still uppercased, but indentation is not changed.
				if (!inQuotes && PBKeywords.Contains(val.ToLower()))
				{
					// Process commented lines
					if ((inSingleLineComment || inBlockComment))
					{
						sb.Append(val.ToUpper());
						sb.Append(" ");
					}
					else
					{
						// Block-ending keywords reduce the indent
						if (val.ToLower() == "end" || val.ToLower() == "next" || val.ToLower() == "loop" || val.ToLower() == "else" || val.ToLower() == "elseif")
						{
							// Closers decrement before the line's tabs are written, so END, NEXT
							// and LOOP sit at the outer level. ELSE and ELSEIF step out here and
							// step back in below, because they are also in the increase list.
							indent--;
						}
						// CHOOSE CASE adds two levels, one for the block and one for its CASE
						// bodies, so END CHOOSE needs this extra decrement on top of the one for
						// END.
						if ((val + NextVal).ToLower() == "endchoose" & inChooseCase)
						{
							indent--;
						}
						// Each CASE inside a CHOOSE steps out one level for its own line, then the
						// increase list puts its body back in.
						if (val.ToLower() == "case" & inChooseCase)
						{
							indent--;
						}
						if (onNewLine)
						{
							// Backtab is enabled
							sb.Append(Repeat("\t", indent));
							onNewLine = false;
						}
						// Reduce indent back out on any lower level than 0 as we're on our last PB fix
						if (indent < 0)
						{
							// The clamp runs after the tabs are written, so a negative indent only
							// ever yields zero tabs, never a negative count.
							indent = 0;
						}
						sb.Append(val.ToUpper());
						sb.Append(" ");
						if (lastWordParm == "choose" && val.ToLower() == "case")
						{
							inChooseCase = true;
							indent++;
							indent++;
						}
						else // Not perfect (DECLARE has to be excluded), but close enough for optimization
						{
							// The lastWordParm check stops END IF, END TRY and similar closers
							// from adding a level.
							if (PBStatementIncreasesIndent.Contains(val.ToLower()) && lastWordParm != "end")
							{
								indent++;
							}
						}
						// If anything other than empty tokens follows THEN before a newline, the
						// IF is a one-liner and the level added for IF is undone.
						if (val.ToLower() == "then" && IsOneLineIf(fixedPB, i))
						{
							indent--; // since it was incremented above
						}
					}
				}
				else if (!inQuotes && PBDataTypesLower.Contains(val.ToLower()))
				{
					if (onNewLine)
					{
						// Backtab is enabled
						sb.Append(Repeat("\t", indent));
						onNewLine = false;
					}
					sb.Append(PBDataTypes.Find(a => (a.ToLower() == val.ToLower())));
					sb.Append(" ");
				}
				else if (val == "'")
				{
					// A quote directly after a token ending in an odd run of tildes is the escape
					// sequence, so it does not open or close a string. A quote of the other kind
					// inside an open string, or any quote in a comment, is also ignored.
					if ((lastWordParm.Length - lastWordParm.TrimEnd('~').Length) % 2 == 0 && !inSingleLineComment && !inBlockComment) 
					{
						// ~' is not an escape char for quote beginning, just the tilde bit
						if (inSingleQuote)
						{
							// ends quote
							inQuotes = false;
							inSingleQuote = false;
							inDoubleQuote = false;
						}
						else
						{
							if (!inDoubleQuote)
							{
								// starts quote
								inQuotes = true;
								inSingleQuote = true;
								inDoubleQuote = false;
							}
						}
					}
					if (onNewLine)
					{
						// Backtab is enabled
						sb.Append(Repeat("\t", indent));
						onNewLine = false;
					}
					sb.Append(val);
					if (!gluedToNext.Contains(i) && NextVal != "\r\n")
					{
						// A space after the quote in the code is written back
						sb.Append(" ");
					}
				}
				else if (val == "\"")
				{
					if ((lastWordParm.Length - lastWordParm.TrimEnd('~').Length) % 2 == 0 && !inSingleLineComment && !inBlockComment) 
					{
						// ~" is not an escape char for quote beginning, just the tilde bit
						if (inDoubleQuote)
						{
							// ends quote
							inQuotes = false;
							inSingleQuote = false;
							inDoubleQuote = false;
						}
						else
						{
							if (!inSingleQuote)
							{
								// starts quote
								inQuotes = true;
								inSingleQuote = false;
								inDoubleQuote = true;
							}
						}
					}
					if (onNewLine)
					{
						// Backtab is enabled
						sb.Append(Repeat("\t", indent));
						onNewLine = false;
					}
					sb.Append(val);
					if (!gluedToNext.Contains(i) && NextVal != "\r\n")
					{
						// A space after the quote in the code is written back
						sb.Append(" ");
					}
				}
				else if (val == "\r" || val == "\n" || val == "\r\n")
				{
					sb.Append(val);
					onNewLine = true;
					inSingleLineComment = false;
				}
				else if (val == "//")
				{
					if (onNewLine)
					{
						// There was one or more spaces before "//" so we add tabs from beginning of line
						sb.Append(Repeat("\t", indent));
					}
					sb.Append(val);
					// Inside a string "//" starts no comment
					inSingleLineComment = !inQuotes;
					onNewLine = false;
				}
				else if (val == "/*")
				{
					if (onNewLine)
					{
						// There was one or more spaces before "/*" so we add tabs from beginning of line
						sb.Append(Repeat("\t", indent));
					}
					sb.Append(val);
					inBlockComment = !inQuotes;
					onNewLine = false;
				}
				else if (val == "*/")
				{
					if (onNewLine)
					{
						// There was one or more spaces before "*/" so we add tabs from beginning of line
						sb.Append(Repeat("\t", indent));
					}
					sb.Append(val);
					inBlockComment = false;
					onNewLine = false;
				}
				else
				{
					// Empty tokens are dropped outside quotes but kept inside them. For example,
					// two spaces in a literal split into an empty token plus padding, and that
					// writes the two spaces back.
					if (val.Trim().Length > 0 | inQuotes)
					{
						if (onNewLine)
						{
							// Since the line wasn't blank, backtab out per indentation rules
							sb.Append(Repeat("\t", indent));
						}
						sb.Append(val);
						if (inQuotes)
						{
							// Inside a string a space is added only where the code had one, so "abc"
							// does not become "abc ".
							if (i < fixedPB.Length - 1)
							{
								if (inDoubleQuote && !gluedToNext.Contains(i))
								{
									sb.Append(" ");
								}
								if (inSingleQuote && !gluedToNext.Contains(i))
								{
									sb.Append(" ");
								}
							}
						}
						else
						{
							// We weren't in quotes, so we need to pad it until the next value
							sb.Append(" ");
						}
						onNewLine = false;
					}
				}
				lastWordParm = val.ToLower();
				i++;
			}
			// The passes must run in this order. Second aligns continuation lines, third sets
			// blank lines around blocks, and fourth removes the blank lines that the third added
			// where they are not wanted.
			return BeautifyPBForthPass(BeautifyPBThirdPass(BeautifyPBSecondPass(sb.ToString())));
		}
		private string BeautifyPBSecondPass(string source)
		{
			// Second Pass - add padding to multi-line if statements
			string[] lines = source.Split(new string[] { "\r\n" }, StringSplitOptions.None);
			var types = (Split("blob longlong boolean long char character real date string datetime time decimal dec unsignedinteger unsignedint uint double unsignedlong ulong integer int ", " ", true)).ToList();
			StringBuilder sb = new StringBuilder();
			string prevLine = string.Empty;
			bool prevLineEndsWContinuationChar = false;
			string thisLinePad = string.Empty;
			foreach (string l in lines)
			{
				string finalLine = l;
				if (!string.IsNullOrEmpty(prevLine) & prevLineEndsWContinuationChar)
				{
					// A continuation line takes the previous line's leading whitespace plus the
					// keyword pad. For example, under "IF a &" at one tab, it gets a tab and 3
					// spaces.
					finalLine = GetLeadingSpaces(prevLine) + thisLinePad + TrimStart(finalLine);
					thisLinePad = string.Empty;
				}
				// Later continuation lines keep the same alignment because their leading
				// whitespace already includes the pad, and their own leading word is not a
				// keyword, so no new pad is added.
				prevLineEndsWContinuationChar = EndsWithAmpersand(finalLine);
				if (prevLineEndsWContinuationChar)
				{
					// Pad this next line out the length of the keyword
					if (thisLinePad.Length == 0)
					{
						string lineLeadingWord = GetLeadingWord(finalLine).ToUpper();
						if (lineLeadingWord == "IF" || lineLeadingWord == "DO WHILE" || lineLeadingWord == "DO UNTIL" || lineLeadingWord == "FOR" || types.Contains(lineLeadingWord.ToLower()))
						{
							// For example "DO WHILE" gives 9 spaces, so the text of the next line
							// lines up after the keyword.
							thisLinePad = Repeat(" ", lineLeadingWord.Length + 1);  // +1 for a space
						}
					}
				}
				else
				{
					thisLinePad = string.Empty;
				}
				// Consecutive blank lines collapse to one. A blank first line is dropped, because
				// prevLine starts empty.
				if (string.IsNullOrWhiteSpace(finalLine))
				{
					if (!string.IsNullOrWhiteSpace(prevLine))
					{
						// Only allow 1 blank line before another blank line
						// No trimming, because we want to preserve indentation
						sb.AppendLine(finalLine);
					}
				}
				else
				{
					// Normal non-blank line
					sb.AppendLine(finalLine);
				}
				prevLine = finalLine;
			}
			return sb.ToString();
		}
		private string BeautifyPBThirdPass(string source)
		{
			string[] lines = source.Split(new string[] { Environment.NewLine }, StringSplitOptions.None);

			// Third Pass - add/remove space above different keywords
			StringBuilder sb = new StringBuilder();
			string prevLine = string.Empty;
			string prevLeadingWord = string.Empty;
			string leadingWord = string.Empty;
			string endingWord = string.Empty;
			string nextEndingWord = string.Empty;
			string nextLeadingWord = string.Empty;
			bool prevLineEndsWContinuationChar = false;
			long i = 0;
			foreach (string l in lines)
			{
				string parsedLine = l;
				leadingWord = GetLeadingWord(parsedLine).ToUpper();
				endingWord = GetEndingWord(parsedLine).ToUpper();
				if (i < ((Enumerable.Count(lines) - 1)))
				{
					nextLeadingWord = GetLeadingWord(lines[i + 1]).ToUpper();
					nextEndingWord = GetEndingWord(lines[i + 1]).ToUpper();
				}
				if (leadingWord == "IF" || leadingWord == "DO WHILE" || leadingWord == "DO UNTIL" || leadingWord == "FOR")
				{
					// A blank line goes before IF, DO and FOR unless the line above opens or
					// closes a block, or is itself blank.
					if (!(prevLeadingWord == "IF" || prevLeadingWord == "ELSEIF" || prevLeadingWord == "ELSE" || prevLeadingWord == "DO WHILE" || prevLeadingWord == "DO UNTIL" || prevLeadingWord == "FOR" || prevLeadingWord == "END" || prevLeadingWord == "LOOP" || prevLeadingWord == "NEXT") & !string.IsNullOrWhiteSpace(prevLine))
					{
						// This precedes the current line with a blank line, but allows commented lines.
						sb.AppendLine("");
					}
				}
				if (prevLeadingWord == "END" || prevLeadingWord == "LOOP" || prevLeadingWord == "NEXT")
				{
					// A blank line goes after END, LOOP and NEXT unless another closer follows.
					// Clearing prevLine keeps the next blank-line check from adding a second one.
					if (!(leadingWord == "END" || leadingWord == "LOOP" || leadingWord == "NEXT") & !string.IsNullOrWhiteSpace(parsedLine))
					{
						sb.AppendLine("");
						prevLine = "";
					}
				}
				if (string.IsNullOrWhiteSpace(parsedLine))
				{
					if (!string.IsNullOrWhiteSpace(prevLine))
					{
						// Only allow 1 blank line before another blank line
						if (!(nextLeadingWord == "END" || nextLeadingWord == "ELSE" || nextLeadingWord == "ELSEIF" || nextLeadingWord == "LOOP" || nextLeadingWord == "NEXT" | prevLeadingWord == "IF" || prevLeadingWord == "ELSEIF" || prevLeadingWord == "ELSE" || prevLeadingWord == "DO WHILE" || prevLeadingWord == "DO UNTIL" || prevLeadingWord == "FOR"))
						{
							// No trimming, because we want to preserve indentation
							sb.AppendLine(parsedLine);
						}
					}
				}
				else
				{
					// Normal non-blank line
					sb.AppendLine(parsedLine);
				}
				// A one-line IF has no THEN or "&" at the end. It is followed by a blank line
				// unless the next line is also a one-line IF, and it clears prevLeadingWord so the
				// next IF gets no extra blank line.
				if (leadingWord == "IF" && endingWord != "&" && endingWord != "THEN")
				{
					if (!string.IsNullOrEmpty(nextLeadingWord))
					{
						if (!(nextLeadingWord == "IF" && nextEndingWord != "&" && nextEndingWord != "THEN"))
						{
							// Unless the next line is another one-line IF, separate this one-liner by a blank line
							sb.AppendLine("");
							leadingWord = string.Empty;
							parsedLine = string.Empty;
						}
					}
					prevLeadingWord = "";
				}
				else if (!prevLineEndsWContinuationChar)
				{
					// Continuation lines do not update prevLeadingWord, so the first keyword of a
					// multi-line statement still governs the blank-line rules.
					prevLeadingWord = leadingWord;
				}
				prevLineEndsWContinuationChar = EndsWithAmpersand(parsedLine);
				prevLine = parsedLine;
				i++;
			}
			return sb.ToString();
		}

		private string BeautifyPBForthPass(string source)
		{
			string[] lines = source.Split(new string[] { Environment.NewLine }, StringSplitOptions.None);
			// Fourth Pass - Remove empty lines between one-liner IFs and comment at beginning of block
			StringBuilder sb = new StringBuilder();
			int i = 0;
			string prevLine = string.Empty;
			foreach (string l in lines)
			{
				string nextLine = GetLineAtIndex(lines, i + 1);
				bool RemoveThisWhiteLine = false;
				if (string.IsNullOrWhiteSpace(l))
				{
					// Removes a blank line that sits between two one-line IFs, or one that follows
					// a line starting with a comment marker before non-blank text.
					RemoveThisWhiteLine = IsOneLineIf(prevLine) && IsOneLineIf(nextLine);
					if (!RemoveThisWhiteLine)
					{
						RemoveThisWhiteLine = GetLeadingWord(prevLine).StartsWith("//") && !string.IsNullOrWhiteSpace(nextLine);
					}
				}
				if (!RemoveThisWhiteLine)
				{
					sb.AppendLine(l);
				}
				prevLine = l;
				i++;
			}
			return sb.ToString();
		}
		private bool IsOneLineIf(string line)
		{
			string lastWord = GetEndingWord(line).ToUpper();
			// Only lines beginning with IF and ending in something other than "&" or THEN count as
			// one-line IFs. Blank lines give false.
			if (GetLeadingWord(line).ToUpper() == "IF")
			{
				if (!(lastWord == "&" || lastWord == "THEN"))
				{
					return true;
				}
			}
			return false;
		}
		private string GetLineAtIndex(string[] lines, int v)
		{
			if (v > lines.Length - 1)
			{
				return string.Empty;
			}
			else
			{
				return lines[v];
			}
		}
		private string GetLeadingWord(string lineValParm)
		{
			string lineVal = TrimStart(lineValParm);
			string temp = string.Empty;
			for (int i = 0; i < lineVal.Length; i++)
			{
				string v = lineVal.Substring(i, 1);
				if (!(string.IsNullOrWhiteSpace((v))))
				{
					temp += v;
				}
				else
				{
					// "do" keeps going past one space so "do while x" yields "do while", matching
					// the two-word checks in the passes.
					if (temp.ToLower() == "do")
					{
						// Special case for splitting at "Do While" and "Do Until"
						temp += " ";
					}
					else
					{
						break;
					}
				}
			}
			return temp;
		}
		private string GetEndingWord(string lineValParm)
		{
			string lineVal = TrimEnd(lineValParm);
			string temp = string.Empty;
			// Returns the last whitespace-delimited word, ignoring trailing spaces and tabs. A
			// blank line gives "".
			for (int i = lineVal.Length - 1; i >= 0; i += -1)
			{
				string v = lineVal.Substring(i, 1);
				if ((string.IsNullOrWhiteSpace((v))))
				{
					break;
				}
				else
				{
					temp = v + temp;
				}
			}
			return temp;
		}
		private string GetLeadingSpaces(string v)
		{
			string temp = string.Empty;
			for (int i = 0; i < v.Length; i++)
			{
				string c = v.Substring(i, 1);
				if (!(string.IsNullOrWhiteSpace((c))))
				{
					break;
				}
				else
				{
					temp += c;
				}
			}
			return temp;
		}
		private bool EndsWithAmpersand(string v)
		{
			for (int i = v.Length - 1; i >= 0; i += -1)
			{
				string c = v.Substring(i, 1);
				// Trailing whitespace is skipped, so "x &  " counts as a continuation line.
				if ((!string.IsNullOrWhiteSpace(c)))
				{
					if (c == "&")
					{
						return true;
					}
					else
					{
						return false;
					}
				}
			}
			return false;
		}
		private bool IsOneLineIf(string[] parts, int index)
		{
			for (int i = index + 1; i < Enumerable.Count(parts); i++)
			{
				// Only tokens after index are looked at. If a newline token comes before any
				// non-empty token, the IF spans several lines. Running out of tokens also gives
				// false.
				if (parts[i] == "\r" || parts[i] == "\n" || parts[i] == "\r\n")
				{
					// There was a carriage return before we found anything, not a one line if
					return false;
				}
				if (!string.IsNullOrEmpty(parts[i]))
				{
					// Found something
					return true;
				}
			}
			return false;
		}
		private string Repeat(string v, int intentCount)
		{
			string result = string.Empty;
			// A count of zero or less returns "", so no tabs are written when the indent is not
			// positive.
			for (int i = 0; i < intentCount; i++)
			{
				result += v;
			}
			return result;
		}
	}
}
