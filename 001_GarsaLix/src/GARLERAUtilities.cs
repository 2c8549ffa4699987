using System;
using System.Text;
using System.Data;

namespace GarsaLix
{
    public class GARLERAUtilities
    {
        /// <summary>
        /// One generator shared by all getRandString calls, including the padding in both encrypt
        /// methods.
        /// </summary>
        static Random rnd = new Random();


        /// <summary>
        /// Replaces only the thirteen characters listed below with percent codes and copies every
        /// other character unchanged, including percent signs and non-ASCII characters. For
        /// example, "a b&amp;c" becomes "a%20b%26c". A null argument throws.
        /// </summary>
        public static string URLEncode(string s)
        {
            StringBuilder result = new StringBuilder("");
            for (int i = 0; i < s.Length; ++i)
            {
                if (s[i] == ' ')
                {
                    result.Append("%20");
                }
                else if (s[i] == ',')
                {
                    result.Append("%2C");
                }
                else if (s[i] == '+')
                {
                    result.Append("%2B");
                }
                else if (s[i] == '!')
                {
                    result.Append("%21");
                }
                else if (s[i] == '*')
                {
                    result.Append("%2A");
                }
                else if (s[i] == '\'')
                {
                    result.Append("%27");
                }
                else if (s[i] == '/')
                {
                    result.Append("%2F");
                }
                else if (s[i] == '?')
                {
                    result.Append("%3F");
                }
                else if (s[i] == '#')
                {
                    result.Append("%23");
                }
                else if (s[i] == '&')
                {
                    result.Append("%26");
                }
                else if (s[i] == ':')
                {
                    result.Append("%3A");
                }
                else if (s[i] == '@')
                {
                    result.Append("%40");
                }
                else if (s[i] == '=')
                {
                    result.Append("%3D");
                }
                else
                    result.Append(s[i]);
            }

            return result.ToString();
        }

        public static string getRandString(int length)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < length; i++)
            {
                // Codes 65 to 90 are A to Z, so the result contains uppercase letters only; a
                // length of zero or less yields an empty string.
                int j = 65 + rnd.Next(26);
                sb.Append(Convert.ToChar(j));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Layout: 4 random letters, then for each decimal digit from last to first one random
        /// letter, the digit's code plus 65 in uppercase, and 2 random letters, then 4 more random
        /// letters, giving 8 characters plus 4 per digit. For 42, digit 2 (code 50) becomes 's',
        /// uppercased to 'S', and digit 4 becomes 'U', at indexes 5 and 9 of a 16-character string.
        /// </summary>
        public static string encryptID(int id)
        {
            StringBuilder s = new StringBuilder();
            string n = Convert.ToString(id);
            s.Append(getRandString(4));
            for (int i = n.Length - 1; i >= 0; --i)
            {
                s.Append(getRandString(1));
                int j = Convert.ToInt16(n[i]) + 65;
                s.Append(Convert.ToString(Convert.ToChar(j)).ToUpper());
                s.Append(getRandString(2));
            }
            s.Append(getRandString(4));
            return s.ToString();
        }

        /// <summary>
        /// Reads every fourth character from index Length−7 down to 4, which are encryptID's
        /// encoded digits back in their original order. It subtracts 33 because uppercasing lowered
        /// each code by 32 after 65 was added: 'S' is 83, and 83 minus 33 is 50, the digit 2.
        /// Malformed input, null, or strings shorter than 11 characters yield -1.
        /// </summary>
        public static int decryptID(string s)
        {
            try
            {
                StringBuilder r = new StringBuilder();
                for (int i = s.Length - 7; i >= 4; i -= 4)
                {
                    int j = Convert.ToInt32(s[i]) - 33;
                    r.Append(Convert.ToChar(j));
                }
                return Convert.ToInt32(r.ToString());
            }
            catch (Exception)
            {
                return -1;
            }

        }

        /// <summary>
        /// Returns 0 for an empty table, and also when the row index, field name or value fails
        /// conversion, such as a DBNull cell. A result of 0 therefore cannot be told apart from a
        /// stored zero.
        /// </summary>
        public static int tInt(DataTable tbl, int row, string field)
        {
            if (tbl.Rows.Count > 0)
            {
                try
                {
                    return Convert.ToInt32(tbl.Rows[row][field]);
                }
                catch (Exception)
                {
                    return 0;
                }
            }
            else
            {
                return 0;

            }
        }

        /// <summary>
        /// Drops every '&lt;' and replaces each apostrophe with a backtick, so "O'Neil &lt;b&gt;"
        /// becomes "O`Neil b&gt;". Null yields an empty string.
        /// </summary>
        public static string cleanString(string s)
        {
            if (s == null)
            {
                return "";
            }
            StringBuilder res = new StringBuilder("");
            for (int i = 0; i < s.Length; ++i)
            {
                if ((s[i] != '\'') && (s[i] != '<'))
                {
                    res.Append(s[i]);
                }
                if (s[i] == '\'')
                {
                    res.Append('`');
                }
            }
            return res.ToString();
        }

        /// <summary>
        /// Reverses encryptString: the payload sits at indexes 6, 13, 20 and so on, and applying
        /// ROT13 to ASCII letters a second time restores them, while other characters pass through
        /// unchanged.
        /// </summary>
        public static string decryptString(string s)
        {
            StringBuilder res = new StringBuilder();
            for (int i = 6; i < s.Length; i += 7)
            {
                int v = Convert.ToInt16(s[i]);
                if (((v >= 65) && (v < 78)) || ((v >= 97) && (v < 110)))
                {
                    v += 13;
                }
                else if (((v >= 78) && (v <= 90)) || ((v >= 110) && (v <= 122)))
                {
                    v -= 13;
                }

                res.Append(Convert.ToChar(v));
            }
            return res.ToString();
        }

        /// <summary>
        /// Emits 6 random letters, then for each character its ROT13 form followed by 6 more random
        /// letters, so the output is 7 × length + 6 characters long. For example, "Hi" gives 6
        /// letters, 'U', 6 letters, 'v', 6 letters.
        /// </summary>
        public static string encryptString(string s)
        {
            StringBuilder res = new StringBuilder();
            res.Append(getRandString(6));
            for (int i = 0; i < s.Length; ++i)
            {
                int v = Convert.ToInt16(s[i]);
                if (((v >= 65) && (v < 78)) || ((v >= 97) && (v < 110)))
                {
                    v += 13;
                }
                else if (((v >= 78) && (v <= 90)) || ((v >= 110) && (v <= 122)))
                {
                    v -= 13;
                }
                res.Append(Convert.ToChar(v));
                res.Append(getRandString(6));
            }
            return res.ToString();

        }

        /// <summary>
        /// Makes the same apostrophe-to-backtick swap as cleanString, but keeps '&lt;' and throws
        /// on null.
        /// </summary>
        public static string cleanSQL(string s)
        {
            StringBuilder res = new StringBuilder();
            for (int i = 0; i < s.Length; ++i)
            {
                if (s[i] == '\'')
                {
                    res.Append('`');
                }
                else
                {
                    res.Append(s[i]);
                }
            }
            return res.ToString();
        }

    }
}
