/*
 * Small response record with two integer fields and a message string.
 */
namespace Lemon.Acc.Metadata
{
    public class LMResponse
    {
        public int R { get; set; }

        public int SubSc { get; set; }

        public string Msg { get; set; }
    }
}
