using MELVITIA.Neton;
using System.Text;

namespace MELVITIA.Neton
{
    /** Provides storage for different message types and is used when registering
     * and unregistering specific message types. 
     */
    public class NetonMsgType
    {
        /// <summary>
        /// Packed big-endian from at most four ASCII bytes. Equality and hashing depend only on
        /// this value.
        /// </summary>
        private int value;

        /// <summary>
        /// ASCIIEncoding turns every non-ASCII character into one '?' byte. The byte count
        /// therefore always equals the character count, and such characters are not rejected.
        /// </summary>
        private ASCIIEncoding encoding = new ASCIIEncoding();

        /**
         * <summary>Constructor.</summary>
         * 
         * <param name="value">The message type represented as a string
         * where the length of the string cannot be longer than 4 in length</param>
         * 
         * <exception cref="NetonException">If the string value is longer than 4 characters</exception>
         */
        public NetonMsgType(string value)
        {
            // A null string makes GetBytes throw before the length check runs.
            byte[] array = encoding.GetBytes(value);
            // The accepted range is 1 to 4 bytes, so an empty string also throws even though the
            // exception text mentions only the upper limit.
            if (array.Length > 0 && array.Length < 5)
            {
                this.value = byteArrayToInt(array);
            }
            else
            {
                throw new NetonException("The string value must be between 1 and 4 ASCII characters but was: " + array.Length);
            }
        }

        /**
         * <summary>Constructor.</summary>
         * 
         * <param name="value">The message type represented as an int value where the total length
         * of an ASCII string doesn't exceed the size of an int value</param>
         */
        public NetonMsgType(int value)
        {
            // The value is stored without checking it. A zero byte inside it cuts short what
            // GetStringValue returns, and 0 gives an empty string.
            this.value = value;
        }

        /**
         * Returns the int-value of the message type. This is the value transferred in a neton
         * message.
         */
        public int GetIntValue()
        {
            return value;
        }

        /**
         * Returns the string-value of the message type. This value can be used for debugging and
         * informational purposes to inspect a received message type.
         */
        public string GetStringValue()
        {
            // The round trip only holds for values without a zero byte below the highest non-zero
            // byte. For example, 0x41004200 comes back as an empty string.
            return encoding.GetString(intToByteArray(value));
        }

        public override int GetHashCode()
        {
            // Using the packed value keeps the hash consistent with Equals, so two types built
            // from "AB" and 16706 collide as equal keys.
            return GetIntValue();
        }

        public override bool Equals(object obj)
        {
            // Only NetonMsgType instances can match, and null fails the type test and returns
            // false.
            return (obj is NetonMsgType) && ((NetonMsgType)obj).GetIntValue() == GetIntValue();
        }

        public override string ToString()
        {
            return GetStringValue();
        }

        private static int byteArrayToInt(byte[] b)
        {
            // The check also guards direct callers, because the string constructor already limits
            // the length to 4.
            if (b.Length > 4)
            {
                throw new NetonException("The byte array must have at most 4 bytes.");
            }
            int value = 0;
            for (int i = 0; i < b.Length; i++)
            {
                // Each byte shifts the earlier ones left, so the first character ends up most
                // significant. For example, "AB" gives 0x41 << 8 | 0x42 = 0x4142 = 16706, and "A"
                // gives 65. With only ASCII bytes (below 0x80) the result is never negative.
                value = (value << 8) | (b[i] & 0xff);
            }
            return value;
        }

        private static byte[] intToByteArray(int a)
        {
            byte[] result = new byte[4];
            int skip = 0;
            // Bytes are read from the least significant end and stored from index 3 downward. The
            // loop stops at the first zero byte, so shorter codes (whose high bytes are zero) come
            // out without padding.
            for (int i = 3; i > -1; i--)
            {
                byte b = (byte)((a >> ((3 - i) * 8)) & 0x000000ff);
                // A byte is compared as unsigned, so this test means "non-zero". A value that
                // prints negative as an int, such as 0x80 in the top byte, is still kept.
                if (b > 0)
                {
                    result[i] = b;
                    skip++;
                }
                else
                {
                    break;
                }
            }

            // When fewer than four bytes were found, the filled bytes sit at the end of result.
            // For 16706 these are index 2 = 0x41 and index 3 = 0x42.
            if (skip != result.Length)
            {
                byte[] newResult = new byte[skip];
                // This is the number of empty leading slots, used to shift the filled bytes to the
                // front. For 16706, skip is 2 and skip_c is 2, giving newResult = {0x41, 0x42},
                // which reads as "AB".
                int skip_c = result.Length - skip;
                for (int i = 3; i > -1; i--)
                {
                    if (result[i] != 0)
                    {

                        // This stops at the same zero byte as the first loop, so it copies exactly
                        // skip bytes and never writes below index 0.
                        newResult[i - skip_c] = result[i];
                    }
                    else
                    {
                        break;
                    }
                }
                // For 0, skip is 0 and an empty array is returned.
                result = newResult;
            }
            return result;
        }
    }
}
