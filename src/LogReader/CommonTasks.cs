/*
 * Collects helper routines for reading a file server's audit logs: mapping and dropping shares
 * through the Windows networking API, finding the server's shares and their volume junctions,
 * setting audit rules on shares, handling log archives, and appending filtered event records to a
 * dump file. Share discovery fills ObjLogReader.m_pNetAppShare and ShareInfo.txt, which the rule
 * walks then use; EnableSecurityTabAuditng builds the status list that EnableAuditing applies.
 * Most methods catch every exception and log it through WriteNetAppLog, returning false, empty or
 * default values. m_strCurrentDllPath is the shared base folder for log, version and share files
 * and is filled lazily when empty.
 */
using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Reflection;
using System.Threading;


using System.Runtime.InteropServices;


using NetApp.Manage;
using System.Security.AccessControl;
using System.Security.Principal;
using System.IO;
using System.Text;
using System.Collections;
using System.Xml;
using System.Text.RegularExpressions;
using System.IO.Compression;


namespace LogReader
{
    /// <summary>
    /// Instance state is the base folder, an impersonation context field and two lock objects, so
    /// the locks only coordinate threads that share the same CommonTasks instance.
    /// </summary>
    public class CommonTasks
    {
        /// <summary>
        /// Base folder under which ErrorLogs.txt, Version.txt and ShareInfo.txt are placed. When it
        /// is empty, WriteNetAppLog, WriteNetAppVersion and GetAddedNetAppInstallationPath set it
        /// to the executing assembly's folder plus a backslash and the server name they were given,
        /// so the first such call fixes it for every later call on this instance.
        /// </summary>
        public String m_strCurrentDllPath { get; set; }

        /// <summary>
        /// Leaves the base folder empty, so the first logging or path call derives it from the
        /// assembly location.
        /// </summary>
        public CommonTasks()
        {
            this.m_strCurrentDllPath = "";
        }

        /// <summary>
        /// Uses the given folder as the base for log, version and share-info files without checking
        /// that it exists; WriteNetAppLog and WriteNetAppVersion skip writing when it does not.
        /// </summary>
        public CommonTasks(String strCurrentDllPath)
        {
            this.m_strCurrentDllPath = strCurrentDllPath;
        }

        /// <summary>
        /// Scope values laid out like the Win32 NETRESOURCE scope field; the int base type keeps
        /// each field four bytes wide so the marshalled struct lines up with the native one.
        /// </summary>
        enum ResourceScope : int
        {
            RESOURCE_CONNECTED = 0x00000001,
            RESOURCE_GLOBALNET = 0x00000002,
            RESOURCE_REMEMBERED = 0x00000003,
            RESOURCE_RECENT = 0x00000004,
            RESOURCE_CONTEXT = 0x00000005
        }

        /// <summary>
        /// Resource types for the NETRESOURCE type field; CheckOrCreateConnection passes
        /// RESOURCETYPE_ANY so the remote name is not restricted to disk shares.
        /// </summary>
        enum ResourceType : int
        {
            RESOURCETYPE_ANY = 0x00000000,
            RESOURCETYPE_DISK = 0x00000001,
            RESOURCETYPE_PRINT = 0x00000002,
            RESOURCETYPE_RESERVED = 0x00000003,
        }

        /// <summary>
        /// Usage values are powers of two so they can be combined as bit flags.
        /// </summary>
        enum ResourceUsage : int
        {
            RESOURCEUSAGE_CONNECTABLE = 0x00000001,
            RESOURCEUSAGE_CONTAINER = 0x00000002,
            RESOURCEUSAGE_NOLOCALDEVICE = 0x00000004,
            RESOURCEUSAGE_SIBLING = 0x00000008,
            RESOURCEUSAGE_ATTACHED = 0x00000010,
        }

        /// <summary>
        /// Display types for NETRESOURCE; the code here never sets this field, so a new struct
        /// marshals it as zero, which is RESOURCEDISPLAYTYPE_GENERIC.
        /// </summary>
        enum ResourceDisplayType : int
        {
            RESOURCEDISPLAYTYPE_GENERIC = 0x00000000,
            RESOURCEDISPLAYTYPE_DOMAIN = 0x00000001,
            RESOURCEDISPLAYTYPE_SERVER = 0x00000002,
            RESOURCEDISPLAYTYPE_SHARE = 0x00000003,
            RESOURCEDISPLAYTYPE_FILE = 0x00000004,
            RESOURCEDISPLAYTYPE_GROUP = 0x00000005,
            RESOURCEDISPLAYTYPE_NETWORK = 0x00000006,
            RESOURCEDISPLAYTYPE_ROOT = 0x00000007,
            RESOURCEDISPLAYTYPE_SHAREADMIN = 0x00000008,
            RESOURCEDISPLAYTYPE_DIRECTORY = 0x00000009,
            RESOURCEDISPLAYTYPE_TREE = 0x0000000a,
            RESOURCEDISPLAYTYPE_NDSCONTAINER = 0x0000000b,
        }

        /// <summary>
        /// Managed mirror of the native NETRESOURCE struct: sequential layout keeps the fields in
        /// declaration order, so their order and types must match the native definition for the
        /// mapping call to read them correctly.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct NETRESOURCE
        {
            public ResourceScope oResourceScope;
            public ResourceType oResourceType;
            public ResourceDisplayType oDisplayType;
            public ResourceUsage oResourceUsage;
            public string sLocalName;
            public string sRemoteName;
            public string sComments;
            public string sProvider;
        }

        /// <summary>
        /// Imports the native share-mapping call; it returns 0 on success and a Windows error code
        /// otherwise, which CheckOrCreateConnection inspects instead of catching an exception.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("mpr.dll")]
        private static extern int WNetAddConnection2(ref NETRESOURCE oNetworkResource, String sPassword, String sUserName, int iFlags);

        /// <summary>
        /// Native disconnect; both CloseConnection overloads ignore its return code, so
        /// disconnecting a name that has no connection changes nothing for the caller.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("mpr.dll")]
        private static extern int WNetCancelConnection2(String sLocalName, uint iFlags, int iForce);

        public System.Security.Principal.WindowsImpersonationContext m_wic;

        /// <summary>
        /// Drops each mapping this class may have made to the server: the bare host, its IPC$
        /// share, the LFSAgent share and the c$ share. A name without a leading double backslash
        /// gets one, so "srv" and "\\srv" behave alike.
        /// </summary>
        public void CloseConnection(String strFileServerName)
        {
            try
            {
                string strHostName = "";

                if (!strFileServerName.StartsWith(@"\\"))
                {
                    strHostName = @"\\" + strFileServerName;
                }
                else
                {
                    strHostName = strFileServerName;
                }

                // Flags 0 means the disconnect is not written to the user profile, and the last
                // argument 1 forces it even when files are open on the connection.
                WNetCancelConnection2(strHostName, 0, 1);

                WNetCancelConnection2(strHostName + @"\IPC$", 0, 1);

                WNetCancelConnection2(strHostName + @"\LFSAgent", 0, 1);

                WNetCancelConnection2(strHostName + @"\c$", 0, 1);

                // The one-second pause means every call blocks its thread for at least that long
                // before the caller can reconnect.
                Thread.Sleep(1000);
            }
            catch (Exception ex)
            {
                WriteNetAppLog("Catch CloseConnection Error -> " + ex.Message);
            }
        }

