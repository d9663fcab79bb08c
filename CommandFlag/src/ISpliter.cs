/*
 * Contract for testing and cutting a raw argument string into pieces.
 */
namespace CommandFlag
{
    interface ISpliter
    {
        bool CanSplit(string input);

        string[] Splite(string input);
    }

  
}
