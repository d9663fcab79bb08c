using System;

namespace CommandFlag.Parsers
{
    class EqualStringParser : IParser
    {
        public bool CanParse(string arg)
        {

            // Split never returns an empty array, so any non-null arg is accepted.
            return arg.Split('=').Length > 0;
        }

        public object Parse(string arg)
        {
            var ss = arg.Split('=');
            var vv = "";
            // Value is set only for exactly one '='; "a" and "a=b=c" get empty.
            if (ss.Length == 2)
            {
                vv = ss[1];
            }
            var flag = new FlagItem<string>()
            {
                Name = ss[0].Trim(),
                Value = vv.Trim()
            };
            return flag;
        }


    }
}
