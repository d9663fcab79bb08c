/*
 * Picks a splitter for the raw argument string by asking each registered splitter in turn; only
 * SlashSpliter is registered, so input without a lone '/' raises NotImplementedException, which
 * Flag.TryParse catches.
 */
using CommandFlag.Spliters;
using System;
using System.Collections.Generic;

namespace CommandFlag
{
    class SpliterFactory
    {
        private static IEnumerable<ISpliter> _spliters;

        static SpliterFactory()
        {
            _spliters = new HashSet<ISpliter>()
            {
                new SlashSpliter() ,
            };
        }
        public static ISpliter CreateSpilter(string input)
        {
            foreach (var s in _spliters)
            {
                if (s.CanSplit(input))
                {
                    return s;
                }
            }
            throw new NotImplementedException("can not splite args");
        }

       
    }
}
