using System.Collections.Generic;
using System.Linq;

namespace CommandFlag.Spliters
{
    class SlashSpliter : ISpliter
    {

        public bool CanSplit(string input)
        {
            // "//" is an escape, not a separator, so "a//b" has none and is rejected. The escape is
            // held as '\0', which a command line cannot carry, so a literal '|' stays as it is.
            return input.Replace(@"//", "\0").IndexOf('/') > -1;
        }

        public string[] Splite(string input)
        {
            var replaced = input.Replace(@"//", "\0");
            Stack<string> stack = new Stack<string>();
            int firstSlash = replaced.IndexOf('/');
            int nextSlash = 0;

            // Text before the first slash is dropped.
            string txt = replaced.Substring(firstSlash + 1);

            while ((nextSlash = txt.IndexOf('/')) > 0)
            {
                stack.Push(txt.Substring(0, nextSlash).Replace("\0", @"//"));
                txt = txt.Substring(nextSlash + 1);
            }
            if (txt.Length > 0)
            {
                stack.Push(txt.Replace("\0", @"//"));
            }
            // Stack order reverses the segments: "/a=1/b" yields ["b", "a=1"].
            return stack.ToArray();
        }
       

    }
}
