/*
 * Holds one prefix tree per word library and answers two questions against a chosen one: does a
 * text contain any listed word, and what does it look like with every found word masked.
 * LoadSensitiveWordLibrary must finish first; it builds each tree with SensitiveWordFilter and
 * files it by library type. Match and Replace point the shared root field at the chosen tree. They
 * then walk it from each position of the lowercased text, with Match stopping at the first hit and
 * Replace taking the longest hit at each position.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Telnenex.SailCraft.Common;

namespace Telnenex.SailCraft.Utils
{
    public class SensitiveWordMgr
    {

        public enum SensitiveWordLibraryType
        {
            General = 1,
            Precision = 2,
        };

        static SensitiveWordMgr mInstance;
        Dictionary<SensitiveWordLibraryType, SensitiveWordFilter> mSensitiveWordLibarayDic = new Dictionary<SensitiveWordLibraryType, SensitiveWordFilter>();

        public static SensitiveWordMgr Instance
        {
            get
            {
                if (mInstance == null)
                {
                    mInstance = new SensitiveWordMgr();
                }
                return mInstance;
            }
        }

        TrieRoot root;
        /// <summary>
        /// Asset names in load order; entry i is stored under type i+1, so "SensitiveWord" becomes
        /// General and "SensitiveWordPrecision" becomes Precision.
        /// </summary>
        string[] sensitiveWordLibrary = new string[] { "SensitiveWord", "SensitiveWordPrecision" };

        public IEnumerator  LoadSensitiveWordLibrary()
        {
            // Clearing first lets a reload succeed, since Dictionary.Add throws on a key already
            // present.
            mSensitiveWordLibarayDic.Clear();
            for (int i = 0; i < sensitiveWordLibrary.Length; i++)
            {
                string libraryName = sensitiveWordLibrary[i];
                SensitiveWordFilter sensitiveWord= new SensitiveWordFilter();
                // Each load is awaited as its own coroutine, so the libraries fill one after
                // another in array order.
                yield return CoroutineUtil.StartMonoCoroutine(sensitiveWord.LoadFromJson(libraryName));
                mSensitiveWordLibarayDic.Add((SensitiveWordLibraryType)(i+1),sensitiveWord);
            }
        }

        /// <summary>
        /// Points root at the tree of the given type; an unknown type only logs, leaving root as it
        /// was, which is null before any successful lookup.
        /// </summary>
        private void GetSensitiveWordLibrary(SensitiveWordLibraryType wordType)
        {
            if (mSensitiveWordLibarayDic.ContainsKey(wordType))
            {
                root = mSensitiveWordLibarayDic[wordType].root;
            }else
            {
                LoggerSingleton<AppLogger>.Error("没有这个词库！！");
            }
        }
        /// <summary>
        /// 敏感词匹配
        /// </summary>
        /// <param name="content">传入的字符串</param>
        /// <param name="type">词库类型，默认为精细词库</param>
        /// <returns>符合敏感词规则true，不符合false</returns>
        public bool Match(string content, SensitiveWordLibraryType type = SensitiveWordLibraryType.Precision)
        {
            // Every start position whose character keys a root child is tried, and the first
            // success returns true.
            if (string.IsNullOrEmpty(content))
            {
                return false;
            }
            GetSensitiveWordLibrary(type);
            string lower_content = content.ToLower();
            int length = lower_content.Length;
            for (int index = 0; index < length; index++)
            {
                if (root.children.ContainsKey(lower_content[index]))
                {
                    if (Match(root.children[lower_content[index]], lower_content, index))
                    {
                        return true;
                    }
                }
                else
                {
                    continue;
                }
            }
            return false;
        }

        /// <summary>
        /// 敏感词匹配
        /// </summary>
        /// <param name="content">传入的字符串</param>
        /// <param name="indexList">敏感词位置集合</param>
        /// <param name="lengthList">敏感词长度集合</param>
        private void Match(string content, out List<int> indexList, out List<int> lengthList)
        {


            // Uses root as set by the caller. Hits are found left to right and never overlap:
            // after a hit the index jumps past it, so "abab" with word "ab" yields hits at 0 and
            // 2.
            indexList = new List<int>();
            lengthList = new List<int>();
            if (string.IsNullOrEmpty(content))
            {
                return;
            }
            string lower_content = content.ToLower();
            int length = content.Length;
            for (int index = 0; index < length; index++)
            {
                if (root.children.ContainsKey(lower_content[index]))
                {
                    int len = MatchContent(root.children[lower_content[index]], lower_content, index);
                    if (len > 0)
                    {
                        indexList.Add(index);
                        lengthList.Add(len);
                        index = index + (len - 1);
                    }
                    else
                    {
                        continue;
                    }
                }
                else
                {
                    continue;
                }
            }
        }

        private bool Match(TrieNode currentNode, string content, int fromIndex)
        {
            // currentNode was reached by matching content[fromIndex], so only its remaining
            // characters are compared. Once they all match, a node that ends a word succeeds at
            // once, since the shortest word is enough. Otherwise the walk descends to the child
            // keyed by the next character. Text that stops inside a node fails, and text ending
            // exactly at a node's end succeeds only if that node ends a word.
            int currentWordLength = currentNode.data.Length;
            int wordLength = content.Length - fromIndex;
            int length = currentWordLength < wordLength ? currentWordLength : wordLength;
            int index = 1;
            for (; index < length; index++)
            {
                if (currentNode.data[index] != content[index + fromIndex])
                {
                    break;
                }
            }

            if (index < currentWordLength)
            {
                return false;
            }
            else
            {
                if (index < wordLength)
                {
                    if (currentNode.isEnd)
                    {
                        return true;
                    }
                    else
                    {
                        if (currentNode.children != null)
                        {
                            if (currentNode.children.ContainsKey(content[index + fromIndex]))
                            {
                                return Match(currentNode.children[content[index + fromIndex]], content, index + fromIndex);
                            }
                        }
                    }
                }
                else
                {
                    return currentNode.isEnd;
                }
            }

            return false;
        }

        /// <param name="fromIndex">待比较的开始位置</param>
        private int MatchContent(TrieNode currentNode, string content, int fromIndex)
        {
            // Returns the length of the longest listed word starting at fromIndex along this
            // branch, or 0 if there is none. A nonzero child result adds this node's length, and a
            // failed deeper walk falls back to this node when it ends a word. With "ab" and
            // "abcd", "abcde" gives 2+2 = 4 and "abcx" gives 2.
            int currentWordLength = currentNode.data.Length;
            int wordLength = content.Length - fromIndex;
            int length = currentWordLength < wordLength ? currentWordLength : wordLength;
            int index = 1;
            for (; index < length; index++)
            {
                if (currentNode.data[index] != content[index + fromIndex])
                {
                    break;
                }
            }

            if (index < currentWordLength)
            {
                return 0;
            }
            else
            {
                if (index < wordLength)
                {
                    if (currentNode.children != null)
                    {
                        if (currentNode.children.ContainsKey(content[index + fromIndex]))
                        {
                            int rtnVal = MatchContent(currentNode.children[content[index + fromIndex]], content, index + fromIndex);
                            if (rtnVal != 0)
                            {
                                return currentWordLength + rtnVal;
                            }
                        }
                    }
                }
            }
            return (currentNode.isEnd) ? currentNode.data.Length : 0;
        }

        /// <summary>
        /// 替换成敏感词
        /// </summary>
        /// <param name="content">传入的字符串</param>
        /// <param name="newChar">替换字符</param>
        /// <param name="type">词库类型，默认为精细词库</param>
        public string Replace(string content, char newChar, SensitiveWordLibraryType type = SensitiveWordLibraryType.Precision)
        {
            List<int> indexList;
            List<int> lengthList;
            GetSensitiveWordLibrary(type);
            Match(content, out indexList, out lengthList);
            // Unmatched spans are copied from the original text, keeping their case, and each
            // match becomes newChar repeated once per character, so the length stays the same:
            // with word "ab", "xABcd" and '*' give "x**cd".
            StringBuilder sb = new StringBuilder();
            int count = indexList.Count;
            int lastIndex = 0;
            for (int i = 0; i < count; i++)
            {
                sb.Append(content, lastIndex, indexList[i] - lastIndex);
                sb.Append(newChar, lengthList[i]);
                lastIndex = indexList[i] + lengthList[i];
            }
            // Appends the tail after the last match, or the whole text when nothing matched.
            sb.Append(content, lastIndex, content.Length - lastIndex);
            return sb.ToString();
        }
    }
}
