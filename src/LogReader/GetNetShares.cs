/*
 * Wraps three Windows network management calls from netapi32 to list a server's sessions, open
 * files and shares. Each Build method asks the API for a buffer that the API allocates and walks
 * it one fixed-size struct at a time with Marshal.PtrToStructure, which copies each string field
 * into a managed string. It then releases the buffer with NetApiBufferFree. The enums name the
 * status codes these calls return, and each struct layout must match the native record at its
 * requested level (502, 3 and 2).
 */
using System;

using System.Collections.Generic;


using System.Runtime.InteropServices;


namespace LogReader

{
    /// <summary>

    /// Calls a DLL using an attribute.

    /// </summary>

    public class GetNetShares

    {

        /// <summary>
        /// Passed as prefmaxlen, -1 asks the API to allocate as much as the full result needs. Only
        /// BuildNetShareEnumList uses this constant; the other methods pass a literal -1.
        /// </summary>
        protected const int MAX_PREFERRED_LENGTH = -1;

        public enum NET_API_STATUS : uint

        {

            NERR_Success = 0,

            NERR_InvalidComputer = 2351,

            NERR_NotPrimary = 2226,

            NERR_SpeGroupOp = 2234,

            NERR_LastAdmin = 2452,

            NERR_BadPassword = 2203,

            NERR_PasswordTooShort = 2245,

            NERR_UserNotFound = 2221,

            ERROR_ACCESS_DENIED = 5,

            ERROR_NOT_ENOUGH_MEMORY = 8,

            ERROR_INVALID_PARAMETER = 87,

            ERROR_INVALID_NAME = 123,

            ERROR_INVALID_LEVEL = 124,

            ERROR_MORE_DATA = 0xea,

            ERROR_SESSION_CREDENTIAL_CONFLICT = 0x4c7,

        }

        /// <summary>
        /// Codes here are compared against int results, and the NERR_BASE-relative ones are
        /// derived: NERR_DuplicateShare is 2100 + 18 = 2118, and NERR_BufTooSmall is 2123.
        /// </summary>
        public enum NERR : int

        {

            NERR_Success = 0,

            ERROR_MORE_DATA = 234,

            ERROR_NO_BROWSER_SERVERS_FOUND = 6118,

            ERROR_INVALID_LEVEL = 0x7C,

            ERROR_ACCESS_DENIED = 5,

            ERROR_INVALID_PARAMETER = 87,

            ERROR_NOT_ENOUGH_MEMORY = 8,

            ERROR_NETWORK_BUSY = 54,

            ERROR_BAD_NETPATH = 53,

            ERROR_NO_NETWORK = 0x4C6,

            ERROR_INVALID_HANDLE_STATE = 0x649,

            ERROR_EXTENDED_ERROR = 1208,

            NERR_BASE = 2100,

            NERR_UnknownDevDir = (NERR_BASE + 16),

            NERR_DuplicateShare = (NERR_BASE + 18),

            NERR_BufTooSmall = (NERR_BASE + 23)

        }

        [DllImport("Netapi32.dll", SetLastError = true)]

        public static extern int NetApiBufferFree(IntPtr Buffer);

        [DllImport("netapi32.dll", SetLastError = true)]

        public static extern int NetSessionEnum(

                    [In, MarshalAs(UnmanagedType.LPWStr)] string ServerName,

                    [In, MarshalAs(UnmanagedType.LPWStr)] string UncClientName,

                    [In, MarshalAs(UnmanagedType.LPWStr)] string UserName,

                    int Level,

                    out IntPtr bufptr,

                    int prefmaxlen,

                    ref int entriesread,

                    ref int totalentries,

                    ref int resume_handle

        );

        /// <summary>
        /// Sequential layout keeps the fields in native order, and the LPWStr fields are pointers
        /// that marshaling turns into strings. Reordering or retyping a field changes the struct
        /// size and misreads every record.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]

        public struct SESSION_INFO_502

        {

            [MarshalAs(UnmanagedType.LPWStr)]

            public string si502_cname;

            [MarshalAs(UnmanagedType.LPWStr)]

            public string si502_username;

            public uint si502_num_opens;

            public uint si502_time;

            public uint si502_idle_time;

            public uint si502_user_flags;

            [MarshalAs(UnmanagedType.LPWStr)]

            public string si502_cltype_name;

            [MarshalAs(UnmanagedType.LPWStr)]

            public string si502_transport;

        }

        /// <summary>
        /// Returns the server's sessions at level 502 from one NetSessionEnum call; a status other
        /// than success or ERROR_MORE_DATA gives an empty list.
        /// </summary>
        public static List<SESSION_INFO_502> BuildNetSessionEnumList(string server)

        {

            List<SESSION_INFO_502> sessions = new List<SESSION_INFO_502>();

            IntPtr PtrInfo = new IntPtr();

            int nStatus = 0;

            int EntriesRead = 0, TotalEntries = 0, Resume = 0;

            SESSION_INFO_502[] arr = new SESSION_INFO_502[] { };

            // Null client and user names ask for sessions of every client and every user.
            nStatus = NetSessionEnum(server, null, null, 502, out PtrInfo, -1, ref EntriesRead, ref TotalEntries, ref Resume);

            arr = new SESSION_INFO_502[EntriesRead];

            if (nStatus == (int)NERR.ERROR_MORE_DATA || nStatus == (uint)NERR.NERR_Success)

            {

                // The address is held as Int64, so stepping by struct size works in both 32- and
                // 64-bit processes.
                Int64 ptr = PtrInfo.ToInt64();

                for (int i = 0; i < EntriesRead; i++)

                {

                    SESSION_INFO_502 sessionInfo =

                            (SESSION_INFO_502)(Marshal.PtrToStructure(

                                    new System.IntPtr(ptr),

                                    typeof(SESSION_INFO_502)));

                    arr[i] = sessionInfo;

                    // Records lie back to back, so each next record starts one struct size further
                    // on.
                    ptr += Marshal.SizeOf(typeof(SESSION_INFO_502));

                    sessions.Add(sessionInfo);

                }

            }

            // The buffer is released whatever the status, after PtrToStructure has copied all
            // strings out of it.
            NetApiBufferFree(PtrInfo);

            return sessions;

        }

