using System;
using System.IO;
using System.Reflection;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;


namespace ZALVATIA
{
	public sealed class Utils
	{
		public static void Nop()
		{
			Action nop = () => {}; //nop = no operation
			nop();
		}

		public static void Swap<T> (ref T lhs, ref T rhs) {
			T temp;
			temp = lhs;
			lhs = rhs;
			rhs = temp;
		}


		//=========================================================
		//	EPSException
		//=========================================================
		// Implements generic handling of exceptions for console/gui apps.
		//
		public class EPSException : Exception
		{		
			string text;
			
			public EPSException(string str)
			{
				text = str;
			}
			
			public string Text {
				get { return text; }
			}
			
			// Builds the error message (in the event of an app crash).
			//
			public static void ExceptionMsg(string msg)
			{
				// Get the build date stamp.
				string timeStamp;
				Version version = GetProductVersion(out timeStamp);
				
				string str = "\nError\n\n" + msg
					+ "\n\nVersion\t= " + version
					+ "\nBuilt\t= " + timeStamp + "\n";
			}
		}


		//=========================================================
		//	MGSStreamReader
		//=========================================================
		public sealed class MGSStreamReader : StreamReader
		{
			private int lineNum;
			private string fileName;

			public MGSStreamReader(string fileName) : base(fileName)
			{
				this.fileName = fileName;
				lineNum = 0;
			}

			public int LineNum {
				get { return lineNum;	}
			}

			public override string ReadLine()
			{
				// The count is raised before reading, so Error reports the line just read. The
				// first line is 1.
				lineNum++;
				return base.ReadLine();
			}

			public void Error(string errorMsg)
			{
				throw new EPSException("File: "+fileName+"\nLine: "+lineNum.ToString()+"\n\n"+errorMsg);
			}
		}


		//=========================================================
		//	MGSStreamWriter
		//=========================================================
		public sealed class MGSStreamWriter : StreamWriter
		{
			private int lineNum;
			private string fileName;

			public MGSStreamWriter(string fileName) : base(fileName)
			{
				this.fileName = fileName;
				lineNum = 0;
			}

			public int LineNum {
				get { return lineNum; }
			}

			public override void WriteLine(string format, object[] arg)
			{
				// Only this overload is counted; other WriteLine calls leave LineNum unchanged.
				lineNum++;
				base.WriteLine(format, arg);
			}

			public void Error(string errorMsg)
			{
				throw new EPSException("File: "+fileName+"\nLine: "+lineNum.ToString()+"\n\n"+errorMsg);
			}
		}

		//=========================================================
		//	UniqueStringList
		//=========================================================
		public class UniqueStringList : List<string>
		{
			public UniqueStringList() : base() {}
			/// <summary>
			/// This hides List.Add rather than overriding it. A duplicate returns its existing
			/// index, otherwise the string is appended. Example: adding a, b, a returns 0, 1, 0.
			/// Calls made through a List&lt;string&gt; reference skip the check.
			/// </summary>
			public int Add(string str)
			{
				int index = IndexOf(str);
				if (index < 0)
				{
					index = this.Count;
					base.Add(str);
				}
				return index;
			}
		}
		
		//=========================================================
		//	ReverseComparer
		//=========================================================
		public sealed class ReverseComparer : IComparer<int> {
			#region IComparer<int> Members
			
			public int Compare(int x, int y) {
				// Negating CompareTo gives descending order, and since CompareTo returns -1, 0 or
				// 1, negating cannot overflow. Example: comparing 3 with 5 returns 1, so 5 sorts
				// first.
				return -x.CompareTo(y);
			}
			#endregion
		}


		//=========================================================
		//	DebugTimeSpan
		//=========================================================
		// Logs the time elapsed since construction.
		//
		public sealed class DebugTimeSpan
		{
			static log4net.ILog logger = log4net.LogManager.GetLogger(typeof(DebugTimeSpan));
			public static bool enableLogging = true;

			private string info;
			public System.Diagnostics.Stopwatch stopWatch;
			private bool logCalled;

			public DebugTimeSpan(string str)
			{
				info = str;
				stopWatch = new System.Diagnostics.Stopwatch();
				stopWatch.Start();
				logCalled = false;
			}

			/// <summary>
			/// If Log is never called, the finalizer logs at collection time, so the span reaches
			/// until then.
			/// </summary>
			~DebugTimeSpan()
			{
				if (!logCalled)
				{
					Log();
				}
			}