        /// <summary>
        /// Same disconnect sequence as the one-argument overload, except that the fourth share is
        /// the server's configured log volume instead of c$; a null ObjFileServerInfo throws after
        /// the first three disconnects, and the catch logs it.
        /// </summary>
        public void CloseConnection(String strFileServerName, FileServerInfo ObjFileServerInfo)
        {
            try
            {
                string strHostName = "";

                if (!strFileServerName.StartsWith(@"\\"))
                {
                    strHostName = @"\\" + strFileServerName;
                }
                else
                {
                    strHostName = strFileServerName;
                }


                WNetCancelConnection2(strHostName, 0, 1);

                WNetCancelConnection2(strHostName + @"\IPC$", 0, 1);

                WNetCancelConnection2(strHostName + @"\LFSAgent", 0, 1);

                WNetCancelConnection2(strHostName + @"\" + ObjFileServerInfo.LogVolumeName, 0, 1);

                // Tells the garbage collector not to run a finalizer for this instance.
                GC.SuppressFinalize(this);

                Thread.Sleep(1000);
            }
            catch (Exception ex)
            {
                WriteNetAppLog("Catch CloseConnection Error -> " + ex.Message);
            }
        }

        /// <summary>
        /// Returns true only when the text parses as an IPv4 or IPv6 address; any parse error,
        /// including one from null input, is swallowed and yields false.
        /// </summary>
        public Boolean bIsIPAddress(String strHost)
        {
            Boolean bIsSuccess = false;
            try
            {
                IPAddress.Parse(strHost);
                bIsSuccess = true;
            }
            catch 
            {
                bIsSuccess = false;
            }
            return bIsSuccess;
        }

        /// <summary>
        /// Swaps the form of a host identifier: an address is reverse-resolved to its host name,
        /// and a name is resolved to its first address. On a lookup failure, or when a name
        /// resolves to no address, the input comes back unchanged, so the return value alone does
        /// not show whether resolution worked.
        /// </summary>
        public String GetIPorHost(String strHost)
        {
            String strReturnString = strHost;
            try
            {
                if (bIsIPAddress(strHost))
                {
                    IPHostEntry oIPHostEntry = Dns.GetHostByAddress(strHost);
                    strReturnString = oIPHostEntry.HostName;
                }
                else
                {
                    IPAddress[] Addresses = Dns.GetHostAddresses(strHost);

                    // Only the first address is kept; when several records exist the choice
                    // follows the order the resolver returns them in.
                    if (Addresses.Count() > 0)
                    {
                        strReturnString = Addresses[0].ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                WriteNetAppLog("catch GetIPorHost Error -> " + ex.Message);
            }

            return strReturnString;
        }

        // Function to replace multiple '/' to single '/'
        public String ReplaceMultipleSlash(String strInputPath)
        {
            try
            {
                // The replacement repeats because one pass only shortens a run: "a///b" becomes
                // "a//b" after the first Replace and "a/b" after the second.
                while (strInputPath.Contains(@"//"))
                {
                    strInputPath = strInputPath.Replace(@"//", @"/");
                }
            }
            catch (Exception ex)
            {
                WriteNetAppLog("Catch ReplaceMultipleSlash Error -> " + ex.Message);
            }

            return strInputPath;
        }

        /// <summary>
        /// Maps a share with the given credentials and reports whether it is reachable. It first
        /// pings the registered name and, failing that, the alternate in strServerNameOrIp; with
        /// neither reachable it returns false at once. It then tries the share under the registered
        /// name, then under the alternate, and on success returns true with the status in
        /// nLogonstatus and the working UNC path in SuccessfulConnectedPath. Otherwise it tries a
        /// credentialed NetworkConnection to the alternate path and finally Directory.Exists.
        /// </summary>
        public Boolean CheckOrCreateConnection(String strServerAddedbName, String strShareFolderName, String strDomainName, ref String strServerNameOrIp, String strUserName, String strPassword, ref int nLogonstatus, ref String SuccessfulConnectedPath)
        {
            Boolean bIsSuccess = false;

            try
            {
                if (CheckNetAvailability(strServerAddedbName) == false)
                {
                    // Without a distinct alternate there is nothing else to ping, so an
                    // unreachable registered name ends the attempt.
                    if (string.IsNullOrEmpty(strServerNameOrIp) || strServerNameOrIp == strServerAddedbName)
                    {
                        return false;
                    }

                    if (CheckNetAvailability(strServerNameOrIp) == false)
                    {
                        return false;
                    }
                }

                // An empty alternate is filled by resolving the registered name, and because the
                // parameter is by ref the caller receives the resolved value.
                if (string.IsNullOrEmpty(strServerNameOrIp))
                {
                    strServerNameOrIp = GetIPorHost(strServerAddedbName);
                }
                

                NETRESOURCE nr;
                nr = new NETRESOURCE();
                nr.oResourceType = ResourceType.RESOURCETYPE_ANY;
                nr.sLocalName = null;
                // Both paths are normalised so stray backslashes don't double up: name "\\srv\"
                // with share "\logs" gives "\\srv\logs".
                string strShare1 = @"\\" + strServerAddedbName.TrimStart('\\').TrimEnd('\\') + @"\" + strShareFolderName.TrimStart('\\');
                string strShare2 = @"\\" + strServerNameOrIp.TrimStart('\\').TrimEnd('\\') + @"\" + strShareFolderName.TrimStart('\\');

                // The first mapping attempt uses the registered server name; sLocalName is null so
                // no drive letter is assigned, and the CONNECT_TEMPORARY flag is passed for the
                // connection.
                nr.sRemoteName = strShare1;

                //Authenticate with IP - Server Name..
                int nStatus = WNetAddConnection2(ref nr, strPassword, strUserName, Macro.CONNECT_TEMPORARY);


                bool bConnectAttemptedWrong = false;

                // Status 1219 is accepted as well as 0, but in either case the share only counts
                // as usable when Directory.Exists can see it; a mapping that succeeds without a
                // visible folder falls through to the next attempt.
                if (nStatus == 0 || nStatus == 1219)
                {                    
                    if (Directory.Exists(strShare1))
                    {
                        nLogonstatus = nStatus;
                        SuccessfulConnectedPath = strShare1;
                        bConnectAttemptedWrong = true;
                        return true;
                    }
                    else
                    {
                        bConnectAttemptedWrong = false;
                    }
                }

                // The alternate path is tried only when it differs, since with the same string a
                // second mapping call would repeat the first.
                if (strShare1 != strShare2)
                { 
                    if (!(nStatus == 0 && bConnectAttemptedWrong))
                    {
                        nr.sRemoteName = strShare2;

                        // The same NETRESOURCE is reused with only the remote name changed;
                        // nStatus is overwritten, so later checks see the second attempt's status.
                        nStatus = WNetAddConnection2(ref nr, strPassword, strUserName, Macro.CONNECT_TEMPORARY);

                        if (nStatus == 0 || nStatus == 1219)
                        {
                            if (Directory.Exists(strShare2))
                            {
                                nLogonstatus = nStatus;
                                SuccessfulConnectedPath = strShare2;
                                bConnectAttemptedWrong = true;
                                return true;
                            }
                            else
                            {
                                bConnectAttemptedWrong = false;
                            }
                        }
                        else 
                        {
                            bIsSuccess = false;

                        }
                    }
                }

                if ((bConnectAttemptedWrong == false) && (nStatus == 0))
                {
                    bIsSuccess = false;
                }

                // The last mapping status is reported even when the method goes on to succeed
                // through NetworkConnection, so nLogonstatus holds the raw mapping result.
                nLogonstatus = nStatus;

                
                // TO confirm the authentication ....
                try
                {
                    NetworkCredential theNetworkCredential = new NetworkCredential(strUserName.Split('\\').Last(), strPassword, strDomainName);

                    // Constructing the connection is the access test; the using block releases it
                    // as soon as true is returned, and any exception from it is ignored so the
                    // Directory.Exists check below decides.
                    using (new NetworkConnection(strShare2, theNetworkCredential))
                    {
                        
                        return true;
                    }
                }
                catch (Exception ex)
                    {
                    }

                // Last resort: a visible share path counts as access through whatever session
                // already exists.
                if (Directory.Exists(strShare2))
                {
                    //Connection is success --- Have access to directory
                    return true;
                }
                
            }
            catch (Exception ex)
            {
                WriteNetAppLog("Catch CheckOrCreateConnection Error -> " + ex.Message);
            }

            return bIsSuccess;
        }

        /// <summary>
        /// Pings the host named by a path with a five-second timeout and reports true only on
        /// IPStatus.Success. A host that does not answer ping therefore reads as unavailable, and
        /// any exception, such as an unresolvable name, is logged and yields false.
        /// </summary>
        public Boolean CheckNetAvailability(String str_SystemPath)
        {
            Boolean bIsSuccess = false;
            try
            {
                String strHostName = "";
                // Host extraction: "\\srv\share" splits on backslashes into "", "", "srv",
                // "share", so element 2 is the host; a single leading backslash as in "\srv\share"
                // gives "", "srv", "share" and uses element 1; anything else is used whole.
                if (str_SystemPath.StartsWith(@"\\"))
                {
                    strHostName = str_SystemPath.Split('\\')[2];
                }
                else if (str_SystemPath.StartsWith("\\"))
                {
                    strHostName = str_SystemPath.Split('\\')[1];
                }
                else
                {
                    strHostName = str_SystemPath;
                }
           
                Ping ping = new Ping();
                PingReply pingRelpy = ping.Send(strHostName,5000);
                if (pingRelpy.Status == IPStatus.Success)
                {
                    bIsSuccess = true;
                }

            }
            catch (Exception ex)
            {
                WriteNetAppLog("Catch  CheckNetAvailability   Error -> " + ex.Message);
            }

            return bIsSuccess;

        }


        /// <summary>
        /// Only writing happens: with bIsRead true the method does nothing. Each call appends one
        /// length-prefixed block, a 4-byte little-endian int holding the character count followed
        /// by the UTF-16 bytes, so "ab#" writes 3 and then 6 bytes. The file is created when
        /// missing, and ReadWriteString is left unchanged even though it is passed by ref.
        /// </summary>
        public void ReadWriteEventINIFile(String strEventIniFilePath, ref String ReadWriteString, bool bIsRead)
        {            
            try
            {
                if (bIsRead == false)
                {
                    int nLength = ReadWriteString.Length;
                    // FileMode.Append opens the stream at the end of the file, or creates the
                    // file, so earlier records are kept.
                    using (BinaryWriter writer = new BinaryWriter(File.Open(strEventIniFilePath, FileMode.Append)))
                    {
                        writer.Write(nLength);
                        byte[] TextByteData = Encoding.Unicode.GetBytes(ReadWriteString);
                        writer.Write(TextByteData);
                    }
                }
            }
            catch (Exception ex)
            {
                WriteNetAppLog("catch  ReadWriteEventINIFile Error -> " + ex.Message);
            }            
        }

        /// <summary>
        /// Filters a parsed event by the rules and writes the record of a passing one
        /// </summary>
        public void ApplyNetAppRules(CRulesData ObjCRulesData, CSysLogData ObjCSysLogData, FileServerInfo ObjFileServerInfo, CLogReader ObjLogReader, String strFileDumpName, String strPermissionChange)
        {
            // Priority starts at "0" and IsFilterPass may overwrite it through the ref argument;
            // the value becomes the seventh field of the record.
            String strPriority = "0";
            CEventDetail objEventDetail = ObjCSysLogData.ObjEventDetail;
            if (new CFilterEvents().IsFilterPass(ObjCRulesData, objEventDetail, ref strPriority, ObjFileServerInfo))
            {
                // An empty dump name falls back to Logs\EventInfo.ini under the server's DLL
                // folder.
                if (strFileDumpName == "")
                {
                    strFileDumpName = ObjFileServerInfo.DllCurrentPath + "\\Logs\\EventInfo.ini";
                }
                // Nine pipe-separated fields closed by '#': time, user, action, new path, old
                // path, process, priority, location and permission change; the '#' marks the end
                // of each record in the appended text.
                String strRecord = objEventDetail.dateTime + "|" + objEventDetail.UserName + "|" + objEventDetail.What + "|" + objEventDetail.NewPath + "|" + objEventDetail.OldPath + "|" + objEventDetail.ProcessName + "|" + strPriority + "|" + objEventDetail.Where + "|" + strPermissionChange + "#";
                // The lock object belongs to the CLogReader, so every thread sharing that reader
                // serialises its appends and records cannot interleave inside the file.
                lock (ObjLogReader.thisLockForEventInfo)
                {
                    ReadWriteEventINIFile(strFileDumpName, ref strRecord, false);
                }
            }
        }

        /// <summary>
        /// Writes the record of an event that could not be read, with its reason and rule action
        /// </summary>
        public void SendDataToAmDataTable(CEventDetail objEventDetail, FileServerInfo ObjFileServerInfo)
        {
            // Eight fields, with rule action id and reason in place of priority, location and
            // permission change, always appended to the server's default EventInfo.ini.
            String strRecord = objEventDetail.dateTime + "|" + objEventDetail.UserName + "|" + objEventDetail.What + "|" + objEventDetail.NewPath + "|" + objEventDetail.OldPath + "|" + objEventDetail.ProcessName + "|" + objEventDetail.i_RuleActionTypeId + "|" + objEventDetail.str_Reason + "#";
            ReadWriteEventINIFile(ObjFileServerInfo.DllCurrentPath + "\\Logs\\EventInfo.ini", ref strRecord, false);
        }

        /// <summary>
        /// Guards the queue operations below; being per instance, it only serialises callers that
        /// share this CommonTasks object.
        /// </summary>
        private readonly Object thisLockForEnAndDequeue = new Object();
        /// <summary>
        /// One entry point for both directions: with bIsEnqueue true it adds objEventDetail,
        /// otherwise it replaces objEventDetail with the oldest queued item. Dequeuing an empty
        /// queue throws InvalidOperationException, which is logged and returned as false with
        /// objEventDetail untouched, so a true result is the only sign a value was taken.
        /// </summary>
        public bool EnqueueAndDequeueData(Queue ObjQueue, ref CEventDetail objEventDetail, Boolean bIsEnqueue)
        {
            Boolean bIsSuccess = false;

            try
            {
                lock (thisLockForEnAndDequeue)
                {
                    if (bIsEnqueue)
                    {
                        ObjQueue.Enqueue(objEventDetail);
                    }
                    else
                    {
                        // The cast expects only CEventDetail objects in the queue; any other
                        // object throws InvalidCastException, which is handled like an empty queue
                        // except that the item has already been removed.
                        objEventDetail = (CEventDetail)ObjQueue.Dequeue();
                    }

                    bIsSuccess = true;
                }
            }
            catch (Exception ex)
            {
                WriteNetAppLog("Caqtch  EnqueueAndDequeueData Error -> " + ex.Message);
            }

            return bIsSuccess;
        }

        /// <summary>
        /// Gzips a file into the destination and deletes the source afterwards, so on success only
        /// the compressed copy remains. If opening, reading or writing throws, the delete is never
        /// reached and false is returned with the source still in place; an existing destination is
        /// overwritten by File.Create.
        /// </summary>
        public Boolean CompressLogFile(String str_SourceFilePath, String str_DestinationFilePath)
        {
            Boolean bIsSuccess = false;

            try
            {
                using (FileStream sourceFile = File.OpenRead(str_SourceFilePath))
                using (FileStream destinationFile = File.Create(str_DestinationFilePath))
                using (GZipStream compressionStream = new GZipStream(destinationFile, CompressionMode.Compress))
                {
                // Copies in 1 MB chunks: a 3.5 MB log takes four reads with data plus a final
                // zero-length read that ends the loop.
                byte[] dataBuffer = new byte[1024 * 1024];

                int bytesRead;

                while ((bytesRead = sourceFile.Read(dataBuffer, 0, dataBuffer.Length)) != 0)
                {                    
                    compressionStream.Write(dataBuffer, 0, bytesRead);
                }

                sourceFile.Close();

                // The gzip stream is closed before the destination file so its buffered data and
                // trailer reach the file first.
                compressionStream.Close();

                destinationFile.Close();
                }

                // Deletion comes after the using block has closed every stream on the source.
                if (File.Exists(str_SourceFilePath))
                    File.Delete(str_SourceFilePath);

                bIsSuccess = true;

            }
            catch (Exception ex)
            {
                WriteNetAppLog("Catch  CompressLogFile   Error -> " + ex.Message);
            }

            return bIsSuccess;
        }

        /// <summary>
        /// Inflates a gzip file into the destination one byte at a time and keeps the source. True
        /// is returned only when ReadByte reached the end of the stream (-1) without an exception.
        /// </summary>
        public Boolean DecompressLogFile(String str_SourceFilePath, String str_DestinationFilePath)
        {
            Boolean bIsSuccess = false;

            try
            {
                FileStream sourceFile = File.OpenRead(str_SourceFilePath);
                FileStream destinationFile = File.Create(str_DestinationFilePath);
                GZipStream decompressionStream = new GZipStream(sourceFile, CompressionMode.Decompress);

                int data;

                while ((data = decompressionStream.ReadByte()) != -1)
                {
                    destinationFile.WriteByte((byte)data);
                }

                decompressionStream.Close();

                sourceFile.Close();

                destinationFile.Close();

                bIsSuccess = true;
            }
            catch (Exception ex)
            {
                WriteNetAppLog("Catch  DecompressLogFile  Error -> " + ex.Message);
            }

            return bIsSuccess;
        }

        /// <summary>
        /// Extracts a .tgz log archive in two passes of the extractor executable in
        /// strDllFolderPath: first the .tgz into a .tar in the destination folder, then the .tar
        /// into its contents. Each pass is watched through marker files named after the archive,
        /// and the process is killed once the expected markers appear. Afterwards the archive and
        /// the intermediate .tar are deleted, and the result is true only when both the
        /// ".logsucess" and "i.logsucess" markers exist.
        /// </summary>
        public Boolean DecompressLogTGZFile(String strDllFolderPath, String str_SourceFilePath, String str_DestinationFolderPath)
        {
            Boolean bIsSuccess = false;
            String strZipExeFilePath = strDllFolderPath.TrimEnd('\\') + @"\7zg.exe";

            try
            {
                // A missing archive returns false before any folder is created or process started.
                if (File.Exists(str_SourceFilePath) == false)
                {
                    return false;
                }
                if (Directory.Exists(str_DestinationFolderPath) == false)
                {
                    Directory.CreateDirectory(str_DestinationFolderPath);
                }

                // The file name is read from the path before quotes are added; it names both the
                // marker files and the .tar expected in the destination.
                FileInfo oFileInfoTemp = new FileInfo(str_SourceFilePath);
                        
                // Paths are wrapped in double quotes so spaces survive on the command line:
                // C:\in\a.tgz becomes "C:\in\a.tgz". Trailing backslashes are trimmed first, so a
                // folder "D:\out\" ends up as "D:\out".
                if (str_SourceFilePath.StartsWith("\"") == false)
                {
                    str_SourceFilePath = "\"" + str_SourceFilePath;
                }
                str_SourceFilePath = str_SourceFilePath.TrimEnd('\\');
                if (str_SourceFilePath.TrimEnd('\\').EndsWith("\"") == false)
                {
                    str_SourceFilePath = str_SourceFilePath + "\"";
                }

                // Marker base path: destination folder plus archive name, e.g. D:\out\a.tgz, from
                // which ".tgz" is removed below to give D:\out\a.
                String strTemporaryPath = str_DestinationFolderPath + @"\" + oFileInfoTemp.Name;


                if (str_DestinationFolderPath.StartsWith("\"") == false)
                {
                    str_DestinationFolderPath = "\"" + str_DestinationFolderPath;
                }
                str_DestinationFolderPath = str_DestinationFolderPath.TrimEnd('\\');
                if (str_DestinationFolderPath.TrimEnd('\\').EndsWith("\"") == false)
                {
                    str_DestinationFolderPath = str_DestinationFolderPath + "\"";
                }


                ProcessStartInfo oProcessStartInfo = new ProcessStartInfo();
                oProcessStartInfo.FileName = strZipExeFilePath;
                // First pass: with source C:\in\a.tgz and folder D:\out the arguments read x
                // "C:\in\a.tgz" -o"D:\out".
                oProcessStartInfo.Arguments = "x " + str_SourceFilePath + " -o" + str_DestinationFolderPath;
                oProcessStartInfo.WindowStyle = ProcessWindowStyle.Hidden;

                Process oProcess = Process.Start(oProcessStartInfo);

                // Waiting and killing only apply while the process is still running; a process
                // that has already exited is left alone.
                if (oProcess.HasExited == false)
                {
                    // Regex.Replace treats the dot as any character, so this removes "tgz"
                    // together with the one character before it, e.g. "D:\out\a.tgz" becomes
                    // "D:\out\a".
                    strTemporaryPath = Regex.Replace(strTemporaryPath, ".tgz", "");

                    String strTarSucessLocation = strTemporaryPath + ".tarsucess";
                    String strTarFailLocation = strTemporaryPath + ".tarfail";

                    // Markers already present mean the pass counts as finished, so the process is
                    // killed at once.
                    if (System.IO.File.Exists(strTarSucessLocation) || System.IO.File.Exists(strTarFailLocation))
                    {
                        oProcess.Kill();
                    }
                    else
                    {
                        // Polls in one-second steps: the loop ends when either marker file appears
                        // or the process exits during a WaitForExit interval, and a process still
                        // running then is killed.
                        while (!System.IO.File.Exists(strTarSucessLocation) && !System.IO.File.Exists(strTarFailLocation) && !oProcess.WaitForExit(1000)) { }
                        if (oProcess.HasExited == false)
                            oProcess.Kill();
                    }
                }

                // The second pass reads the .tar produced by the first: folder "D:\out" and a.tgz
                // give "D:\out\a.tar" in quotes; the pattern includes the closing quote so only
                // the extension at the end is rewritten.
                String strExtractFileLocation = str_DestinationFolderPath.TrimEnd('"') + @"\" + oFileInfoTemp.Name + "\"";
                strExtractFileLocation = Regex.Replace(strExtractFileLocation, ".tgz\"", ".tar\"");


                // The same start info is reused, so the executable and hidden window carry over
                // and only the arguments change.
                oProcessStartInfo.Arguments = "x " + strExtractFileLocation + " -o" + str_DestinationFolderPath;
                oProcessStartInfo.WindowStyle = ProcessWindowStyle.Hidden;

                oProcess = Process.Start(oProcessStartInfo);

                // Second-pass markers come in two pairs, one for the base name and one with "i"
                // appended, e.g. D:\out\a.logsucess and D:\out\ai.logsucess.
                String strLogSucessLocation = strTemporaryPath + ".logsucess";
                String strLogFailLocation = strTemporaryPath + ".logfail";

                String strILogSucessLocation = strTemporaryPath + "i.logsucess";
                String strILogFailLocation = strTemporaryPath + "i.logfail";

                // When the first pair already exists, waiting continues only for the second pair;
                // otherwise the loop waits until one marker from each pair is present or the
                // process exits.
                if (oProcess.HasExited == false)
                {
                    if ((System.IO.File.Exists(strLogSucessLocation) || System.IO.File.Exists(strLogFailLocation)))
                    {
                        if (System.IO.File.Exists(strILogSucessLocation) || System.IO.File.Exists(strILogFailLocation))
                        {
                            oProcess.Kill();
                        }
                        else
                        {
                            while (!System.IO.File.Exists(strILogSucessLocation) && !System.IO.File.Exists(strILogFailLocation) && !oProcess.WaitForExit(1000)) { }
                            if (oProcess.HasExited == false)
                                oProcess.Kill();
                        }
                    }
                    else
                    {
                        while (!((System.IO.File.Exists(strLogSucessLocation) || System.IO.File.Exists(strLogFailLocation)) && (System.IO.File.Exists(strILogSucessLocation) || System.IO.File.Exists(strILogFailLocation))) && !oProcess.WaitForExit(1000)) { }
                        if (oProcess.HasExited == false)
                            oProcess.Kill();
                    }
                }

                // The archive and the intermediate .tar are removed whether or not extraction
                // succeeded; quotes are stripped first so the file checks see plain paths.
                if (File.Exists(str_SourceFilePath.Trim('"')))
                    File.Delete(str_SourceFilePath.Trim('"'));
               

                if (File.Exists(strExtractFileLocation.Trim('"')))
                    File.Delete(strExtractFileLocation.Trim('"'));

                // Success needs both success markers; a fail marker or a missing marker gives
                // false even though the inputs were already deleted.
                if (File.Exists(strLogSucessLocation) && File.Exists(strILogSucessLocation))
                {
                    bIsSuccess = true;
                }
                else
                {
                    bIsSuccess = false;

                }




            }
            catch (Exception ex)
            {
                WriteNetAppLog("Catch  DecompressLogFile   Error -> " + ex.Message);

                // Any exception, including failure to start the extractor, yields false, and the
                // steps after the point of failure are skipped.
                bIsSuccess = false;
            }

            return bIsSuccess;
        }

        /// <summary>
        /// Deletes every ".logsucess" and ".logfail" marker anywhere under the folder; stale
        /// markers would otherwise satisfy the checks in DecompressLogTGZFile on a later run. A
        /// deletion failure stops the loop, leaving the remaining markers in place.
        /// </summary>
        public void DeleteLogSuccessFile(String strLogFolderPath)
        {
            try
            {
                List<String> pListString = new List<String>();

                // Two searches are made because GetFiles takes one pattern; the results are merged
                // before deleting.
                String[] strFillPath = Directory.GetFiles(strLogFolderPath, "*.logsucess", System.IO.SearchOption.AllDirectories);
                pListString = strFillPath.ToList();
                strFillPath = Directory.GetFiles(strLogFolderPath, "*.logfail", System.IO.SearchOption.AllDirectories);

                pListString.AddRange(strFillPath.ToList());   
                
                int nTotSuccessFile = pListString.Count;
                for (int i = 0; i < nTotSuccessFile; i++)
                {
                    File.Delete(pListString[i]);
                }
            }
            catch (Exception ex)
            {
                WriteNetAppLog("Catch  DeleteLogSuccessFile Error -> " + ex.Message);
            }
        }

        /// <summary>
        /// Moves a file, reporting failure through the return value and the exception text through
        /// strErrorMessage, which is left untouched on success. File.Move throws when the
        /// destination already exists, so such a move returns false.
        /// </summary>
        public Boolean MoveRemoteFile(String str_SourceFilePath, String str_DestinationFilePath,ref String strErrorMessage)
        {
            Boolean bIsSuccess = false;
            
            try
            {
                
                File.Move(str_SourceFilePath, str_DestinationFilePath);

                bIsSuccess = true;

            }
            catch (Exception ex)
            {
                WriteNetAppLog("Catch  MoveRemoteFile Error -> " + ex.Message);

                strErrorMessage = ex.Message;
            }

            return bIsSuccess;
        }

        /// <summary>
        /// Collects the shares whose auditing at the Security tab still has to be enabled
        /// </summary>
        public List<CAuditEnableStatus> EnableSecurityTabAuditng(Boolean bIsAuditEnableAll, CRulesData m_ObjCRulesData, FileServerInfo m_FileServerInfo, CLogReader ObjLogReader)
        {
            // Collects the shares that still need auditing; each entry starts with bIsSuccess
            // false and an empty error for EnableAuditing to fill in.
            List<CAuditEnableStatus> pCAuditEnableStatus = new List<CAuditEnableStatus>();

            CAuditEnableStatus oCEnableAuditStatus = new CAuditEnableStatus();

            try
            {

                List<NetAppShare> pNetAppShare = ObjLogReader.m_pNetAppShare;
                // The server's log volume as a UNC path, compared against each share so the log
                // volume is left out.
                String strLogFolderPath = @"\\" + m_FileServerInfo.FileServerIPOrName + @"\" + m_FileServerInfo.LogVolumeName;

                List<String> lsEnabledShares = new List<String>();

                // EnableAuditing.txt lists already-audited shares as "\\host\share|creationTime"
                // entries separated by '#'; a share listed with the same volume creation time is
                // skipped, so a volume recreated with a new creation time is audited again.
                String strEnableFilePath = @"\\" + m_FileServerInfo.FileServerIPOrName + @"\" + m_FileServerInfo.LogVolumeName + @"\AuditLogs\EnableAuditing.txt";

                
                if (File.Exists(strEnableFilePath))
                {
                    String strEnabledFileText = File.ReadAllText(@"\\" + m_FileServerInfo.FileServerIPOrName + @"\" + m_FileServerInfo.LogVolumeName + @"\AuditLogs\EnableAuditing.txt");
                    // Splitting on '#' leaves an empty last element, because each entry ends in
                    // '#', and that element matches no share.
                    lsEnabledShares = Regex.Split(strEnabledFileText, "#").ToList();
                                        
                }

                // With "enable all" every discovered share qualifies, minus the log share and the
                // ones already recorded.
                if (bIsAuditEnableAll)
                {
                    for (int i = 0; i < pNetAppShare.Count(); i++)
                    {

                        // Here the log share is matched by share name: LogVolumeName "logs"
                        // excludes the share named "logs".
                        if ((strLogFolderPath.Equals(@"\\" + m_FileServerInfo.FileServerIPOrName + @"\" + pNetAppShare[i].strNetAppShareName, StringComparison.OrdinalIgnoreCase)))
                        {
                            continue;
                        }

                        //# To check file contains

                        if (lsEnabledShares.Count > 0)
                        {
                            if (lsEnabledShares.Contains(@"\\" + m_FileServerInfo.FileServerIPOrName + @"\" + pNetAppShare[i].strNetAppShareName + "|" + pNetAppShare[i].lVolCreationTime))
                            {
                                continue;
                            }
                        }
                        oCEnableAuditStatus = new CAuditEnableStatus();
                        oCEnableAuditStatus.bIsSuccess = false;
                        oCEnableAuditStatus.str_SharePath = @"\\" + m_FileServerInfo.FileServerIPOrName + @"\" + pNetAppShare[i].strNetAppShareName;
                        oCEnableAuditStatus.str_Error = "";
                        oCEnableAuditStatus.lVolCreationTime = pNetAppShare[i].lVolCreationTime;
                        pCAuditEnableStatus.Add(oCEnableAuditStatus);
                    }    
                
                }
                else if(m_ObjCRulesData.pRule != null)
                {
                    // Rule walk: Audit All and Audit Shares Only policies add every share, Audit
                    // all but Shares adds none, and any other policy with rules adds the shares
                    // named by its included directory lists.
                    Int32 nTotRule = m_ObjCRulesData.pRule.Count() - 1;
                                        
                    List<String> lsDirectoryNames = new List<String>();
                    

                    for (Int32 i = 0; i <= nTotRule; i++)
                    {
                        Int32 nUserPolicyCount = m_ObjCRulesData.pRule[i].User_Policy.Count() - 1;

                        for (int j = 0; j <= nUserPolicyCount; j++)
                        {
                            // The first two policy names compare ignoring case, while "Audit all
                            // but Shares" below is compared exactly.
                            if (m_ObjCRulesData.pRule[i].User_Policy[j].Policy_Name.Equals("Audit All",StringComparison.OrdinalIgnoreCase) || m_ObjCRulesData.pRule[i].User_Policy[j].Policy_Name.Equals("Audit Shares Only", StringComparison.OrdinalIgnoreCase))
                            {
                                for (int k = 0; k <= pNetAppShare.Count() - 1; k++)
                                {
                                    // In the rule branches the log volume is matched as
                                    // "\\host\c$\" plus the share's volume path, not by share
                                    // name.
                                    if ((strLogFolderPath.Equals(@"\\" + m_FileServerInfo.FileServerIPOrName + @"\c$\" + pNetAppShare[k].strNetAppVolPath, StringComparison.OrdinalIgnoreCase)))
                                    {
                                        continue;
                                    }

                                    //# To check file contains

                                    if (lsEnabledShares.Count > 0)
                                    {
                                        if (lsEnabledShares.Contains(@"\\" + m_FileServerInfo.FileServerIPOrName + @"\" + pNetAppShare[k].strNetAppShareName + "|" + pNetAppShare[k].lVolCreationTime))
                                        {
                                            continue;
                                        }
                                    }

                                    oCEnableAuditStatus = new CAuditEnableStatus();
                                    oCEnableAuditStatus.bIsSuccess = false;
                                    oCEnableAuditStatus.str_SharePath = @"\\" + m_FileServerInfo.FileServerIPOrName + @"\" + pNetAppShare[k].strNetAppShareName;
                                    oCEnableAuditStatus.str_Error = "";
                                    oCEnableAuditStatus.lVolCreationTime = pNetAppShare[k].lVolCreationTime;
                                    pCAuditEnableStatus.Add(oCEnableAuditStatus);
                                }
                            }
                            else if (m_ObjCRulesData.pRule[i].User_Policy[j].Policy_Name == "Audit all but Shares")
                            {   
                                //  nothing to do 

                            }
                            else if (m_ObjCRulesData.pRule[i].User_Policy[j].Policy_Rule != null)
                            {
                                // Only the first rule's first directory list is checked for the
                                // default list name; a default list marked include adds every
                                // share, and a default list marked exclude adds nothing for this
                                // policy.
                                if (m_ObjCRulesData.pRule[i].User_Policy[j].Policy_Rule[0].Directories[0].List_Name.Equals("Default Directory List"))
                                {
                                    if (m_ObjCRulesData.pRule[i].User_Policy[j].Policy_Rule[0].Directories[0].bExclude_Include)
                                    {
                                        for (int k = 0; k <= pNetAppShare.Count() - 1; k++)
                                        {
                                            if ((strLogFolderPath.Equals(@"\\" + m_FileServerInfo.FileServerIPOrName + @"\c$\" + pNetAppShare[k].strNetAppVolPath, StringComparison.OrdinalIgnoreCase)))
                                            {
                                                continue;
                                            }

                                            //# To check file contains

                                            if (lsEnabledShares.Count> 0)
                                            {
                                                if (lsEnabledShares.Contains(@"\\" + m_FileServerInfo.FileServerIPOrName + @"\" + pNetAppShare[k].strNetAppShareName + "|" + pNetAppShare[k].lVolCreationTime))
                                                {
                                                    continue;
                                                }
                                            }

                                            oCEnableAuditStatus = new CAuditEnableStatus();
                                            oCEnableAuditStatus.bIsSuccess = false;
                                            oCEnableAuditStatus.str_SharePath = @"\\" + m_FileServerInfo.FileServerIPOrName + @"\" + pNetAppShare[k].strNetAppShareName;
                                            oCEnableAuditStatus.str_Error = "";
                                            oCEnableAuditStatus.lVolCreationTime = pNetAppShare[k].lVolCreationTime;
                                            pCAuditEnableStatus.Add(oCEnableAuditStatus);
                                        }
                                    }
                                }
                                else
                                {
                                    Int32 nTotPolicyRuleCount = m_ObjCRulesData.pRule[i].User_Policy[j].Policy_Rule.Count() - 1;

                                    for (int iPolicyRule = 0; iPolicyRule <= nTotPolicyRuleCount; iPolicyRule++)
                                    {
                                        Int32 nTotDirectoriesCount = m_ObjCRulesData.pRule[i].User_Policy[j].Policy_Rule[iPolicyRule].Directories.Count() - 1;

                                        for (int iDirectories = 0; iDirectories <= nTotDirectoriesCount; iDirectories++)
                                        {
                                            // Only included directory lists add shares; excluded
                                            // ones are passed over here.
                                            if (m_ObjCRulesData.pRule[i].User_Policy[j].Policy_Rule[iPolicyRule].Directories[iDirectories].bExclude_Include)    //IF true then this include else exclude
                                            {
                                                Int32 nTotDirectoryCount = m_ObjCRulesData.pRule[i].User_Policy[j].Policy_Rule[iPolicyRule].Directories[iDirectories].Directory.Count() - 1;
                                                

                                                for (int iDirectory = 0; iDirectory <= nTotDirectoryCount; iDirectory++)
                                                {
                                                    if (!lsDirectoryNames.Contains(m_ObjCRulesData.pRule[i].User_Policy[j].Policy_Rule[iPolicyRule].Directories[iDirectories].Directory[iDirectory]))
                                                    {
                                                        // The first path segment is taken as the share name:
                                                        // "proj\src\docs" gives share "proj".
                                                        String[] strShareName = m_ObjCRulesData.pRule[i].User_Policy[j].Policy_Rule[iPolicyRule].Directories[iDirectories].Directory[iDirectory].Split('\\');


                                                        // One status object is created per directory and
                                                        // added once for each discovered share whose full
                                                        // path matches, so duplicate full paths would add
                                                        // the same object more than once.
                                                        oCEnableAuditStatus = new CAuditEnableStatus();
                                                        oCEnableAuditStatus.bIsSuccess = false;
                                                        oCEnableAuditStatus.str_SharePath = @"\\" + m_FileServerInfo.FileServerIPOrName + @"\" + strShareName.First();

                                                        for (int iCount = 0; iCount <= pNetAppShare.Count() - 1; iCount++)
                                                        {
                                                            if (pNetAppShare[iCount].strNetAppShareFullPath == @"\\" + m_FileServerInfo.FileServerIPOrName + @"\" + strShareName.First())
                                                            {

                                                                //# To check file contains

                                                                if (lsEnabledShares.Count > 0)
                                                                {
                                                                    if (lsEnabledShares.Contains(@"\\" + m_FileServerInfo.FileServerIPOrName + @"\" + strShareName.First() + "|" + pNetAppShare[iCount].lVolCreationTime))
                                                                    {
                                                                        // This continue moves to the next discovered share,
                                                                        // not the next directory.
                                                                        continue;
                                                                    }
                                                                }
                                                                oCEnableAuditStatus.str_Error = "";
                                                                oCEnableAuditStatus.lVolCreationTime = pNetAppShare[iCount].lVolCreationTime;
                                                                pCAuditEnableStatus.Add(oCEnableAuditStatus);
                                                            }
                                                        }
                                                    }

                                                }
                                            }

                                        }
                                    }
                                }
                            }
                        }

                    }                
                }
            }
            catch (Exception ex)
            {
                // On an exception the statuses gathered so far are still returned, and the error
                // text and a true bIsSuccess are written into the most recently created status
                // object.
                WriteNetAppLog("Catch  EnableSecurityTabAuditng Error -> " + ex.Message);
                oCEnableAuditStatus.bIsSuccess = true;
                oCEnableAuditStatus.str_Error = ex.Message;
            }
            return pCAuditEnableStatus;

        }


        /// <summary>
        /// Adds an audit rule for Everyone to each listed share that exists. Each success marks the
        /// status true, clears its error and appends "\\host\share|creationTime#" to
        /// AuditLogs\EnableAuditing.txt on the log volume, which EnableSecurityTabAuditng reads to
        /// skip that share next time. A share that can't be updated keeps bIsSuccess false.
        /// </summary>
        public void EnableAuditing(FileServerInfo objFileServerInfo, List<CAuditEnableStatus> pCAuditEnableStatus)
        {
            try
            {
                // Everyone is looked up through its well-known SID and translated to an account,
                // so the rule does not depend on the language of the system's account names.
                IdentityReference Everyone = new SecurityIdentifier(WellKnownSidType.WorldSid, null).Translate(typeof(NTAccount));

                Int32 nTotalAuditEnabelStatus = pCAuditEnableStatus.Count();

                for (int i = 0; i < nTotalAuditEnabelStatus; i++)
                {
                    if (Directory.Exists(pCAuditEnableStatus[i].str_SharePath))
                    {
                        DirectoryInfo dInfo = new DirectoryInfo(pCAuditEnableStatus[i].str_SharePath);

                        // Only the audit section (SACL) is read and written back, leaving owner
                        // and access rules untouched; reading it normally needs the security
                        // privilege, and a failure here ends the whole loop through the outer
                        // catch.
                        DirectorySecurity dSecurity = dInfo.GetAccessControl(AccessControlSections.Audit);


                        // Audits both successful and failed attempts to read, write, append,
                        // change attributes, delete, change permissions or take ownership,
                        // inherited by subfolders and files.
                        dSecurity.AddAuditRule(new FileSystemAuditRule(Everyone, FileSystemRights.ReadData | FileSystemRights.WriteData | FileSystemRights.AppendData | FileSystemRights.WriteExtendedAttributes | FileSystemRights.DeleteSubdirectoriesAndFiles | FileSystemRights.WriteAttributes | FileSystemRights.Delete | FileSystemRights.ChangePermissions | FileSystemRights.TakeOwnership,
                                                               InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit, PropagationFlags.None, AuditFlags.Success | AuditFlags.Failure));


                        // A failure while applying or recording leaves this entry unsuccessful
                        // without stopping the remaining shares.
                        try
                        {
                            Directory.SetAccessControl(pCAuditEnableStatus[i].str_SharePath, dSecurity);
                            pCAuditEnableStatus[i].bIsSuccess = true;



                            // The record file lives on the log volume; its AuditLogs folder is
                            // created on first use.
                            String strLogFolderPath = @"\\" + objFileServerInfo.FileServerIPOrName + @"\" + objFileServerInfo.LogVolumeName.TrimEnd('\\') + @"\AuditLogs\EnableAuditing.txt";

                            if (!Directory.Exists((@"\\" + objFileServerInfo.FileServerIPOrName + @"\" + objFileServerInfo.LogVolumeName.TrimEnd('\\') + @"\AuditLogs")))
                            {
                                Directory.CreateDirectory((@"\\" + objFileServerInfo.FileServerIPOrName + @"\" + objFileServerInfo.LogVolumeName.TrimEnd('\\') + @"\AuditLogs"));

                            }


                            File.AppendAllText(strLogFolderPath, pCAuditEnableStatus[i].str_SharePath + "|" + pCAuditEnableStatus[i].lVolCreationTime + "#");


                            pCAuditEnableStatus[i].str_Error = "";
                        }
                        catch
                        {
                        }

                    }
                }

            }
            catch (Exception ex)
            {
                WriteNetAppLog("Catch  EnableAuditing Error -> " + ex.Message);

            }

        }


        /// <summary>
        /// Applies the same Everyone audit rule to a single path; every error is swallowed, so the
        /// caller gets no sign of failure.
        /// </summary>
        private void EnableAuditingAtShare(String SharePath)
        {
            try
            {

                SecurityIdentifier sid = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
                IdentityReference Everyone = sid.Translate(typeof(NTAccount));


                IdentityReference Evryone1 = new SecurityIdentifier(WellKnownSidType.WorldSid, null).Translate(typeof(NTAccount));



                DirectoryInfo dInfo = new DirectoryInfo(SharePath);


                DirectorySecurity dSecurity = dInfo.GetAccessControl(AccessControlSections.Audit);


                dSecurity.AddAuditRule(new FileSystemAuditRule(Everyone, FileSystemRights.ReadData | FileSystemRights.WriteData | FileSystemRights.AppendData | FileSystemRights.WriteExtendedAttributes | FileSystemRights.DeleteSubdirectoriesAndFiles | FileSystemRights.WriteAttributes | FileSystemRights.Delete | FileSystemRights.ChangePermissions | FileSystemRights.TakeOwnership,
                                                               InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit, PropagationFlags.None, AuditFlags.Success | AuditFlags.Failure));


                Directory.SetAccessControl(SharePath, dSecurity);

            }
            catch
            {
            }

        }


        /// <summary>
        /// Applies the same Everyone audit rule to each path in turn; the first failure ends the
        /// loop silently, so later paths are not processed.
        /// </summary>
        private void EnableAuditingRestItem(List<String> RestItem)
        {
            try
            {

                SecurityIdentifier sid = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
                IdentityReference Everyone = sid.Translate(typeof(NTAccount));


                for (int iRestItem = 0; iRestItem < RestItem.Count(); iRestItem++)
                {
                    IdentityReference Evryone1 = new SecurityIdentifier(WellKnownSidType.WorldSid, null).Translate(typeof(NTAccount));


                    DirectoryInfo dInfo = new DirectoryInfo(RestItem[iRestItem]);

                    DirectorySecurity dSecurity = dInfo.GetAccessControl(AccessControlSections.Audit);
                    dSecurity.AddAuditRule(new FileSystemAuditRule(Everyone, FileSystemRights.ReadData | FileSystemRights.WriteData | FileSystemRights.AppendData | FileSystemRights.WriteExtendedAttributes | FileSystemRights.DeleteSubdirectoriesAndFiles | FileSystemRights.WriteAttributes | FileSystemRights.Delete | FileSystemRights.ChangePermissions | FileSystemRights.TakeOwnership,
                                                                    InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit, PropagationFlags.None, AuditFlags.Success | AuditFlags.Failure));
                    Directory.SetAccessControl(RestItem[iRestItem], dSecurity);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Builds the share list from a live share enumeration of the server. Drive roots, empty
        /// paths and paths ending in '/' are skipped; a Windows-style path "C:\vol1\dir" keeps
        /// "vol1\dir", a path "/vol1/dir" keeps "vol1/dir", and any other form leaves the volume
        /// path unset.
        /// </summary>
        public List<NetAppShare> GetNetAppSharePath(String strNetAppIP)
        {
            List<NetAppShare> pNetAppShare = new List<NetAppShare>();

            try
            {
                List<GetNetShares.SHARE_INFO_2> pShareInfo2 = GetNetShares.BuildNetShareEnumList(strNetAppIP);

                foreach (GetNetShares.SHARE_INFO_2 oShareInfo2 in pShareInfo2)
                {
                    // A path ending in ":\" is a whole drive root such as "C:\" and is skipped.
                    if ((!oShareInfo2.Path.EndsWith(@":\")) && !oShareInfo2.Path.Equals(""))
                    {
                        if (!oShareInfo2.Path.EndsWith(@"/"))
                        {
                            NetAppShare oNetAppShare = new NetAppShare();

                            int nIsWindowNavPath = oShareInfo2.Path.IndexOf(@":\");
                            int nIsNACIFSPath = oShareInfo2.Path.IndexOf(@"/");

                            if (nIsWindowNavPath > 0)
                            {
                                // Two characters past the ':' index are skipped: "C:\vol1" has
                                // ":\" at index 1, so the volume path starts at index 3.
                                oNetAppShare.strNetAppVolPath = oShareInfo2.Path.Substring(nIsWindowNavPath + 2);

                            }
                            else if (nIsNACIFSPath == 0)
                            {
                                int nPathLength = oShareInfo2.Path.Length;
                                oNetAppShare.strNetAppVolPath = oShareInfo2.Path.Substring(nIsNACIFSPath + 1);
                            }

                            oNetAppShare.strNetAppShareName = oShareInfo2.NetName;
                            oNetAppShare.strNetAppShareFullPath = @"\\" + strNetAppIP + @"\" + oShareInfo2.NetName;
                            pNetAppShare.Add(oNetAppShare);

                        }

                    }
                }
            }
            catch (Exception ex)
            {
                WriteNetAppLog("Catch  GetNetAppSharePath Error -> " + ex.Message);
            }

            return pNetAppShare;
        }


        /// <summary>
        /// Builds the share list from share records returned by the management API, stripping
        /// leading '/' from each path. Names containing "admin$", "c$" or "ipc$" are dropped by
        /// substring match, so "doc$" is dropped too, as are shares with access-based enumeration
        /// or home-directory properties and paths starting with '%'.
        /// </summary>
        public List<NetAppShare> GetNetAppSharePath(String strNetAppIP, List<CShareInfo> pCObjShareInfo)
        {
            List<NetAppShare> pNetAppShare = new List<NetAppShare>();

            try
            {
                for (int i = 0; i < pCObjShareInfo.Count; i++)
                {
                    NetAppShare oNetAppShare = new NetAppShare();
                    oNetAppShare.strNetAppVolPath = pCObjShareInfo[i].path.TrimStart('/');
                    oNetAppShare.strNetAppShareName = pCObjShareInfo[i].share_name;
                    oNetAppShare.strNetAppShareFullPath = @"\\" + strNetAppIP + @"\" + pCObjShareInfo[i].share_name;
                    if (!oNetAppShare.strNetAppShareName.Contains("admin$") && !oNetAppShare.strNetAppShareName.Contains("c$") && !oNetAppShare.strNetAppShareName.Contains("ipc$") &&
                        !pCObjShareInfo[i].cifs_share_properties.Contains("access_based_enumeration") && !pCObjShareInfo[i].cifs_share_properties.Contains("homedirectory") && !pCObjShareInfo[i].path.StartsWith("%"))
                    {
                        pNetAppShare.Add(oNetAppShare);
                    }

                }
            }
            catch (Exception ex)
            {
                WriteNetAppLog("Catch  GetNetAppSharePath Error -> " + ex.Message);
            }

            return pNetAppShare;
        }


        /// <summary>
        /// Refreshes ObjLogReader.m_pNetAppShare and ties each share to its volume junction. With
        /// management access it queries the server's volumes and shares, resolves junction paths,
        /// groups shares that map to the same junction, and rewrites ShareInfo.txt as
        /// "volumePath#junction#shareName" lines. Without that access, or when either query yields
        /// nothing, it loads the shares from ShareInfo.txt instead.
        /// </summary>
        public void GetCurrentNetAppShare(FileServerInfo m_FileServerInfo, CLogReader ObjLogReader, ErrorDetail m_ObjErrorDetail)
        {
            try
            {
                WriteNetAppLog("Enter in GetCurrentNetAppShare  ");

                String strShareInfoFilePath = "";

                // ShareInfo.txt location: directly in the base folder when that folder already
                // ends with the server name, in a subfolder named after the server when one
                // exists, else in the base folder.
                if (m_strCurrentDllPath.EndsWith(m_FileServerInfo.FileServerIPOrName))
                {
                    strShareInfoFilePath = m_strCurrentDllPath + "\\ShareInfo.txt";
                }

                else if (Directory.Exists(m_strCurrentDllPath + "\\" + m_FileServerInfo.FileServerIPOrName))
                {
                    strShareInfoFilePath = m_strCurrentDllPath + "\\" + m_FileServerInfo.FileServerIPOrName + "\\ShareInfo.txt";
                }
                else
                {
                    strShareInfoFilePath = m_strCurrentDllPath + "\\ShareInfo.txt";
                }

                WriteNetAppLog("bIsManagementAccess " + m_FileServerInfo.bIsManagementAccess);
                // Management access decides whether the share map comes from the live server or
                // only from the saved file.
                if (m_FileServerInfo.bIsManagementAccess)
                {
                    NetAppApi objNetAppApi = new NetAppApi();
                    NaServer objNaServer = null;
                    List<CVolumeInfo> pObjVolumeInfoList = new List<CVolumeInfo>();

                    // A failed connection leaves the volume list empty, which later sends the
                    // method to ReadShareInfoFile.
                    objNaServer = objNetAppApi.bNaServerConnected(m_FileServerInfo.FileServerIPOrName, m_FileServerInfo.vsadmin, m_FileServerInfo.vsAdminPass, m_ObjErrorDetail);

                    if (objNaServer != null)
                    {
                        pObjVolumeInfoList = objNetAppApi.GetVolumeInfo(objNaServer, m_ObjErrorDetail);

                    }

                    // Version flags: 0 sets full volume paths and clears the 8_3 "below" flag,
                    // other values under 4 clear the volume-path flag and set the 8_3 flag, and 4
                    // or more set only the volume-path flag, leaving the other flag as it was.
                    if (m_FileServerInfo.iNetAppVersion == 0)
                    {
                        m_FileServerInfo.bHaveVolumePath = true;
                        m_FileServerInfo.bIs8_3_Below = false;
                    }               

                    else if (m_FileServerInfo.iNetAppVersion < 4)
                    {
                        m_FileServerInfo.bHaveVolumePath = false;
                        m_FileServerInfo.bIs8_3_Below = true;
                    }

                    else
                    {
                        m_FileServerInfo.bHaveVolumePath = true;
                    }

                    // A separate CommonTasks bound to the server's DLL folder does the share
                    // filtering, so its log entries go to that folder.
                    CommonTasks objCommonTasks = new CommonTasks(m_FileServerInfo.DllCurrentPath);
                    List<NetAppShare> pNetAppShare = new List<NetAppShare>();

                    List<CShareInfo> pObjShareInfo = objNetAppApi.GetShareInfo(m_FileServerInfo.FileServerIPOrName, m_FileServerInfo.vsadmin, m_FileServerInfo.vsAdminPass, m_ObjErrorDetail);

                    pNetAppShare = objCommonTasks.GetNetAppSharePath(m_FileServerInfo.FileServerIPOrName, pObjShareInfo);


                    // An empty result keeps the previous share list, so a failed share query
                    // doesn't wipe shares already known.
                    if (pNetAppShare.Count() != 0)
                    {
                        ObjLogReader.m_pNetAppShare = pNetAppShare;
                    }

                    //pNetAppShare // VOl+SHare Path
                    //pObjVolumeInfoList // Mount Path

                    for (int i = 0; i < pObjVolumeInfoList.Count(); i++)
                    {
                        List<String> pMultiShare = new List<String>();

                        for (int iShare = 0; iShare < ObjLogReader.m_pNetAppShare.Count(); iShare++)
                        {

                            // A volume matches a share when its junction equals "/" plus the
                            // share's volume path with backslashes turned to slashes, e.g.
                            // junction "/vol1/dir" matches volume path "vol1\dir".
                            if (pObjVolumeInfoList[i].junction_path == "/" + ObjLogReader.m_pNetAppShare[iShare].strNetAppVolPath.Replace("\\", "/"))
                            {
                                if (pObjVolumeInfoList[i].junction_path.StartsWith("("))
                                {
                                    // A junction beginning with '(' is treated as a ';'-separated
                                    // list; the first item, stripped of parentheses, becomes the
                                    // junction.
                                    String[] strJunctionArray = pObjVolumeInfoList[i].junction_path.Split(';');

                                    String strLastPath = strJunctionArray.Last();

                                    String strJunctionPath = strJunctionArray.First().Replace("(", "").Replace(")", "");

                                    ObjLogReader.m_pNetAppShare[iShare].junction_path = strJunctionPath;


                                    ObjLogReader.m_pNetAppShare[iShare].lVolCreationTime = pObjVolumeInfoList[i].creation_time;

                                }
                                else
                                {
                                    // The volume's name, junction and creation time are copied
                                    // onto the matched share.
                                    ObjLogReader.m_pNetAppShare[iShare].JunctionName = pObjVolumeInfoList[i].name;
                                    ObjLogReader.m_pNetAppShare[iShare].junction_path = pObjVolumeInfoList[i].junction_path;

                                    ObjLogReader.m_pNetAppShare[iShare].lVolCreationTime = pObjVolumeInfoList[i].creation_time;


                                    // All shares on this junction receive the same pMultiShare
                                    // list object, so a path added later shows up in each of them;
                                    // finding a path already in the list marks the reader as
                                    // having several shares mapped to one junction.
                                    for (int iCount = 0; iCount < ObjLogReader.m_pNetAppShare.Count(); iCount++)
                                    {
                                        if (ObjLogReader.m_pNetAppShare[iCount].junction_path == pObjVolumeInfoList[i].junction_path)
                                        {
                                            if (!pMultiShare.Contains(ObjLogReader.m_pNetAppShare[iCount].strNetAppShareFullPath))
                                            {
                                                pMultiShare.Add(ObjLogReader.m_pNetAppShare[iCount].strNetAppShareFullPath);
                                                ObjLogReader.m_pNetAppShare[iCount].pMultiShare = pMultiShare;

                                                ObjLogReader.m_pNetAppShare[iShare].lVolCreationTime = pObjVolumeInfoList[i].creation_time;
                                            }
                                            else
                                            {
                                                ObjLogReader.bIsMultiShareMapped = true;

                                            }
                                        }
                                    }

                                    // When a volume is mounted under a different junction, such as
                                    // volume "vol_a" at "/data", the share's volume path is
                                    // replaced by the volume name.
                                    if (pObjVolumeInfoList[i].junction_path != "/" + pObjVolumeInfoList[i].name)
                                    {
                                        ObjLogReader.m_pNetAppShare[iShare].strNetAppVolPath = pObjVolumeInfoList[i].name;
                                    }
                                }
                            }
                        }
                    }


                    // Second pass for shares below a junction rather than at it: with junction
                    // "/data", volume "vol_a" and share path "data/proj", "/data/proj" starts with
                    // "/data/", so the share gets junction "//data", JunctionName "/data" and
                    // volume path "vol_a/proj".
                    for (Int32 i = 0; i < pObjVolumeInfoList.Count(); i++)
                    {
                        for (int iShare = 0; iShare < ObjLogReader.m_pNetAppShare.Count(); iShare++)
                        {
                            String strMountPath = pObjVolumeInfoList[i].junction_path + "/";
                            String strPath = "/" + ObjLogReader.m_pNetAppShare[iShare].strNetAppVolPath;
                            // Only shares still without a junction are considered, so the first
                            // volume whose mount path is a prefix wins.
                            if (strPath.StartsWith(strMountPath) && ObjLogReader.m_pNetAppShare[iShare].junction_path == null)
                            {
                                ObjLogReader.m_pNetAppShare[iShare].junction_path = "/" + pObjVolumeInfoList[i].junction_path;
                                ObjLogReader.m_pNetAppShare[iShare].JunctionName = pObjVolumeInfoList[i].junction_path;
                                ObjLogReader.m_pNetAppShare[iShare].lVolCreationTime = pObjVolumeInfoList[i].creation_time;

                                String strshareVolumePath = "/" + ObjLogReader.m_pNetAppShare[iShare].strNetAppVolPath;

                                ObjLogReader.m_pNetAppShare[iShare].strNetAppVolPath = strshareVolumePath.Replace(pObjVolumeInfoList[i].junction_path + "/", pObjVolumeInfoList[i].name + "/");
                            }
                        }
                    }


                    // Final normalisation: a share with no junction uses its volume path for both
                    // junction fields; otherwise leading '/' are trimmed and the junction becomes
                    // a backslash path, so "//data" becomes "data" and "/a/b" becomes "a\b".
                    for (int iShare = 0; iShare < ObjLogReader.m_pNetAppShare.Count(); iShare++)
                    {
                        if (ObjLogReader.m_pNetAppShare[iShare].junction_path == null)
                        {
                            ObjLogReader.m_pNetAppShare[iShare].JunctionName = ObjLogReader.m_pNetAppShare[iShare].strNetAppVolPath;
                            ObjLogReader.m_pNetAppShare[iShare].junction_path = ObjLogReader.m_pNetAppShare[iShare].strNetAppVolPath;
                            ObjLogReader.m_pNetAppShare[iShare].lVolCreationTime = ObjLogReader.m_pNetAppShare[iShare].lVolCreationTime;
                        }
                        else
                        {
                            ObjLogReader.m_pNetAppShare[iShare].JunctionName = ObjLogReader.m_pNetAppShare[iShare].JunctionName.TrimStart('/');
                            ObjLogReader.m_pNetAppShare[iShare].junction_path = ObjLogReader.m_pNetAppShare[iShare].junction_path.TrimStart('/').Replace("/", "\\");
                        }

                        // Shares not grouped above get a list holding only their own full path, so
                        // pMultiShare is non-null for each share afterwards.
                        if (ObjLogReader.m_pNetAppShare[iShare].pMultiShare == null)
                        {
                            List<String> pMultiShare = new List<String>();
                            pMultiShare.Add(ObjLogReader.m_pNetAppShare[iShare].strNetAppShareFullPath);
                            ObjLogReader.m_pNetAppShare[iShare].pMultiShare = pMultiShare;

                        }
                    }


                    // An empty base folder is taken from the server's DLL path.
                    if (m_strCurrentDllPath == "")
                    {
                        m_strCurrentDllPath = m_FileServerInfo.DllCurrentPath;
                    }

                    String strFileIP = "";


                    if (ObjLogReader.m_pNetAppShare.Count() != 0 && pObjVolumeInfoList.Count() != 0)
                    {

                        // The old file is deleted and rebuilt with one
                        // "volumePath#junction#shareName" line per share, each ending in CRLF,
                        // which is the layout ReadShareInfoFile parses.
                        if (File.Exists(strShareInfoFilePath))
                        {
                            File.Delete(strShareInfoFilePath);
                        }


                        strFileIP = "";
                        for (int nTotCount = 0; nTotCount < ObjLogReader.m_pNetAppShare.Count(); nTotCount++)
                        {
                            File.AppendAllText(strShareInfoFilePath, ObjLogReader.m_pNetAppShare[nTotCount].strNetAppVolPath + "#" + ObjLogReader.m_pNetAppShare[nTotCount].junction_path + "#" + strFileIP + ObjLogReader.m_pNetAppShare[nTotCount].strNetAppShareName + "\r\n");
                        }
                    }
                    else
                    {
                        // With no shares or no volumes from the server, the previous ShareInfo.txt
                        // is loaded instead.
                        ReadShareInfoFile(m_FileServerInfo, ObjLogReader, strShareInfoFilePath);
                    }

                }
                else
                {
                    ReadShareInfoFile(m_FileServerInfo, ObjLogReader, strShareInfoFilePath);
                }
            }
            catch (Exception ex)
            {

                WriteNetAppLog("Exception in GetCurrentNetAppShare  " + ex.Message);
                // Tells the operator the line layout ShareInfo.txt must have when the live query
                // failed.
                WriteNetAppLog("Please make ShareInfo.txt in added NetApp Filer folder with format VolumeName#JunctionPath#ShareName");

            }

        }


        /// <summary>
        /// Loads shares from a ShareInfo.txt of "volume#junction#share" lines. The list is replaced
        /// only when the first line has exactly three fields; otherwise the existing list is kept
        /// and nothing is added. Only the first share per volume is added; later lines for the same
        /// volume set bIsMultiShare, after which each share's pMultiShare collects the full paths
        /// of every line naming its volume.
        /// </summary>
        private void ReadShareInfoFile(FileServerInfo m_FileServerInfo, CLogReader ObjLogReader, String ShareInfoFilePath)
        {
            try
            {
                if (File.Exists(ShareInfoFilePath))
                {
                    List<String> lstJunction = new List<String>();
                    Boolean bIsMultiShare = false;


                    // The flag is reset on each load so it reflects only this file.
                    ObjLogReader.bIsMultiShareMapped = false;

                    String strFileText = File.ReadAllText(ShareInfoFilePath);

                    // Lines are split on CRLF, so a file saved with bare LF endings reads as one
                    // line with more than three fields and nothing is loaded.
                    String[] strResultArray = Regex.Split(strFileText, "\r\n");


                    if (strResultArray.Count() != 0)
                    {
                        if (strResultArray[0].Split('#').Count() == 3)
                        {
                            ObjLogReader.m_pNetAppShare = new List<NetAppShare>();
                        }
                    }

                    for (int i = 0; i < strResultArray.Count(); i++)
                    {
                        if (strResultArray[i] != "")
                        {
                            // The field count of the first line, not the current one, decides
                            // whether a line is used; a later line with a single field makes index
                            // 1 throw, and the bare catch keeps the shares read so far.
                            if (strResultArray[0].Split('#').Count() == 3)
                            {
                                if (!lstJunction.Contains(strResultArray[i].Split('#')[0].Trim()))
                                {
                                    lstJunction.Add(strResultArray[i].Split('#')[0].Trim());

                                    NetAppShare oNetAppShare = new NetAppShare();
                                    oNetAppShare.strNetAppVolPath = strResultArray[i].Split('#').First().Trim();
                                    oNetAppShare.junction_path = strResultArray[i].Split('#')[1].Trim();
                                    // JunctionName comes from the first field, the volume, while
                                    // junction_path comes from the second.
                                    oNetAppShare.JunctionName = strResultArray[i].Split('#')[0].Trim();
                                    oNetAppShare.strNetAppShareName = strResultArray[i].Split('#').Last().Trim();
                                    oNetAppShare.strNetAppShareFullPath = @"\\" + m_FileServerInfo.FileServerIPOrName + @"\" + oNetAppShare.strNetAppShareName;
                                    if (!ObjLogReader.m_pNetAppShare.Contains(oNetAppShare))
                                    {
                                        ObjLogReader.m_pNetAppShare.Add(oNetAppShare);
                                    }
                                }
                                else
                                {
                                    /// MultiShare mapped in single Junction
                                    bIsMultiShare = true;
                                    ObjLogReader.bIsMultiShareMapped = true;
                                }

                            }
                        }
                    }

                    if (bIsMultiShare)
                    {
                        for (int i = 0; i < ObjLogReader.m_pNetAppShare.Count; i++) 
                        {
                            List<String> pMultiShare = new List<String>();
                            for (int ii = 0; ii < strResultArray.Length; ii++)
                            {
                                if (strResultArray[ii] != "")
                                {
                                    // Example: lines "vol1#/vol1#a" and "vol1#/vol1#b" give the
                                    // share for vol1 the list "\\host\a", "\\host\b".
                                    if (ObjLogReader.m_pNetAppShare[i].strNetAppVolPath == strResultArray[ii].Split('#')[0].Trim())
                                    {

                                        pMultiShare.Add(@"\\" + m_FileServerInfo.FileServerIPOrName + @"\" + strResultArray[ii].Split('#').Last().Trim());
                                    }
                                }
                            }
                            ObjLogReader.m_pNetAppShare[i].pMultiShare = pMultiShare;
                        }
                    }
                }
                else
                {
                    WriteNetAppLog("Please make ShareInfo.txt in added NetApp Filer folder with format VolumeName#JunctionPath#ShareName");
                }
            }
            catch
            {
            }
        }


        /// <summary>
        /// Refreshes the share list through GetCurrentNetAppShare, then returns the UNC paths of
        /// shares the rules cover, using the same policy walk as EnableSecurityTabAuditng but
        /// without the EnableAuditing.txt filter. The same share can appear several times when more
        /// than one rule selects it; the log volume, matched as "\\host\c$\" plus the share's
        /// volume path, is left out.
        /// </summary>
        public List<String> GetAllShareAccordingRules(Boolean bIsGetAllSecurity, CRulesData m_ObjCRulesData, FileServerInfo m_FileServerInfo, CLogReader ObjLogReader, ErrorDetail ObjErrorDetail)
        {
            List<String> pCAllSecurityShare = new List<String>();

            try
            {
                GetCurrentNetAppShare(m_FileServerInfo, ObjLogReader, ObjErrorDetail);
                List<NetAppShare> pNetAppShare = ObjLogReader.m_pNetAppShare;
                String strLogFolderPath = @"\\" + m_FileServerInfo.FileServerIPOrName + @"\" + m_FileServerInfo.LogVolumeName;



                // With bIsGetAllSecurity every share is returned except the log volume.
                if (bIsGetAllSecurity)
                {
                    for (int i = 0; i < pNetAppShare.Count(); i++)
                    {

                        if ((strLogFolderPath.Equals(@"\\" + m_FileServerInfo.FileServerIPOrName + @"\c$\" + pNetAppShare[i].strNetAppVolPath, StringComparison.OrdinalIgnoreCase)))
                        {
                            continue;
                        }
                        pCAllSecurityShare.Add(@"\\" + m_FileServerInfo.FileServerIPOrName + @"\" + pNetAppShare[i].strNetAppShareName);

                    }
                }
                else if (m_ObjCRulesData.pRule != null)
                {
                    Int32 nTotRule = m_ObjCRulesData.pRule.Count() - 1;

                    List<String> lsDirectoryNames = new List<String>();

                    for (Int32 i = 0; i <= nTotRule; i++)
                    {
                        Int32 nUserPolicyCount = m_ObjCRulesData.pRule[i].User_Policy.Count() - 1;

                        for (int j = 0; j <= nUserPolicyCount; j++)
                        {
                            if (m_ObjCRulesData.pRule[i].User_Policy[j].Policy_Name.Equals("Audit All",StringComparison.OrdinalIgnoreCase) || m_ObjCRulesData.pRule[i].User_Policy[j].Policy_Name.Equals("Audit Shares Only", StringComparison.OrdinalIgnoreCase))
                            {
                                for (int k = 0; k <= pNetAppShare.Count() - 1; k++)
                                {
                                    if ((strLogFolderPath.Equals(@"\\" + m_FileServerInfo.FileServerIPOrName + @"\c$\" + pNetAppShare[k].strNetAppVolPath, StringComparison.OrdinalIgnoreCase)))
                                    {
                                        continue;
                                    }
                                    pCAllSecurityShare.Add(@"\\" + m_FileServerInfo.FileServerIPOrName + @"\" + pNetAppShare[k].strNetAppShareName);

                                }
                            }
                            else if (m_ObjCRulesData.pRule[i].User_Policy[j].Policy_Name == "Audit all but Shares")
                            {
                                //  nothing to do 

                            }


                            else if (m_ObjCRulesData.pRule[i].User_Policy[j].Policy_Rule != null)
                            {
                                // Same default-list test as the other rule walk: only the first
                                // list of the first rule is examined.
                                if (m_ObjCRulesData.pRule[i].User_Policy[j].Policy_Rule[0].Directories[0].List_Name.Equals("Default Directory List"))
                                {
                                    if (m_ObjCRulesData.pRule[i].User_Policy[j].Policy_Rule[0].Directories[0].bExclude_Include)
                                    {
                                        for (int k = 0; k <= pNetAppShare.Count() - 1; k++)
                                        {
                                            if ((strLogFolderPath.Equals(@"\\" + m_FileServerInfo.FileServerIPOrName + @"\c$\" + pNetAppShare[k].strNetAppVolPath, StringComparison.OrdinalIgnoreCase)))
                                            {
                                                continue;
                                            }
                                            pCAllSecurityShare.Add(@"\\" + m_FileServerInfo.FileServerIPOrName + @"\" + pNetAppShare[k].strNetAppShareName);

                                        }
                                    }
                                }
                                else
                                {
                                    Int32 nTotPolicyRuleCount = m_ObjCRulesData.pRule[i].User_Policy[j].Policy_Rule.Count() - 1;

                                    for (int iPolicyRule = 0; iPolicyRule <= nTotPolicyRuleCount; iPolicyRule++)
                                    {
                                        Int32 nTotDirectoriesCount = m_ObjCRulesData.pRule[i].User_Policy[j].Policy_Rule[iPolicyRule].Directories.Count() - 1;

                                        for (int iDirectories = 0; iDirectories <= nTotDirectoriesCount; iDirectories++)
                                        {
                                            if (m_ObjCRulesData.pRule[i].User_Policy[j].Policy_Rule[iPolicyRule].Directories[iDirectories].bExclude_Include)    //# # IF true then this include else exclude
                                            {
                                                Int32 nTotDirectoryCount = m_ObjCRulesData.pRule[i].User_Policy[j].Policy_Rule[iPolicyRule].Directories[iDirectories].Directory.Count() - 1;


                                                for (int iDirectory = 0; iDirectory <= nTotDirectoryCount; iDirectory++)
                                                {
                                                    if (!lsDirectoryNames.Contains(m_ObjCRulesData.pRule[i].User_Policy[j].Policy_Rule[iPolicyRule].Directories[iDirectories].Directory[iDirectory]))
                                                    {
                                                        // The directory's first segment names the share and
                                                        // is added without checking that such a share was
                                                        // discovered, unlike EnableSecurityTabAuditng.
                                                        String[] strShareName = m_ObjCRulesData.pRule[i].User_Policy[j].Policy_Rule[iPolicyRule].Directories[iDirectories].Directory[iDirectory].Split('\\');


                                                        pCAllSecurityShare.Add(@"\\" + m_FileServerInfo.FileServerIPOrName + @"\" + strShareName.First());


                                                    }

                                                }
                                            }


                                        }


                                    }
                                }

                            }
                        }

                    }

                }

            }
            catch (Exception ex)
            {
                WriteNetAppLog("Catch  EnableSecurityTabAuditng Error -> " + ex.Message);

            }

            return pCAllSecurityShare;
        }

        /// <summary>
        /// To Get Log Fodler Path at Sharename@Volume name 
        /// </summary>
        /// <param name="pNetAppShare"></param>
        /// <returns></returns>
        public String GetNetAppLogFolderPath(List<NetAppShare> pNetAppShare)
        {
            // An empty string is returned when no share holds audit files.
            String strNetAppLogFolderPath = "";
            try
            {

                Int32 nNetAppShare = pNetAppShare.Count();
                for (int i = 0; i < nNetAppShare; i++)
                {
                    try
                    {
                    // Only the top level of each share is searched for audit_*.xml; shares that
                    // can't be listed are skipped, and the first share in list order with a match
                    // is returned.
                    String[] strFileName = Directory.GetFiles(pNetAppShare[i].strNetAppShareFullPath, "audit_*.xml", SearchOption.TopDirectoryOnly);
                    if (strFileName.Length > 0)
                    {
                        return pNetAppShare[i].strNetAppShareFullPath;
                    }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch (Exception)
            {
            }

            return strNetAppLogFolderPath;
        }

        /// <summary>
        /// To Read and coonection setting file of LFSMonAgent
        /// </summary>
        /// <param name="str_CommSettFilePath"></param>
        /// <returns></returns>
        public CCommSett ReadCommSettFile(String str_CommSettFilePath)
        {
            // Fields whose elements are absent keep the values a new CCommSett starts with.
            CCommSett objCommSett = new CCommSett();

            try
            {
                //For LFS Monitor services Connection File

                String str_CommSettFileText = File.ReadAllText(str_CommSettFilePath);

                XmlDocument objCommSettXmlDocument = new XmlDocument();
                objCommSettXmlDocument.LoadXml(str_CommSettFileText);

                // Reads the children of every Rules_Data element: NAME, IPCOUNT, PORT,
                // DUPLICATE_TIME_SLOT and RENAME_PATTERN as text, and IP0, IP1 and so on into
                // List_IP. An empty element sets its field to "", and a later Rules_Data element
                // overrides an earlier one's values.
                XmlNodeList oCommSettNodeList = objCommSettXmlDocument.GetElementsByTagName("Rules_Data");

                // IP elements are read in sequence: only the element named "IP" plus the current
                // counter matches, so IP0 must come before IP1, and an empty or missing IPn stops
                // every later IP element from being read; the counter carries across Rules_Data
                // elements.
                Int32 nCheck = 0;

                List<String> pIPlist = new List<String>();

                foreach (XmlNode objCommsettNode in oCommSettNodeList)
                {
                    foreach (XmlNode objCommsettNode1 in objCommsettNode.ChildNodes)
                    {
                        if (objCommsettNode1.Name == "NAME")
                        {
                            if (objCommsettNode1.HasChildNodes)
                            {
                                objCommSett.str_NAME = objCommsettNode1.FirstChild.Value;
                            }
                            else
                            {
                                objCommSett.str_NAME = "";
                            }
                        }
                        else if (objCommsettNode1.Name == "IPCOUNT")
                        {
                            if (objCommsettNode1.HasChildNodes)
                            {
                                // IPCOUNT must be an integer: "3" passes, but "three" throws, the
                                // catch logs it, and List_IP is never assigned because that
                                // happens after the loop.
                                Int32 nTotIP = Convert.ToInt32(objCommsettNode1.FirstChild.Value);
                                objCommSett.str_IPCOUNT = objCommsettNode1.FirstChild.Value;
                            }
                            else
                            {
                                objCommSett.str_IPCOUNT = "";
                            }
                        }
                        else if (objCommsettNode1.Name == "IP" + nCheck)
                        {
                            if (objCommsettNode1.HasChildNodes)
                            {
                                pIPlist.Add(objCommsettNode1.FirstChild.Value);
                                nCheck++;
                            }
                        }
                        else if (objCommsettNode1.Name == "PORT")
                        {
                            if (objCommsettNode1.HasChildNodes)
                            {
                                objCommSett.str_PORT = objCommsettNode1.FirstChild.Value;
                            }
                            else
                            {
                                objCommSett.str_PORT = "";
                            }
                        }
                        else if (objCommsettNode1.Name == "DUPLICATE_TIME_SLOT")
                        {
                            if (objCommsettNode1.HasChildNodes)
                            {
                                objCommSett.str_DUPLICATE_TIME_SLOT = objCommsettNode1.FirstChild.Value;
                            }
                            else
                            {
                                objCommSett.str_DUPLICATE_TIME_SLOT = "";
                            }
                        }
                        else if (objCommsettNode1.Name == "RENAME_PATTERN")
                        {
                            if (objCommsettNode1.HasChildNodes)
                            {
                                objCommSett.str_RENAME_PATTERN = objCommsettNode1.FirstChild.Value;
                            }
                            else
                            {
                                objCommSett.str_RENAME_PATTERN = "";
                            }
                        }
                    }
                }

                objCommSett.List_IP = pIPlist;

            }
            catch (Exception ex)
            {
                WriteNetAppLog("Catch  ReadCommSettFile Error -> " + ex.Message);
            }

            return objCommSett;
        }

        /// <summary>
        /// Reads a three-part text file split on the "&lt;LFSA&gt;" separator into domain, computer
        /// name and address. A file with fewer than three parts throws on the missing index, and
        /// the fields already set are kept in the returned object.
        /// </summary>
        public CSysInfo ReadSysInfoFile(String str_SysInfoFilePath)
        {
            CSysInfo objSysInfo = new CSysInfo();

            try
            {
                String str_SysInfoFileText = File.ReadAllText(str_SysInfoFilePath);

                String[] strResultArray = Regex.Split(str_SysInfoFileText, "<LFSA>");

                objSysInfo.str_DomainName = strResultArray[0];
                objSysInfo.str_ComputerName = strResultArray[1];
                objSysInfo.str_IP = strResultArray[2];

            }
            catch (Exception ex)
            {
                WriteNetAppLog("Catch ReadSysInfoFile Error -> " + ex.Message);
            }
            return objSysInfo;
        }

        /// <summary>
        /// Finds the local IPv4 address the routing table would use for outbound traffic:
        /// connecting a UDP socket binds a local endpoint, whose address is returned. With no
        /// usable network the connect throws and the loopback address is returned.
        /// </summary>
        public String GetEnableLocalIPAddress()
        {
            String strIPString = "";

            try
            {

                using (System.Net.Sockets.Socket oSocket = new System.Net.Sockets.Socket(System.Net.Sockets.AddressFamily.InterNetwork, System.Net.Sockets.SocketType.Dgram, 0))
                {
                    // Connect on a UDP socket sends no packet; the target address only steers
                    // route selection, so it need not answer.
                    oSocket.Connect(System.Net.IPAddress.Parse("10.0.2.4"), 65530);
                    IPEndPoint endPoint = oSocket.LocalEndPoint as IPEndPoint;
                    strIPString = endPoint.Address.ToString();

                }
            }
            catch (Exception ex)
            {
                WriteNetAppLog("Catch  GetEnableLocalIPAddress Error -> " + ex.Message + " ALL NETWORK IS DISABLE");
                strIPString = "127.0.0.1";
            }

            return strIPString;
        }

        public List<String> GetAllLocalIPAddress()
        {
            List<String> listrIPString = new List<String>();
            try
            {
                foreach (NetworkInterface nics in NetworkInterface.GetAllNetworkInterfaces())
                {
                    // Gateways are gathered from all interfaces on every pass, not only from the
                    // current one, so addresses of interfaces that are down can still be listed
                    // when they match.
                    IEnumerable<string> IPAddresOFGateway = NetworkInterface.GetAllNetworkInterfaces().SelectMany(niccs => niccs.GetIPProperties().GatewayAddresses, (niccs, props) => new { niccs, props }).Where(e => e.niccs.OperationalStatus == OperationalStatus.Up).Select(e => e.props.Address.ToString());

                    IPInterfaceProperties ipProps = null;

                    // First() throws when no interface that is up has a gateway; the catch then
                    // returns an empty list.
                    if (IPAddresOFGateway.First() != null)
                    {
                        ipProps = nics.GetIPProperties();


                        // Only IPv4 unicast addresses are compared, since the prefix test works on
                        // dotted text.
                        foreach (UnicastIPAddressInformation uipai in ipProps.UnicastAddresses)
                        {
                            if (uipai.Address.AddressFamily == AddressFamily.InterNetwork)
                            {
                                Int32 iTotalgateway = IPAddresOFGateway.Count();

                                for (int j = 0; j < iTotalgateway; j++)
                                {
                                    string strGateway = IPAddresOFGateway.ElementAt(j);
                                    // Gateway text without a '.', such as an IPv6 address, is
                                    // skipped.
                                    if (strGateway.LastIndexOf(".") == -1)
                                        continue;
                                    string strGatewayPrefix = strGateway.Remove(strGateway.LastIndexOf("."));

                                    if (uipai.Address.ToString().Contains(strGatewayPrefix))
                                    {
                                        listrIPString.Add(uipai.Address.ToString());
                                        break;
                                    }
                                }
                            }
                        }

                    }
                }
            }

            catch (Exception ex)
            {
                WriteNetAppLog("Catch  GetAllLocalIPAddress Error -> " + ex.Message);
            }
            return listrIPString;
        }

        /// <summary>
        /// Return Added NetApp installation path base on Filer IP, directory Name as Filer IP
        /// </summary>
        /// <param name="strFileServerName"></param>
        /// <returns></returns>
        public String GetAddedNetAppInstallationPath(String strFileServerName = "")
        {
            String strReturnFolderPath = String.Empty;

            try
            {
                // An empty base folder is set permanently to the assembly folder plus the server
                // name, e.g. "C:\App" and "srv" give "C:\App\srv"; with the default empty name it
                // becomes "C:\App\".
                if (String.IsNullOrEmpty(m_strCurrentDllPath))
                {
                    String strCobraPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

                    m_strCurrentDllPath = strCobraPath.TrimEnd('\\') + @"\" + strFileServerName;

                    strReturnFolderPath = m_strCurrentDllPath;
                }
                else if (m_strCurrentDllPath.EndsWith(@"FSA\FSMONAgent\NetApp Listener\") && strFileServerName != "")
                {
                    // When the base folder ends with the listener folder suffix and a name is
                    // given, the server name is appended for this call only, without changing the
                    // stored base.
                    strReturnFolderPath = m_strCurrentDllPath + strFileServerName;
                }
                else
                {
                    strReturnFolderPath = m_strCurrentDllPath;
                }
            }
            catch
            {
            }

            return strReturnFolderPath;
        }

        /// <summary>
        /// write Netapp version in Verion.txt file
        /// </summary>
        public void WriteNetAppVersion(String NetAppVersion, String strFileServerName = "")
        {
            try
            {
                String strReturnFolderPath = String.Empty;

                // Resolves the folder the same way as GetAddedNetAppInstallationPath, including
                // setting an empty base folder permanently.
                if (String.IsNullOrEmpty(m_strCurrentDllPath))
                {
                    String strCobraPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

                    m_strCurrentDllPath = strCobraPath.TrimEnd('\\') + @"\" + strFileServerName;

                    strReturnFolderPath = m_strCurrentDllPath;
                }
                else if (m_strCurrentDllPath.EndsWith(@"FSA\FSMONAgent\NetApp Listener\") && strFileServerName != "")
                {
                    strReturnFolderPath = m_strCurrentDllPath + strFileServerName;
                }
                else
                {
                    strReturnFolderPath = m_strCurrentDllPath;
                }


                String strPath = strReturnFolderPath + @"\Version.txt";

                // Nothing is written when the folder doesn't exist; the folder is never created
                // here.
                if (!Directory.Exists(strReturnFolderPath))
                {
                    return;
                }

                // The old Version.txt is removed so the file holds only the latest version text.
                if (File.Exists(strPath))
                {
                    File.Delete(strPath);
                }

                // Create File
                if (!File.Exists(strPath))
                {
                    File.AppendAllText(strPath, NetAppVersion);
                }
            }
            catch (Exception ex)
            {
                WriteNetAppLog("WriteNetAppVersion   " + ex.Message);
            }
        }

        /// <summary>
        /// Serialises log writes from threads that share this instance; separate CommonTasks
        /// objects writing the same ErrorLogs.txt don't share this lock.
        /// </summary>
        object thisLockForWriteLog = new Object();
        /// <summary>
        /// To Write Application Log
        /// </summary>
        /// <param name="str_FunctionName">Message to write into log file</param>
        /// <param name="strFileServerName">NetApp Filer Name</param>        
        /// <param name="objOperatingSystem">operation system of NetAppFiler (Windows or Linux)</param>
        /// <param name="str_LogFilePath">No need to pass</param>
        public void WriteNetAppLog(String str_FunctionName, String strFileServerName = "", OperatingSystem objOperatingSystem = OperatingSystem.NetApp, String str_LogFilePath = "")
        {
            // Every failure inside is swallowed, so this method never throws to callers and the
            // other methods can call it from their own catch blocks.
            lock (thisLockForWriteLog)
            {
                try
                {
                    String strReturnFolderPath = String.Empty;

                    if (String.IsNullOrEmpty(m_strCurrentDllPath))
                    {
                        String strCobraPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

                        m_strCurrentDllPath = strCobraPath.TrimEnd('\\') + @"\" + strFileServerName;

                        strReturnFolderPath = m_strCurrentDllPath;
                    }
                    else if (m_strCurrentDllPath.EndsWith(@"FSA\FSMONAgent\NetApp Listener\") && strFileServerName != "")
                    {
                        strReturnFolderPath = m_strCurrentDllPath + strFileServerName;
                    }
                    else
                    {
                        strReturnFolderPath = m_strCurrentDllPath;
                    }

                    // For the Linux option the server name is added as one more folder level, e.g.
                    // base "C:\Logs" and "srv" give "C:\Logs\srv".
                    if (objOperatingSystem == OperatingSystem.Linux)
                    {
                        strReturnFolderPath = strReturnFolderPath.TrimEnd('\\') + @"\" + strFileServerName;
                    }

                    String strPath = strReturnFolderPath + @"\ErrorLogs.txt";

                    // Nothing is logged when the resolved folder is missing; the folder is never
                    // created here.
                    if (!Directory.Exists(strReturnFolderPath))
                    {
                        return;
                    }

                    //  Delete logs file if size is more then 1 MB
                    if (File.Exists(strPath) && GetFileSizeInMB(strPath) > 1)
                    {
                        // Once over 1 MB the whole log is deleted rather than trimmed, so earlier
                        // entries are lost and a new file starts.
                        File.Delete(strPath);
                    }

                    // Create File
                    if (!File.Exists(strPath))
                    {
                        // Dispose releases the handle File.Create opens, so the StreamWriter below
                        // can open the file.
                        File.Create(strPath).Dispose();
                    }

                    // Write to file
                    TextWriter strTextWriter = new StreamWriter(strPath, true);
                    // Each entry is the local time in the current culture's default format, three
                    // spaces, then the message.
                    strTextWriter.WriteLine(DateTime.Now.ToString() + "   " + str_FunctionName);
                    strTextWriter.Close();
                }
                catch(Exception ex)
                {
                }
            }
        }

        /// <summary>
        /// Returns the first free name of the form base_N.ini when the file exists, e.g.
        /// "C:\x\EventInfo.ini" gives "C:\x\EventInfo_0.ini", or "_1.ini" once that exists; a
        /// missing file, or any error, returns the input unchanged. The extension is always .ini
        /// whatever the original one was.
        /// </summary>
        public String GetNewFileLocation(String str_FileLocation)
        {
            try
            {
                if (File.Exists(str_FileLocation))
                {
                    FileInfo oFileInfo = new FileInfo(str_FileLocation);

                    String strExtension = oFileInfo.Extension;

                    int indexOflastSlash = str_FileLocation.LastIndexOf('.');

                    String strPath = "";

                    // With no '.' past the first character the base stays empty, so the result is
                    // the relative name "_0.ini".
                    if (indexOflastSlash > 0)
                    {
                        strPath = str_FileLocation.Remove(indexOflastSlash);
                    }                    

                    int nRenameFileFormat = 10000;
                    for (int i = 0; i <= nRenameFileFormat; i++)
                    {
                        String strNewfilenameString = strPath + "_" + i + ".ini";

                        if (!File.Exists(strNewfilenameString))
                        {
                            return strNewfilenameString;
                        }

                        // Raising the bound when the last index is reached extends the loop one
                        // step at a time, so the search runs until a free name is found.
                        if (i == nRenameFileFormat)
                        {
                            nRenameFileFormat++;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WriteNetAppLog("Catch  GetNewFileLocation   Error -> " + ex.Message);
            }
            return str_FileLocation;
        }

        /// <summary>
        /// Converts a file's byte length to megabytes by dividing by 1024 twice, e.g. 1,572,864
        /// bytes gives 1.5; a missing file or other error gives 0, so WriteNetAppLog then treats
        /// the log as small.
        /// </summary>
        public Double GetFileSizeInMB(String str_FilePath)
        {
            Double dFileSizeInMB = 0.0;
            try
            {

                FileInfo oFileInfo = new FileInfo(str_FilePath);
                Int64 iFileSIze = oFileInfo.Length;
                // The length is converted to single precision first, so very large sizes keep only
                // about seven significant digits.
                dFileSizeInMB = (Convert.ToSingle(iFileSIze) / 1024) / 1024;
            }
            catch (Exception ex)
            {

            }

            return dFileSizeInMB;

        }

        /// <summary>
        /// Converts a hexadecimal string to octal in 6-digit groups from the right: 6 hex digits
        /// are 24 bits, exactly 8 octal digits, so groups convert independently and join. Example
        /// "1FFFFFF": the low group "FFFFFF" gives "77777777" and the leading "1" gives "1", so the
        /// result is "177777777". Empty input yields ""; an invalid digit throws, the catch logs
        /// it, and the groups converted so far are returned.
        /// </summary>
        public String HexaDecimalToOctal(String str_HexaValue)
        {

            // Entry and exit are logged on every call, so each conversion writes at least two
            // lines to ErrorLogs.txt.
            WriteNetAppLog("Enter  HexaDecimalToOctal   ");

            String str_OctalValue = "";
            try
            {
                for (int i = str_HexaValue.Length; i > 0; i -= 6)
                {
                    String str_SmallVal;
                    // i drops below 6 only for the leftmost, shorter group, whose length is Length
                    // % 6; when the length is a multiple of 6 every group takes the else branch.
                    if (i < 6)
                    {
                        str_SmallVal = str_HexaValue.Substring(0, (str_HexaValue.Length % 6));
                    }
                    else
                    {
                        str_SmallVal = str_HexaValue.Substring(i - 6, 6);
                    }
                    // Groups with digits to their left are padded to 8 octal digits so inner zeros
                    // survive: hex "1000000" gives low group "000000", which becomes "0" padded to
                    // "00000000", and the result "100000000"; the leftmost group stays unpadded so
                    // no leading zeros appear.
                    str_OctalValue = Convert.ToString(Convert.ToInt32(str_SmallVal, 16), 8).PadLeft(i > 6 ? 8 : 0, '0') + str_OctalValue;
                }
            }
            catch (Exception ex)
            {
                WriteNetAppLog("Catch  HexaDecimalToOctal   Error -> " + ex.Message);


            }
            WriteNetAppLog("Exit  HexaDecimalToOctal   ");
            return str_OctalValue;
        }


       
    }
}
