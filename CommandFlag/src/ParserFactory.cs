/*
 * Picks a parser for one argument piece by asking each registered parser in turn whether it can
 * handle it; only EqualStringParser is registered, and an unmatched piece raises
 * NotSupportedException.
 */
using CommandFlag.Parsers;
using System;
using System.Collections.Generic;

namespace CommandFlag
{
    class ParserFactory
    {
        private static IEnumerable<IParser> _parsers; 
        static ParserFactory ()
        {
            _parsers = new HashSet<IParser>()
            {
                new EqualStringParser() ,
            };    
        }
        public static IParser CreateParser(string arg)
        {
            foreach(var s in _parsers)
            {
                if (s.CanParse(arg))
                {
                    return s;
                }
            }
            throw new NotSupportedException("参数转化不被支持");
        }

    }
}
