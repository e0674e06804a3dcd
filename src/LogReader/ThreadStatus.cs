/*
 * Reports whether a worker thread is running, together with an error detail.
 */
namespace LogReader

{
    public class ThreadStatus

    {

        public bool ThreadRunning { get; set; }

        public ErrorDetail ThreadErrorDetail { get; set; }
    }
}
