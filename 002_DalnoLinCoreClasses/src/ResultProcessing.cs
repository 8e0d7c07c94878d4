/*
 * Carries a numeric error code with an accompanying message text.
 */
namespace DalnoLin.Core.Classes
{
    public class ResultProcessing
    {
        public int ErrorCode { get; set; }
        public string Message { get; set; }
    }
}
