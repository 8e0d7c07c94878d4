/*
 * Holds a task name and the prefix and suffix values given with it.
 */
namespace DalnoLin.Core.Classes
{
    public class OutputOptions
    {
        public string TaskName { get; set; }
        public string PrefixValue { get; set; }
        public string SuffixValue { get; set; }
    }
}