        [DllImport("netapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]

        private static extern int NetFileEnum(string servername, string basepath, string username, int level, ref IntPtr bufptr, int prefmaxlen, out int entriesread, out int totalentries, IntPtr resume_handle);

        [DllImport("Netapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]

        public static extern int NetFileClose(string servername, int id);

        /// <summary>
        /// The fields are declared LPWStr explicitly, so their strings are read as UTF-16 whatever
        /// CharSet.Auto resolves to.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]

        public struct FILE_INFO_3

        {

            public int fi3_id;

            public int fi3_permission;

            public int fi3_num_locks;

            [MarshalAs(UnmanagedType.LPWStr)]

            public string fi3_pathname;

            [MarshalAs(UnmanagedType.LPWStr)]

            public string fi3_username;

        }

        /// <summary>
        /// Returns the open files on the server at level 3; any nonzero result, including
        /// ERROR_MORE_DATA, gives an empty list.
        /// </summary>
        public static List<FILE_INFO_3> BuildNetFileEnumList(string server)

        {

            List<FILE_INFO_3> list = new List<FILE_INFO_3>();

            int entriesRead, totalEntries;

            IntPtr bufPtr = IntPtr.Zero;

            FILE_INFO_3 item = new FILE_INFO_3();

            // A null base path and user name ask for all open files, and IntPtr.Zero passes no
            // resume handle.
            int res = NetFileEnum(server, null, null, 3, ref bufPtr, -1, out entriesRead, out totalEntries, IntPtr.Zero);

            // The buffer is freed only inside this branch, that is, when the call returned 0.
            if (res == 0)

            {

                for (int i = 0; i < entriesRead; i++)

                {

                    // Entry i starts at the buffer start plus i struct sizes; for example, entry 2
                    // begins at 2 × SizeOf(FILE_INFO_3).
                    IntPtr currentPtr = new IntPtr((bufPtr.ToInt64() + (i *

                          Marshal.SizeOf<FILE_INFO_3>(item))));

                    item = (FILE_INFO_3)Marshal.PtrToStructure(currentPtr,

                          typeof(FILE_INFO_3));

                    list.Add(item);

                }

                NetApiBufferFree(bufPtr);

            }

            return list;

        }

        /// <summary>
        /// The resume handle is passed by ref, so each call continues where the previous one
        /// stopped.
        /// </summary>
        [DllImport("netapi32", CharSet = CharSet.Unicode)]

        protected static extern int NetShareEnum(string lpServerName, int dwLevel, out IntPtr lpBuffer, int dwPrefMaxLen, out int entriesRead, out int totalEntries, ref int hResume);

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]

        public struct SHARE_INFO_2

        {

            [MarshalAs(UnmanagedType.LPWStr)]

            public string NetName;

            public int ShareType;

            [MarshalAs(UnmanagedType.LPWStr)]

            public string Remark;

            public int Permissions;

            public int MaxUsers;

            public int CurrentUsers;

            [MarshalAs(UnmanagedType.LPWStr)]

            public string Path;

            [MarshalAs(UnmanagedType.LPWStr)]

            public string Password;

        }

        /// <summary>
        /// Returns every share the server reports at level 2, calling NetShareEnum again while it
        /// answers ERROR_MORE_DATA. Any other status ends the loop and returns what was gathered so
        /// far, possibly nothing.
        /// </summary>
        public static List<SHARE_INFO_2> BuildNetShareEnumList(string server)

        {

            List<SHARE_INFO_2> result = new List<SHARE_INFO_2>();

            int entriesRead;

            int totalEntries;

            int ret;

            // Must start at 0 for the first call; the API updates it between passes.
            int resumeHandle = 0;

            do

            {

                // A fresh pointer is used on each pass, since each call hands back a new buffer.
                IntPtr buffPtr = IntPtr.Zero;

                ret = NetShareEnum(server, 2, out buffPtr,

                                    MAX_PREFERRED_LENGTH,

                                    out entriesRead,

                                    out totalEntries,

                                    ref resumeHandle);

                // Success or ERROR_MORE_DATA (234 indicates more resume needed)

                if (entriesRead > 0)

                {

                    // Determine the size of the structure in memory

                    Type shareInfoType = typeof(SHARE_INFO_2);

                    int shareInfoSize = Marshal.SizeOf(shareInfoType);

                    long buffPtrTmp = buffPtr.ToInt64();

                    long currentShareInfoPtr = (long)(buffPtrTmp);

                    // Data returned is packed at byte boundaries so we

                    //  interate to read each structure and marshall into a .NET object.

                    for (long i = 0; i < entriesRead; ++i)

                    {

                        IntPtr shareInfoPtr = new IntPtr(currentShareInfoPtr);

                        SHARE_INFO_2 shareInfo =

                            (SHARE_INFO_2)Marshal.PtrToStructure(shareInfoPtr, shareInfoType);

                        result.Add(shareInfo);

                        currentShareInfoPtr += shareInfoSize;

                    }

                }

                // Each pass frees its own buffer before the next call allocates another.
                NetApiBufferFree(buffPtr);

            } while (ret == (int)NERR.ERROR_MORE_DATA);

            return result;

        }

    }

}
