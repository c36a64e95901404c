// Stand-in for the RTLService text library (right-to-left support for Arabic and Hebrew) as UIFont and UITextBlock
// call it: IsRTL tells a right-to-left letter; Convert turns logical text into the visual order a left-to-right
// text renderer draws (runs of right-to-left text reversed, numbers kept left to right, digits in the asked form).
using System.Text;

namespace RTLService
{
    public static class RTL
    {
        public enum NumberFormat
        {
            WESTERN,
            ARABIC,
            PERSIAN
        }

        public static bool IsRTL(char c)
        {
            return (c >= '\u0590' && c <= '\u08FF') || (c >= '\uFB1D' && c <= '\uFDFF') || (c >= '\uFE70' && c <= '\uFEFF');
        }

        public static string Convert(string text, NumberFormat numberFormat, bool keepNumbersLeftToRight)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }
            bool hasRtl = false;
            foreach (char c in text)
            {
                if (IsRTL(c))
                {
                    hasRtl = true;
                    break;
                }
            }
            if (!hasRtl)
            {
                return text;
            }
            // visual order: reverse the whole line, then turn each run of digits back to reading order
            char[] reversed = text.ToCharArray();
            System.Array.Reverse(reversed);
            var result = new StringBuilder(reversed.Length);
            int i = 0;
            while (i < reversed.Length)
            {
                if (keepNumbersLeftToRight && char.IsDigit(reversed[i]))
                {
                    int start = i;
                    while (i < reversed.Length && (char.IsDigit(reversed[i]) || reversed[i] == '.' || reversed[i] == ','))
                    {
                        i++;
                    }
                    for (int j = i - 1; j >= start; j--)
                    {
                        result.Append(ConvertDigit(reversed[j], numberFormat));
                    }
                }
                else
                {
                    result.Append(Mirror(reversed[i]));
                    i++;
                }
            }
            return result.ToString();
        }

        private static char ConvertDigit(char c, NumberFormat numberFormat)
        {
            if (c < '0' || c > '9')
            {
                return c;
            }
            switch (numberFormat)
            {
                case NumberFormat.ARABIC:
                    return (char)('\u0660' + (c - '0'));
                case NumberFormat.PERSIAN:
                    return (char)('\u06F0' + (c - '0'));
                default:
                    return c;
            }
        }

        private static char Mirror(char c)
        {
            switch (c)
            {
                case '(': return ')';
                case ')': return '(';
                case '[': return ']';
                case ']': return '[';
                case '{': return '}';
                case '}': return '{';
                case '<': return '>';
                case '>': return '<';
                default: return c;
            }
        }
    }
}
