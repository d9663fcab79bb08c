/*
 * Flat record for one menu entry: id, name, URL, icon, a parent number, an order value and a
 * read-only flag.
 */
namespace Lemon.Acc.Metadata
{
    public class LMMenuItem
    {
        public int FunctionId { get; set; }

        public string FunctionName { get; set; }

        public string Url { get; set; }

        public int Parent { get; set; }

        public int Order { get; set; }

        public int FType { get; set; }

        public string Icon { get; set; }

        public bool ReadOnly { get; set; }
    }
}
