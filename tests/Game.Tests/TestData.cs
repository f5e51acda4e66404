using System.Collections;

namespace Game.Tests
{
    public static class TestData
    {
        /// <summary>
        /// A Hashtable of alternating keys and values, as a server answer or a table row gives them.
        /// </summary>
        public static Hashtable Table(params object[] keysAndValues)
        {
            Hashtable table = new Hashtable();
            for (int i = 0; i + 1 < keysAndValues.Length; i += 2)
            {
                table[keysAndValues[i]] = keysAndValues[i + 1];
            }
            return table;
        }
    }
}