			public void Log()
			{
				logCalled = true;
				if (enableLogging)
				{
					// The format is minutes:seconds:milliseconds. Example: 75.5 s logs
					// [01:15:500].
					logger.InfoFormat("[{0}:{1}:{2}] - {3}",
						stopWatch.Elapsed.Minutes.ToString("00"),
						stopWatch.Elapsed.Seconds.ToString("00"),
						stopWatch.Elapsed.Milliseconds.ToString("000"),
						info);
				}
			}
		}
		

		// RandomInt
		//
		public static int RandomInt()
		{
			return randomGenerator.Next();
		}
		public static int RandomInt(int maxVal)
		{
			// The upper bound is exclusive. Example: RandomInt(3) returns 0, 1 or 2.
			return randomGenerator.Next(maxVal);
		}
		public static int RandomInt(int minVal, int maxVal)
		{
			return randomGenerator.Next(minVal, maxVal);
		}

		// RandomDouble, range is [0.0, 1.0)
		//
		static Random randomGenerator = new Random();
		public static double RandomDouble()
		{
			return randomGenerator.NextDouble();
		}

		// Characters not allowed in embedded strings.
		//
		static char[] charArrayCpp = new char[] { '/', '"' };

		// Delimiter characters.
		//
		static char[] charArrayDelims = new char[] { ' ', '\t', ',' };

		// Helper to convert file size in bytes to megabytes.
		//
		public static string SizeAsMb(uint size)
		{
			// 1048576 is 2^20. Example: 1572864 bytes gives "1.50".
			return (string.Format("{0:0.00}", (double)size / 1048576.0));
		}

		// Helper to convert to percentage, as a string, with two decimal places.
		//
		public static string AsPercent(int num, int den)
		{
			// Example: 1 of 3 gives "33.33". A zero den yields a non-numeric result instead of
			// throwing, because the division is in double.
			return string.Format("{0:0.00}", ((double)num / (double)den) * 100.0);
		}

		// Retrieves the information for this assembly. This function can only run locally.
		//
		public static string GetProductName()
		{
			return Path.GetFileNameWithoutExtension(Assembly.GetEntryAssembly().Location);
		}

		// Retrieves the information for this assembly. This function can only run locally.
		//
		public static Version GetProductVersion(out string timeStamp)
		{
			Assembly assembly = Assembly.GetExecutingAssembly();
			Version version = assembly.GetName().Version;
			DateTime first = new DateTime(2000, 1, 1);

			// converting version.Build (days) and version.Revision (seconds / 2)
			// into elapsed TimeSpan since midnight 2000-1-1
			timeStamp = first.Add(new TimeSpan(TimeSpan.TicksPerDay * version.Build + TimeSpan.TicksPerSecond * 2 * version.Revision)).ToString();

			return version;
		}
		
		
		//------------------------------------------------------------
		//	SplitArgString
		//------------------------------------------------------------
		// Splits a command line string into arguments passed to the main function.
		// Used for debugging purposes only since arguments are not assigned by O/S.
		//
		public static string[] SplitArgString(string commandLine, char[] extraDelims, bool preserveEmptyStrings)
		{
			string temp;
			if (preserveEmptyStrings)
			{
				const string marker = "~!~";
				// Each "" pair is swapped for a marker so that an empty quoted argument survives
				// the state machine as its own token.
				temp = commandLine.Replace("\"\"", marker);
		    }
			else
			{
				temp = commandLine;	//some debris below is expected
			}
			var charArray = temp.ToCharArray();

			// Run a state machine to find delimiters within quotes. They're ignored.
			int state = 0;
			int bufQuoteIndex = 0;
			bool afterDelim = true;
			int quoteCount = 0;
			for (int ii = 0; ii < charArray.Length; ++ii)
			{
				char c = charArray[ii];
				bool isQuote = IsQuote(c);
				bool isDelim = IsDelim(c, extraDelims);
                
				switch (state)
				{
					// Outside quotes, look for delims, quote or normal characters.
					case 0:	
						// A quote opens a quoted section only at the start of an argument.
						// Example: ab"c stays one literal token.
						if (isQuote && afterDelim)
						{
							bufQuoteIndex = ii;
							quoteCount = 1;	// found a quote
							state = 1;		// not outside quotes anymore
							break;
						}
						if (isDelim)
						{
							// Delimiters outside quotes become '\n', the only separator used by
							// the final Split. Runs of delimiters produce empty entries, which the
							// Split drops.
							charArray[ii] = '\n';	// replace delimiters with newlines in this section of the string
							afterDelim = true;
							break;
						}
						afterDelim = false;
						break;

					// Inside quotes, look for any quote pairs (but ignore delims).
					// Lone quote or embed quotes don't break the state machine.
					//
					// At end of quotes verify that the quote is valid and not a lone quote.
					// Set back to state 0 if num quotes passed test.
					//
                    case 1:  
					    if (isQuote)
						{
							quoteCount++;
							// A quote closes the section only when it is followed by a delimiter
							// or the end of input and the quotes seen so far are even; otherwise
							// it is kept as embedded. Example: "a b" becomes the single argument a
							// b.
							if (ii == charArray.Length-1 || IsDelim(charArray[ii+1], extraDelims))
							{
							    if (quoteCount % 2 == 0)
							    {
									// Only the opening and closing quotes are removed. An
									// unmatched opening quote leaves the rest of the line as one
									// argument, quote included.
									charArray[bufQuoteIndex] = '\n';	// replace quotes with \n if num quotes is even
									charArray[ii] = '\n';
									state = 0;
									afterDelim = true;
							    }
							}
						}
						break;
				}
                
			}


			// Return the new array with changes made by state machine.
			var strArray = new string(charArray).Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);

