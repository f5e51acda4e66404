/*
 * Rewrites JSON text character by character into an indented layout, tracking only the nesting
 * depth and whether it is inside a string. Outside strings it drops existing whitespace, breaks
 * lines after openers and commas and before closers, and adds a space after each colon. Inside
 * strings every character, escapes included, is copied unchanged. Format can be called any number
 * of times, since it only reads the stored text.
 */
using System.Text;

namespace Telnenex.SailCraft.Utils
{
    /// <summary>
    /// Re-indents a JSON text for reading (logs, the saved checklist): one member or element a
    /// line, four spaces a level. The text itself is not checked; strings are copied as they are.
    /// </summary>
    public class JsonFormatter
    {
        private const string INDENT = "    ";

        private readonly string mJson;

        public JsonFormatter(string json)
        {
            // A null input is kept as empty text, so Format then returns an empty string.
            mJson = json ?? "";
        }

        public string Format()
        {
            StringBuilder sb = new StringBuilder(mJson.Length * 2);
            int depth = 0;
            // While this is true, braces, commas and colons are plain string content and are not
            // reformatted.
            bool inString = false;
            for (int i = 0; i < mJson.Length; i++)
            {
                char c = mJson[i];
                if (inString)
                {
                    sb.Append(c);
                    // The character after a backslash is copied at once, so an escaped quote such
                    // as \" does not end the string.
                    if (c == '\\' && i + 1 < mJson.Length)
                    {
                        sb.Append(mJson[++i]);
                    }
                    else if (c == '"')
                    {
                        inString = false;
                    }
                    continue;
                }

                switch (c)
                {
                    case '"':
                        inString = true;
                        sb.Append(c);
                        break;
                    case '{':
                    case '[':
                        sb.Append(c);
                        // Looks past whitespace for an immediate closer, so for example "[ ]" is
                        // written as "[]" and depth stays unchanged.
                        int next = NextNonWhiteSpace(i + 1);
                        if (next < mJson.Length && (mJson[next] == '}' || mJson[next] == ']'))
                        {
                            // An empty object or array stays on one line.
                            sb.Append(mJson[next]);
                            // Jumping to the closer keeps it from reaching the closing case, which
                            // would lower depth without a matching rise.
                            i = next;
                        }
                        else
                        {
                            depth++;
                            NewLine(sb, depth);
                        }
                        break;
                    case '}':
                    case ']':
                        // Depth drops before the line break so the closer lines up with the line
                        // holding its opener: with {"a":[1,2]} the ] sits four spaces in and the }
                        // at column zero.
                        depth--;
                        NewLine(sb, depth);
                        sb.Append(c);
                        break;
                    case ',':
                        sb.Append(c);
                        NewLine(sb, depth);
                        break;
                    case ':':
                        sb.Append(": ");
                        break;
                    default:
                        // Whitespace outside strings is dropped so the old layout never mixes with
                        // the new one; anything else, such as digits, true or null, is copied as
                        // it is.
                        if (!char.IsWhiteSpace(c))
                        {
                            sb.Append(c);
                        }
                        break;
                }
            }
            return sb.ToString();
        }

        private int NextNonWhiteSpace(int index)
        {
            while (index < mJson.Length && char.IsWhiteSpace(mJson[index]))
            {
                index++;
            }
            return index;
        }

        private static void NewLine(StringBuilder sb, int depth)
        {
            sb.Append('\n');
            for (int i = 0; i < depth; i++)
            {
                sb.Append(INDENT);
            }
        }
    }
}
