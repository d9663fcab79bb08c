/*
 * Contract for turning one split argument piece into a flag item.
 */
namespace CommandFlag
{
    interface IParser
    {
        bool CanParse(string arg);
        object Parse(string arg);
    }

   
}
