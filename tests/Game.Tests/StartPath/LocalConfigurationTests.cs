/*
 * Checks that a freshly rebuilt LocalConfiguration encodes client and server settings matching the
 * client_conf and server_conf sections of the shipped local_conf.json, comparing nested tables
 * recursively.
 */
using System.Collections;
using System.IO;
using Telnenex.SailCraft.Utils;
using Xunit;

namespace Game.Tests.StartPath
{
    public class LocalConfigurationTests
    {
        [Fact]
        public void LocalConfiguration_EncodeGivesBackTheDecodedSettings()
        {
            TestEngine.Init();
            // Clearing the singleton field forces Instance to be rebuilt from the configuration
            // file rather than reusing an instance an earlier test already touched.
            BootScene.SetStatic(typeof(LocalConfiguration), "mInstance", null);
            Hashtable file = (Hashtable)UtilsJson.JsonDecode(File.ReadAllText(Path.Combine(TestEngine.RepositoryRoot, "Assets", "Resources", "Conf", "local_conf.json")));
            try
            {
                Hashtable client = LocalConfiguration.Instance.EncodeClientConfiguration();
                Hashtable server = LocalConfiguration.Instance.EncodeServerConfiguration();
                AssertSame((Hashtable)file["client_conf"], client);
                AssertSame((Hashtable)file["server_conf"], server);
            }
            finally
            {
                // Cleared again so later tests get their own instance.
                BootScene.SetStatic(typeof(LocalConfiguration), "mInstance", null);
            }
        }

        static void AssertSame(Hashtable expected, Hashtable actual)
        {
            // Counts must match first, since the loop walks only the expected keys and would miss
            // extra keys in actual.
            Assert.Equal(expected.Count, actual.Count);
            foreach (DictionaryEntry e in expected)
            {
                // Nested tables recurse; other values are compared by their Convert.ToString text,
                // so boxed values of different types that print alike still count as equal.
                Hashtable nested = e.Value as Hashtable;
                if (nested != null) AssertSame(nested, (Hashtable)actual[e.Key]);
                else Assert.Equal(System.Convert.ToString(e.Value), System.Convert.ToString(actual[e.Key]));
            }
        }
    }
}
