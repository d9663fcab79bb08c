/*
 * Menu tree node that wraps one menu item and holds a list of child nodes.
 */
using System.Collections.Generic;

namespace Lemon.Acc.Metadata
{
    public class LMMenu
    {
        public static LMMenu Root
        {
            get
            {
                // Builds a new root on each access, with its item's FunctionId set to 0.
                return new LMMenu { Node = new LMMenuItem { FunctionId = 0 } };
            }
        }
        public LMMenuItem Node { get; set; }
        public List<LMMenu> Children { get; set; } = new List<LMMenu>();
    }
}
