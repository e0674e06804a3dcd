/*
 * Opens an authenticated connection to a remote disk share through the Windows networking API when
 * constructed, and cancels it on Dispose or finalization. The constructor describes the share in a
 * NetResource, builds the user name and throws on a nonzero result, while both disposal paths
 * issue the same forced cancel using the stored share name.
 */
using System;
using System.ComponentModel;
using System.Net;
using System.Runtime.InteropServices;

namespace LogReader
{
    /// <summary>
    /// A connection to a UNC share with a credential, through mpr.dll, cancelled on Dispose
    /// </summary>
    public class NetworkConnection : IDisposable
    {
        private string m_strNetworkName;

        public NetworkConnection(string strNetworkName, NetworkCredential objCredential)
        {
            m_strNetworkName = strNetworkName;

            NetResource objNetResource = new NetResource();
            objNetResource.iResourceType = 1; // RESOURCETYPE_DISK
            objNetResource.strRemoteName = strNetworkName;

            string strUserName = string.IsNullOrEmpty(objCredential.Domain) ? objCredential.UserName : objCredential.Domain + "\\" + objCredential.UserName;

            int iResult = WNetAddConnection2(objNetResource, objCredential.Password, strUserName, 0);
            if (iResult != 0)
            {
                // The native error code is carried in the exception, so construction fails and no
                // connection object exists to cancel.
                throw new Win32Exception(iResult, "Error connecting to remote share");
            }
        }

        ~NetworkConnection()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The bForce argument is true, so the connection is cancelled even while files on the
            // share are open.
            WNetCancelConnection2(m_strNetworkName, 0, true);
        }

        [DllImport("mpr.dll")]
        private static extern int WNetAddConnection2(NetResource objNetResource, string strPassword, string strUserName, int iFlags);

        [DllImport("mpr.dll")]
        private static extern int WNetCancelConnection2(string strName, int iFlags, bool bForce);

        /// <summary>
        /// Sequential layout keeps field order matching the native structure, and as a class it is
        /// marshalled by reference.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private class NetResource
        {
            public int iScope;
            public int iResourceType;
            public int iDisplayType;
            public int iUsage;
            public string strLocalName;
            public string strRemoteName;
            public string strComment;
            public string strProvider;
        }
    }
}
