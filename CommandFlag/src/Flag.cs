/*
 * Parses one argument string into named flag values and looks them up by name. TryParse gets a
 * splitter from SpliterFactory to cut the string into pieces. It then asks ParserFactory for a
 * parser for each piece and adds each parsed FlagItem to _flagItems. Lookups filter that set by
 * the item's generic type and compare names case-insensitively. Any exception during parsing is
 * swallowed and reported as false.
 */
using CommandFlag.Parsers;
using CommandFlag.Spliters;
using System;
using System.Linq;
using System.Collections.Generic;

namespace CommandFlag
{
    public class Flag
    {
        /// <summary>
        /// 内部使用了System.Collections.Generic.HashSet所以，存储的类型一定要去覆盖 Object.Hashcode 和 Object.Equals，因为Hash函数，
        /// 都要依赖于Hashcode方法，判断对象是否一致，都依赖于Equals方法
        /// </summary>
        private ICollection<object> _flagItems;

        public Flag()
        {
            _flagItems = new HashSet<object>();
        }
        /// <summary>
        /// 尝试根据Flag获取值
        /// </summary>
        /// <typeparam name="T">值类型</typeparam>
        /// <param name="flag">key名</param>
        /// <param name="value">值</param>
        /// <returns></returns>
        public bool TryGet<T>(string flag, out T value)
        {
            // Only items stored as exactly FlagItem<T> are seen, so with EqualStringParser's
            // output only TryGet<string> can succeed; a name differing only in case still matches.
            var item = _flagItems.OfType<FlagItem<T>>().FirstOrDefault(f => string.Equals(f.Name, flag, StringComparison.OrdinalIgnoreCase));
            if (item != null)
            {
                value = item.Value;
                return true;
            }
            value = default(T);
            return false;
        }
        /// <summary>
        /// 查看是否存在
        /// </summary>
        /// <param name="flag"></param>
        /// <returns></returns>
        public bool Exsit(string flag)
        {
            return _flagItems.OfType<FlagItem<string>>().Any(f => string.Equals(f.Name, flag, StringComparison.OrdinalIgnoreCase));
        }
        /// <summary>
        /// 根据arg解析Flag
        /// </summary>
        /// <param name="args"></param>
        /// <param name="flag"></param>
        /// <returns></returns>
        public static bool TryParse(string args, out Flag flag)
        {
            try
            {
                flag = new Flag();
                var spliter = SpliterFactory.CreateSpilter(args);
                var flags = spliter.Splite(args);
                foreach (var f in flags)
                {
                    var parser = ParserFactory.CreateParser(f);
                    flag._flagItems.Add(parser.Parse(f));
                }
                return true;
            }
            catch
            {
                // Input without a '/' to split on, or any parser failure, ends here with flag left
                // null.
                flag = null;
                return false;
            }
        }
    }


}
