/*
 * Turns a name=value piece into a trimmed string FlagItem.
 */
using System;

namespace CommandFlag.Parsers
{
    class EqualStringParser : IParser
    {
        public bool CanParse(string arg)
        {

            // Split always returns at least one element, so any non-null string passes.
            return arg.Split('=').Length > 0;
        }

        public object Parse(string arg)
        {
            var parts = arg.Split('=');
            var value = "";
            // Only exactly one '=' sets a value; "a" and "a=b=c" get an empty one.
            if (parts.Length == 2)
            {
                value = parts[1];
            }
            var flag = new FlagItem<string>()
            {
                Name = parts[0].Trim(),
                Value = value.Trim()
            };
            return flag;
        }


    }
}
