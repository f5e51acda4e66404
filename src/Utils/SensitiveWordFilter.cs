/*
 * Builds a compressed prefix tree of lowercase words from a line-separated text asset, for
 * SensitiveWordMgr to walk. LoadFromJson clears the tree, cuts the text into lines and passes each
 * line to AddWord. AddWord hangs a word under root by its first character. The two-argument
 * overload merges it into an existing branch, splitting a node's string where the word diverges,
 * so a node holds a run of characters rather than a single one. Each load replaces all earlier
 * words.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using Telnenex.SailCraft.AssetBundle;
namespace Telnenex.SailCraft.Utils
{
		public class SensitiveWordFilter
		{
				/// <summary>
				/// Top of the tree; its children map each word's first character to the node whose
				/// data begins with that character.
				/// </summary>
				public TrieRoot root;

				public SensitiveWordFilter ()
				{
						root = new TrieRoot ();
				}

        /// <summary>
        /// Runs as a coroutine and pauses a frame whenever the word count is a multiple of 100, so
        /// a long list is spread over frames; the check also holds while the count is still zero,
        /// so leading blank lines each yield too.
        /// </summary>
        public IEnumerator  LoadFromJson(string jsonName)
        {
            root.children.Clear();
            TextAsset asset = AssetBundleUtils.Load<TextAsset>("staticdata.assetbundle", jsonName);
            if (asset != null)
            {
                char[] separator = new char[] { '\n', '\r' };
                string content = asset.text;
                int count = 0;
                int lastIndex = 0;
                int newIndex = 0;
                string word = null;
                while (true)
                {
                    newIndex = content.IndexOfAny(separator, lastIndex);
                    if (newIndex < 0)
                    {
                        break;
                    }
                    else
                    {

                        if (newIndex != lastIndex)
                        {
                            word = content.Substring(lastIndex, newIndex - lastIndex);
                            AddWord(word);
                            count++;
                        }

                        // Treats \r\n as one break by stepping past both characters, while a lone
                        // \n or \r steps past one; empty segments between adjacent breaks are
                        // skipped by the check above.
                        if (content[newIndex] == '\n')
                        {
                            lastIndex = newIndex + 1;
                        }
                        else if (newIndex + 1 < content.Length && content[newIndex + 1] == '\n')
                        {
                            lastIndex = newIndex + 2;
                        }
                        else
                        {
                            lastIndex = newIndex + 1;
                        }
                        if (count % 100 == 0)
                        {
                            yield return null;
                        }
                    }
                }
                // Text after the last break, or the whole text when there is no break, is added
                // only when it spans at least two characters.
                if (lastIndex < content.Length - 1)
                {
                    word = content.Substring(lastIndex);
                    AddWord(word);
                }
            }
        }

        private void AddWord(string word)
        {
            if (string.IsNullOrEmpty(word))
            {
                return;
            }
            // Words are stored trimmed and lowercased, and the matcher lowercases its input the
            // same way, so matching ignores case.
            word = word.Trim().ToLower();
            if (word.Length == 0)
            {
                return;
            }
            char rootChar = word[0];
            TrieNode currentNode = null;

            // A new first character gets a leaf holding the whole word with no children; an
            // existing one hands the word to the merge overload.
            if (!root.children.ContainsKey(rootChar))
            {
                currentNode = new TrieNode();
                currentNode.data = word;
                currentNode.isEnd = true;
                currentNode.children = null;
                root.children[rootChar] = currentNode;
            }
            else
            {
                currentNode = root.children[rootChar];
                AddWord(currentNode, word);
            }
        }

        /// <summary>
        /// The caller guarantees that node data and word share their first character, so the scan
        /// starts at 1. index ends as the length of their common prefix, which then picks one of
        /// four cases: they diverge, the word is a prefix of the node, the node is a prefix of the
        /// word, or they are equal.
        /// </summary>
        private void AddWord(TrieNode currentNode, string word)
        {
            int currentWordLength = currentNode.data.Length;
            int wordLength = word.Length;
            int length = currentWordLength < wordLength ? currentWordLength : wordLength;
            int index = 1;
            for (; index < length; index++)
            {
                if (currentNode.data[index] != word[index])
                {
                    break;
                }
            }

            if (index < currentWordLength)
            {
                if (index < wordLength)
                {
                    // Split case, e.g. node "abcd" plus word "abxy" gives index 2: the node
                    // becomes "ab" and is no longer an end. Its child 'c' is "cd", which keeps the
                    // old end flag and children, and its child 'x' is "xy", a new end leaf.
                    var extend_node = new TrieNode();
                    extend_node.data = currentNode.data.Substring(index);
                    extend_node.isEnd = currentNode.isEnd;
                    extend_node.children = currentNode.children;

                    TrieNode new_node = new TrieNode();
                    new_node.data = word.Substring(index);
                    new_node.isEnd = true;
                    new_node.children = null;

                    currentNode.data = word.Substring(0, index);
                    currentNode.isEnd = false;
                    currentNode.children = new Dictionary<char, TrieNode>();

                    currentNode.children.Add(extend_node.data[0], extend_node);
                    currentNode.children.Add(new_node.data[0], new_node);
                }
                else
                {
                    // Word is a prefix of the node, e.g. "ab" into "abcd": the node becomes the
                    // end word "ab" and "cd" moves down as its only child.
                    var extend_node = new TrieNode();
                    extend_node.data = currentNode.data.Substring(index);
                    extend_node.isEnd = currentNode.isEnd;
                    extend_node.children = currentNode.children;

                    currentNode.data = word;
                    currentNode.isEnd = true;
                    currentNode.children = new Dictionary<char, TrieNode>();

                    currentNode.children.Add(extend_node.data[0], extend_node);
                }
            }
            else
            {
                if (index < wordLength)
                {
                    if (currentNode.children == null)
                    {
                        currentNode.children = new Dictionary<char, TrieNode>();
                    }

                    string subWord = word.Substring(index);
                    if (currentNode.children.ContainsKey(subWord[0]))
                    {
                        TrieNode childNode = currentNode.children[subWord[0]];
                        AddWord (childNode, subWord);
                    }
                    else
                    {
                        TrieNode newNode = new TrieNode();
                        newNode.data = subWord;
                        newNode.isEnd = true;
                        newNode.children = null;
                        currentNode.children.Add(newNode.data[0], newNode);
                    }
                }
                else
                {
                    // The word ends exactly at this node, so only the end flag is set; adding a
                    // word twice changes nothing.
                    currentNode.isEnd = true;
                }
            }
        }
    }
}