			// Restore the empty strings replaced by markers.
			//
			if (preserveEmptyStrings)
			{
				for (int i = 0; i < strArray.Length; ++i)
				{
					// Only a token that exactly equals the marker is restored, and it comes back
					// as two quote characters.
					if (strArray[i] == "~!~")
					{
						strArray[i] = "\"\"";
					}
				}
			}
			return strArray;
		}


		// Returns file contents as bytes.
		//
		public static byte[] ReadBinaryFile(string fileName)
		{
			var fs = new FileStream(fileName, FileMode.Open, FileAccess.Read);
			var r = new BinaryReader(fs);
			var info = new FileInfo(fileName);
			var num_bytes = info.Length;
			var bytes = r.ReadBytes((int)num_bytes);
			fs.Close();
			fs.Dispose();
			fs = null;
			r.Close();
			return bytes;
		}


		// Is this a valid TryParse-able float?
		//
		public static bool IsValidFloat(string str)
		{
			float result;
			// TryParse uses the current culture, so the accepted decimal separator depends on it.
			return float.TryParse(str, out result);
		}
		

		// Is this a valid TryParse-able int?
		//
		public static bool IsValidInt(string str)
		{
			int result;
			return int.TryParse(str, out result);
		}

				
		// Is this a valid variable name in script?
		//
		public static bool IsValidIdentifier(string str)
		{
			Regex regex = new Regex(@"[_A-Za-z][_A-Za-z0-9]*");
			Match match = regex.Match(str);

			// The match is the first identifier-like run, so it must equal the whole string.
			// Example: "a1" passes, while "1a" fails because the match is "a".
			return (match.ToString() == str);
		}


		// Meant for strings embedded in profile, contains enhancement.
		// For example, contains quotes or comments.
		//
		public static bool IsValidString(string str)
		{
			// Any '/' or '"' makes the string invalid. Example: "a/b".
			return (str.IndexOfAny(charArrayCpp)) < 0;
		}


		// Returns true if character is a quote.
		//
		static bool IsQuote(char c)
		{
			return c == '"' ? true : false;
		}


		// Returns true if character is a delimiter.
		// XML uses '<' and '>' as special chars, but not in MGS.
		//
		static bool IsDelim(char c, char[] extraDelims)
		{
			// Space, tab and comma always delimit. extraDelims, which may be null, adds more.
			if (Array.IndexOf(charArrayDelims, c) < 0)
			{
				if( extraDelims != null )
					return (Array.IndexOf(extraDelims, c) >= 0);

				return false;
			}
			return true;
		}


		// Removes all illegal unicode characters and returns the remaining string.
		//
		public static string StripInvalidUnicodeCharacters(string str)
		{
			for (int i = 0; i < str.Length; i++)
			{
				// A valid surrogate pair is skipped as a unit. A high surrogate without its low
				// half, or a lone low surrogate, is removed, and every other character is kept.
				if (char.IsHighSurrogate(str, i))
				{
					if (char.IsSurrogatePair(str, i))
					{
						i ++;
						continue;
					}
				}
				else if(char.IsLowSurrogate(str, i))
				{
				}
				else
				{
					continue;
				}

				str = str.Remove(i,1);
				// This steps back so the character shifted into position i is checked next.
				--i;
			}
			
			return str;
		}
		
		public static string DeviceUniqueIdentifier()
		{
			return string.Empty;
		}
	}
}
