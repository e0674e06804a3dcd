/*
 * Pairs a success flag with an error message; a new instance reports success with no message.
 */
namespace LogReader
{
    public class ErrorDetail
    {
        public ErrorDetail()
        {
            bIsSuccess = true;
            strErrorMessage = null;
        }

        public bool bIsSuccess { get; set; }

        public string strErrorMessage { get; set; }
    }
}
