using System.Collections.Generic;

namespace Telnenex.SailCraft.Utils
{
    /// <summary>
    /// The root of the sensitive-word trie: the top nodes, keyed by the first character of a word.
    /// </summary>
    public class TrieRoot
    {
        public Dictionary<char, TrieNode> children = new Dictionary<char, TrieNode>();
    }
}
