// Stand-in for NaException of NetApp's Manageability SDK (NetApp.Manage): ONTAPI refused the call.
using System;

namespace NetApp.Manage
{
    public class NaException : Exception
    {
        public NaException(string message) : base(message)
        {
        }
    }
}
