/*
 * Scans a text once and lazily yields each maximal run of right-to-left characters as a start and
 * a length.
 */
using System.Collections.Generic;

namespace MailClient.Utils.Text
{
	/// <summary>
	/// The runs of right-to-left characters (Hebrew, Arabic and their forms) in a text.
	/// </summary>
	public static class RtlTextUtils
	{
		public static IEnumerable<TextRange> GetRtlRanges(string text)
		{
			int start = -1;
			// Going one index past the end treats the end as a non-RTL character, so a run
			// reaching the last character is still yielded; "ab" followed by two Hebrew letters
			// gives (2, 2).
			for (int i = 0; i <= (text ?? string.Empty).Length; i++)
			{
				bool rtl = i < text.Length && IsRtl(text[i]);
				if (rtl && start < 0)
					start = i;
				else if (!rtl && start >= 0)
				{
					yield return new TextRange(start, i - start);
					start = -1;
				}
			}
		}

		static bool IsRtl(char c)
		{
			return (c >= '\u0590' && c <= '\u08FF') || (c >= '\uFB1D' && c <= '\uFDFF') || (c >= '\uFE70' && c <= '\uFEFF');
		}
	}

	public struct TextRange
	{
		public TextRange(int start, int length)
		{
			Start = start;
			Length = length;
		}

		public int Start { get; private set; }

		public int Length { get; private set; }
	}
}
