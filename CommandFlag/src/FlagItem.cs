/*
 * Holds one parsed flag: its name and its typed value.
 */
namespace CommandFlag
{
    class FlagItem<T>
    {
        public string Name { get; set; }
        public T Value { get; set; }
    }

 
}
