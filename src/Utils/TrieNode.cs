using System.Collections.Generic;

namespace Telnenex.SailCraft.Utils
{
    /// <summary>
    /// A node of the sensitive-word radix trie: data is the run of characters it holds, isEnd marks
    /// that a word ends here, and children (null for a leaf) are keyed by their first character.
    /// </summary>
    public class TrieNode
    {
        public string data;
        public bool isEnd;
        public Dictionary<char, TrieNode> children;
    }
}
