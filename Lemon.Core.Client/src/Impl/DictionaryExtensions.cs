/*
 * Combines two header dictionaries so that entries from the right side take precedence over the
 * left.
 */
using System.Collections.Generic;

namespace Lemon.Core.Client.Impl
{
    public static class DictionaryExtensions
    {
        public static Dictionary<string, string> LeftMerge(this Dictionary<string, string> left, Dictionary<string, string> right)
        {
            var dict = new Dictionary<string, string>();
            // With nothing to merge, the left dictionary itself is returned, so callers may get
            // the same object back rather than a copy.
            if (right == null || right.Count == 0)
            {
                return left;
            }

            // When left is empty nothing is copied, and the result holds only the right entries.
            if (left.Count > 0 && right.Count > 0)
            {
                foreach (var item in left)
                {
                    dict.Add(item.Key, item.Value);
                }
            }

            foreach (var item in right)
            {
                // A duplicate key takes the right value; for example, {a:1, b:2} merged with {b:3}
                // gives {a:1, b:3}.
                if (dict.ContainsKey(item.Key))
                {
                    dict.Remove(item.Key);
                    dict.Add(item.Key, item.Value);
                }
                else
                {
                    dict.Add(item.Key, item.Value);
                }
            }
            return dict;
        }
    }
}
