/*
 * Converts between JSON text and the game's Hashtable and ArrayList data. JsonDecode runs a
 * private recursive-descent Parser over the text and requires that nothing but whitespace follow
 * the value. It turns any FormatException into a logged warning and a null result. JsonEncode
 * walks a value recursively through EncodeValue, which picks a JSON form by runtime type and hands
 * all text to EncodeString for quoting and escaping. Parser keeps a single forward-moving position
 * shared by all its methods, so each parse method starts at its own opening character and leaves
 * the position just past its closing one.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Text;

namespace Telnenex.SailCraft.Utils
{
    /// <summary>
    /// JSON text to and from the game's plain data: an object is a Hashtable, an array an
    /// ArrayList, a whole number an int when it fits (else a long, else a double), a number with a
    /// fraction or exponent a double, then string, bool and null.
    /// </summary>
    public static class UtilsJson
    {
        /// <summary>
        /// The value of a JSON text, or null when the text is null, empty or not valid JSON.
        /// </summary>
        public static object JsonDecode(string json)
        {
            // Empty and null text return null without a warning, unlike invalid text below.
            if (string.IsNullOrEmpty(json))
            {
                return null;
            }

            Parser parser = new Parser(json);
            try
            {
                object value = parser.ParseValue();
                // Only whitespace may follow the value, so text such as "1 2" or "{}x" is rejected
                // here instead of being cut short.
                parser.SkipWhiteSpace();
                if (!parser.AtEnd)
                {
                    throw new FormatException("Unexpected text after the JSON value");
                }
                return value;
            }
            catch (FormatException ex)
            {
                // Position is the point the parser had reached when it failed, which locates the
                // bad text in the warning.
                LoggerSingleton<AppLogger>.Warn("[UtilsJson] Invalid JSON at {0}: {1}", parser.Position, ex.Message);
                // A null result is ambiguous: it also comes back for empty input and for the
                // literal null.
                return null;
            }
        }

        /// <summary>
        /// The JSON text of a value: IDictionary as an object (keys as text), other lists and arrays
        /// as an array, numbers in invariant form, enums and other objects as their name/text.
        /// </summary>
        public static string JsonEncode(object value)
        {
            StringBuilder sb = new StringBuilder();
            EncodeValue(value, sb);
            return sb.ToString();
        }

        private static void EncodeValue(object value, StringBuilder sb)
        {
            if (value == null)
            {
                sb.Append("null");
            }
            else if (value is string || value is char || value is Enum)
            {
                // This test comes before IEnumerable because string is itself enumerable and would
                // otherwise become an array of characters. An enum gives its name and a char gives
                // a one-letter string.
                EncodeString(value.ToString(), sb);
            }
            else if (value is bool)
            {
                sb.Append((bool)value ? "true" : "false");
            }
            else if (value is double || value is float)
            {
                double number = Convert.ToDouble(value, CultureInfo.InvariantCulture);
                // JSON has no literal for NaN or infinity, so they are written as null.
                if (double.IsNaN(number) || double.IsInfinity(number))
                {
                    sb.Append("null");
                }
                else if (value is float)
                {
                    // A float is formatted as a float, so 0.1f is written as 0.1 and not as the
                    // longer digits of its widened double value.
                    sb.Append(((float)value).ToString("R", CultureInfo.InvariantCulture));
                }
                else
                {
                    sb.Append(number.ToString("R", CultureInfo.InvariantCulture));
                }
            }
            else if (value is int || value is long || value is short || value is byte || value is uint ||
                     value is ulong || value is sbyte || value is ushort || value is decimal)
            {
                // All integral types and decimal keep every digit in invariant form, so ulong and
                // decimal values beyond double precision are not rounded here.
                sb.Append(Convert.ToString(value, CultureInfo.InvariantCulture));
            }
            else if (value is IDictionary)
            {
                // This is tested before IEnumerable because a Hashtable also enumerates, as
                // DictionaryEntry items, and would otherwise come out as an array.
                IDictionary dict = (IDictionary)value;
                sb.Append('{');
                bool first = true;
                foreach (DictionaryEntry entry in dict)
                {
                    if (!first)
                    {
                        sb.Append(',');
                    }
                    first = false;
                    // Keys are always written as strings, so an int key 5 becomes "5" and decodes
                    // back as a string. Two keys with the same text would both be written, and
                    // decoding keeps the later one.
                    EncodeString(Convert.ToString(entry.Key, CultureInfo.InvariantCulture), sb);
                    sb.Append(':');
                    EncodeValue(entry.Value, sb);
                }
                sb.Append('}');
            }
            else if (value is IEnumerable)
            {
                sb.Append('[');
                bool first = true;
                foreach (object item in (IEnumerable)value)
                {
                    if (!first)
                    {
                        sb.Append(',');
                    }
                    first = false;
                    EncodeValue(item, sb);
                }
                sb.Append(']');
            }
            else
            {
                // Anything else is written as a JSON string holding the text from
                // Convert.ToString.
                EncodeString(Convert.ToString(value, CultureInfo.InvariantCulture), sb);
            }
        }

        private static void EncodeString(string text, StringBuilder sb)
        {
            sb.Append('"');
            // Quotes, backslashes and the usual control characters get short escapes. Characters
            // from space upward, non-ASCII included, are copied raw.
            foreach (char c in text)
            {
                switch (c)
                {
                    case '"':
                        sb.Append("\\\"");
                        break;
                    case '\\':
                        sb.Append("\\\\");
                        break;
                    case '\b':
                        sb.Append("\\b");
                        break;
                    case '\f':
                        sb.Append("\\f");
                        break;
                    case '\n':
                        sb.Append("\\n");
                        break;
                    case '\r':
                        sb.Append("\\r");
                        break;
                    case '\t':
                        sb.Append("\\t");
                        break;
                    default:
                        if (c < ' ')
                        {
                            sb.Append("\\u").Append(((int)c).ToString("x4"));
                        }
                        else
                        {
                            sb.Append(c);
                        }
                        break;
                }
            }
            sb.Append('"');
        }

        /// <summary>
        /// Recursive descent over the text; every error is a FormatException.
        /// </summary>
        private class Parser
        {
            private readonly string mText;
            /// <summary>
            /// Index of the next unread character. It only moves forward and is shared by every
            /// parse method.
            /// </summary>
            private int mPosition;

            public Parser(string text)
            {
                mText = text;
            }

            public int Position
            {
                get { return mPosition; }
            }

            public bool AtEnd
            {
                get { return mPosition >= mText.Length; }
            }

            public void SkipWhiteSpace()
            {
                while (mPosition < mText.Length && char.IsWhiteSpace(mText[mPosition]))
                {
                    mPosition++;
                }
            }

            /// <summary>
            /// Throws at the end of the text, so every loop over cut-off input, such as an
            /// unterminated string or array, ends in FormatException and never indexes past the
            /// text.
            /// </summary>
            private char Peek()
            {
                if (mPosition >= mText.Length)
                {
                    throw new FormatException("Unexpected end of text");
                }
                return mText[mPosition];
            }

            private void Expect(char c)
            {
                if (Peek() != c)
                {
                    throw new FormatException("Expected '" + c + "'");
                }
                mPosition++;
            }

            public object ParseValue()
            {
                SkipWhiteSpace();
                // The first character chooses the kind of value. A leading '+' or '.' does not
                // start a number and is rejected.
                char c = Peek();
                switch (c)
                {
                    case '{':
                        return ParseObject();
                    case '[':
                        return ParseArray();
                    case '"':
                        return ParseString();
                    case 't':
                        ParseWord("true");
                        return true;
                    case 'f':
                        ParseWord("false");
                        return false;
                    case 'n':
                        ParseWord("null");
                        return null;
                    default:
                        if (c == '-' || (c >= '0' && c <= '9'))
                        {
                            return ParseNumber();
                        }
                        throw new FormatException("Unexpected character '" + c + "'");
                }
            }

            private void ParseWord(string word)
            {
                // CompareOrdinal stops at the end of the text, so a cut-off word such as "tr"
                // compares unequal and throws. The character after the word is not checked here;
                // the caller judges what follows.
                if (string.CompareOrdinal(mText, mPosition, word, 0, word.Length) != 0)
                {
                    throw new FormatException("Expected " + word);
                }
                mPosition += word.Length;
            }

            private Hashtable ParseObject()
            {
                Hashtable table = new Hashtable();
                Expect('{');
                SkipWhiteSpace();
                // An empty object returns at once. Otherwise a key is required, so a trailing
                // comma as in {"a":1,} fails in ParseString on the '}'.
                if (Peek() == '}')
                {
                    mPosition++;
                    return table;
                }
                while (true)
                {
                    SkipWhiteSpace();
                    string key = ParseString();
                    SkipWhiteSpace();
                    Expect(':');
                    // Assignment is used instead of Add, so a repeated key keeps its last value
                    // instead of throwing.
                    table[key] = ParseValue();
                    SkipWhiteSpace();
                    if (Peek() == ',')
                    {
                        mPosition++;
                        continue;
                    }
                    Expect('}');
                    return table;
                }
            }

            private ArrayList ParseArray()
            {
                ArrayList list = new ArrayList();
                Expect('[');
                SkipWhiteSpace();
                // Mirrors the object case: "[]" returns at once, and a trailing comma as in [1,]
                // fails in ParseValue on the ']'.
                if (Peek() == ']')
                {
                    mPosition++;
                    return list;
                }
                while (true)
                {
                    list.Add(ParseValue());
                    SkipWhiteSpace();
                    if (Peek() == ',')
                    {
                        mPosition++;
                        continue;
                    }
                    Expect(']');
                    return list;
                }
            }

            private string ParseString()
            {
                Expect('"');
                StringBuilder sb = new StringBuilder();
                while (true)
                {
                    // Peek throws if the closing quote never comes. Every character other than a
                    // quote or a backslash is taken as it is.
                    char c = Peek();
                    mPosition++;
                    if (c == '"')
                    {
                        return sb.ToString();
                    }
                    if (c != '\\')
                    {
                        sb.Append(c);
                        continue;
                    }

                    char escaped = Peek();
                    mPosition++;
                    switch (escaped)
                    {
                        case '"':
                        case '\\':
                        case '/':
                            sb.Append(escaped);
                            break;
                        case 'b':
                            sb.Append('\b');
                            break;
                        case 'f':
                            sb.Append('\f');
                            break;
                        case 'n':
                            sb.Append('\n');
                            break;
                        case 'r':
                            sb.Append('\r');
                            break;
                        case 't':
                            sb.Append('\t');
                            break;
                        case 'u':
                            int code;
                            if (mPosition + 4 > mText.Length ||
                                !int.TryParse(mText.Substring(mPosition, 4), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out code))
                            {
                                throw new FormatException("Bad \\u escape");
                            }
                            sb.Append((char)code);
                            mPosition += 4;
                            break;
                        default:
                            throw new FormatException("Bad escape '\\" + escaped + "'");
                    }
                }
            }

            private object ParseNumber()
            {
                int start = mPosition;
                bool isWhole = true;
                while (mPosition < mText.Length)
                {
                    char c = mText[mPosition];
                    // Signs, digits, dots and exponent marks are gathered loosely; whether they
                    // form a valid number is left to the TryParse calls below.
                    if ((c >= '0' && c <= '9') || c == '-' || c == '+')
                    {
                        mPosition++;
                    }
                    else if (c == '.' || c == 'e' || c == 'E')
                    {
                        isWhole = false;
                        mPosition++;
                    }
                    else
                    {
                        break;
                    }
                }

                string text = mText.Substring(start, mPosition - start);
                // Whole numbers try int first, then long: 42 gives int 42, and 3000000000 is too
                // large for int and gives a long.
                if (isWhole)
                {
                    int intValue;
                    if (int.TryParse(text, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out intValue))
                    {
                        return intValue;
                    }
                    long longValue;
                    if (long.TryParse(text, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out longValue))
                    {
                        return longValue;
                    }
                }

                // Fractions, exponents and integers too large for long fall through to double: 1e3
                // gives 1000.0, and 99999999999999999999 gives 1E+20.
                double doubleValue;
                if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out doubleValue))
                {
                    return doubleValue;
                }
                // Text the scan accepted but no parser can read, such as "-" or "1-2", ends here
                // as a FormatException.
                throw new FormatException("Bad number '" + text + "'");
            }
        }
    }
}
