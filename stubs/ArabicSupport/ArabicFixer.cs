// Stand-in for the ArabicSupport library: makes right-to-left text ready for a left-to-right
// renderer. Each Arabic letter takes its presentation form (isolated, final, initial or medial, by
// whether its neighbours join it; lam-alef as one ligature), and each line holding Arabic or Hebrew
// letters is reversed into display order, runs of digits and Latin letters kept left to right.
using System.Collections.Generic;
using System.Text;

namespace ArabicSupport
{
    public static class ArabicFixer
    {
        // Forms each letter has, for U+0621..U+063A and U+0641..U+064A in order: their presentation
        // forms follow one another from U+FE80 (isolated, final, initial, medial).
        const string FormCounts = "12222424244444222244444444" + "4444444224";
        static readonly Dictionary<char, int> firstForm = new Dictionary<char, int>();
        static readonly Dictionary<char, int> formCount = new Dictionary<char, int>();

        static ArabicFixer()
        {
            int code = 0xFE80;
            for (int i = 0; i < FormCounts.Length; i++)
            {
                char letter = (char)(i < 26 ? 0x0621 + i : 0x0641 + i - 26);
                firstForm[letter] = code;
                formCount[letter] = FormCounts[i] - '0';
                code += formCount[letter];
            }
        }

        static bool IsHaraka(char c)
        {
            return (c >= '\u064B' && c <= '\u0652') || c == '\u0670';
        }

        static bool IsRTL(char c)
        {
            return (c >= '\u0590' && c <= '\u06FF') || (c >= '\uFB1D' && c <= '\uFEFC');
        }

        static bool IsLTR(char c)
        {
            return char.IsDigit(c) || (c < '\u0250' && char.IsLetter(c));
        }

        // Whether the letter can join the one after it, and the one before it.
        static bool JoinsNext(char c)
        {
            return c == '\u0640' || (formCount.ContainsKey(c) && formCount[c] == 4);
        }

        static bool JoinsPrevious(char c)
        {
            return c == '\u0640' || (formCount.ContainsKey(c) && formCount[c] > 1);
        }

        public static string Fix(string str, bool showTashkeel, bool useHinduNumbers)
        {
            string[] lines = str.Split('\n');
            for (int i = 0; i < lines.Length; i++)
            {
                lines[i] = FixLine(lines[i], showTashkeel, useHinduNumbers);
            }
            return string.Join("\n", lines);
        }

        static string FixLine(string line, bool showTashkeel, bool useHinduNumbers)
        {
            List<char> letters = new List<char>();
            foreach (char c in line)
            {
                if (showTashkeel || !IsHaraka(c))
                {
                    letters.Add(useHinduNumbers && c >= '0' && c <= '9' ? (char)('\u0660' + c - '0') : c);
                }
            }

            StringBuilder shaped = new StringBuilder();
            for (int i = 0; i < letters.Count; i++)
            {
                char c = letters[i];
                if (!formCount.ContainsKey(c))
                {
                    shaped.Append(c);
                    continue;
                }
                int prev = Neighbour(letters, i, -1);
                int next = Neighbour(letters, i, 1);
                bool joinPrev = prev >= 0 && JoinsNext(letters[prev]);
                if (c == '\u0644' && next >= 0 && Ligature(letters[next]) > 0)
                {
                    shaped.Append((char)(Ligature(letters[next]) + (joinPrev ? 1 : 0)));
                    letters.RemoveAt(next);
                    continue;
                }
                bool joinNext = next >= 0 && JoinsPrevious(letters[next]) && formCount[c] == 4;
                int form = joinPrev && joinNext ? 3 : joinNext ? 2 : joinPrev && formCount[c] > 1 ? 1 : 0;
                shaped.Append((char)(firstForm[c] + form));
            }

            string result = shaped.ToString();
            bool rtl = false;
            foreach (char c in result)
            {
                rtl |= IsRTL(c);
            }
            if (!rtl)
            {
                return result;
            }

            // Display order: the line reversed, each run of digits and Latin letters kept as it is.
            List<string> runs = new List<string>();
            for (int i = 0; i < result.Length;)
            {
                int end = i + 1;
                if (IsLTR(result[i]))
                {
                    while (end < result.Length && IsLTR(result[end]))
                    {
                        end++;
                    }
                }
                runs.Add(result.Substring(i, end - i));
                i = end;
            }
            runs.Reverse();
            return string.Concat(runs);
        }

        static int Neighbour(List<char> letters, int i, int step)
        {
            for (int j = i + step; j >= 0 && j < letters.Count; j += step)
            {
                if (!IsHaraka(letters[j]))
                {
                    return j;
                }
            }
            return -1;
        }

        // The isolated lam-alef ligature for the alef that follows a lam, or 0.
        static int Ligature(char alef)
        {
            switch (alef)
            {
                case '\u0622': return 0xFEF5;
                case '\u0623': return 0xFEF7;
                case '\u0625': return 0xFEF9;
                case '\u0627': return 0xFEFB;
                default: return 0;
            }
        }
    }
}
