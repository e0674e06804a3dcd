/*
 * Reads, stores and reloads security snapshots of files and folders, and formats permission text
 * for display. GetCurrentPermission reads a path's owner, timestamps and access rules into a
 * CSecurityDetail. bWriteSecurityDetailInFile flattens such a snapshot into a '#'-separated record
 * bracketed by "#LEP#" and appends it to the file named by m_str_SecurityDetailFilePath.
 * ReadSecuityDetailFromFolder splits those records apart again and inserts or updates each one in
 * a SQL table through ObjSqlDataBase. ReadEventDetailFromFolder splits event records the same way
 * and fills their old-security field from that table. GetNewFileLocation picks a numbered file
 * name that does not exist yet, using the shared counter m_iFolder, and most methods log failures
 * through m_ObjCommonTasks rather than throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text.RegularExpressions;
using System.Security.AccessControl;
using System.Security.Principal;
using System.IO.Compression;
using System.Data.SqlClient;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Threading;
using System.Net.Sockets;

namespace LogReader
{
    public partial class CLogReader : IDisposable
    {
        /// <summary>
        /// Builds display text for a security or property change from two '#'-separated permission
        /// strings. It returns "" when the operation name contains neither "Security" nor
        /// "Property", and also when any step throws, because the catch below discards the
        /// exception silently.
        /// </summary>
        public string GetCustomizedPermissionDetail(string str_opration, string str_OldPermission, string str_NewPermission)
        {
            string str_Result = "";
            try
            {
                if (str_opration.Contains("Security") || str_opration.Contains("Property"))
                {
                    // Old segments are joined with a newline after each one, and empty pieces from
                    // leading, trailing or doubled '#' are skipped. For example, "#A#B#" becomes
                    // "A", newline, "B", newline.
                    string[] strArOld = str_OldPermission.Split(new char[] { '#' });
                    str_OldPermission = "";
                    for (int i = 0; i < strArOld.Count(); i++)
                    {
                        if (strArOld[i] != "")
                        {
                            str_OldPermission = str_OldPermission + strArOld[i] + Environment.NewLine;
                        }
                    }
                    // New segments are trimmed, and each is followed by a newline and four tabs so
                    // that they line up under the header lines built further down.
                    string[] strArNew = str_NewPermission.Split(new char[] { '#' });
                    str_NewPermission = "";
                    for (int i = 0; i < strArNew.Count(); i++)
                    {
                        if (strArNew[i] != "")
                        {
                            str_NewPermission = str_NewPermission + strArNew[i].Trim() + "\r\n\t\t\t\t";
                        }
                    }
                    // An empty old value means there was nothing before, so the second raw piece,
                    // strArNew[1], is treated as the permission value and moved under a
                    // "Permission(s) changed to" header, and the rest is labelled Owner. Input
                    // with no '#' has only one piece, so strArNew[1] throws and the method returns
                    // "".
                    if (str_OldPermission == "")
                    {
                        string strValue = strArNew[1].Trim();
                        // Only removes an occurrence of the value that follows a segment
                        // separator. A copy at the very start of the string has no separator in
                        // front of it and stays as it is.
                        str_NewPermission = str_NewPermission.Replace("\r\n\t\t\t\t" + strValue, "\r\n");
                        str_NewPermission = "\r\n\r\n\t\t\t\tPermission(s) changed to :- \r\n\t\t\t\t" + strValue.Trim() + "\r\n\t\t\t\tOwner :- " + str_NewPermission;
                    }
                    // The owner test comes first, so owner changes get From/To lines and never
                    // reach the rights renaming in the final branch.
                    if (str_opration.Contains("Security Change (Owner)"))
                    {
                        str_Result = Environment.NewLine + "\r\n\t\t\t\tFrom :- " + str_OldPermission.Trim() + "\r\n\t\t\t\tTo :- " + str_NewPermission.Trim();
                    }
                    else if (str_opration.Contains("Property Modified"))
                    {
                        // Property changes relabel the "File Attributes" text on each side, so the
                        // two lines read as old and new attribute lists.
                        str_OldPermission = str_OldPermission.Replace("File Attributes", "Old attribute(s)");
                        str_NewPermission = str_NewPermission.Replace("File Attributes", "New attribute(s)");
                        str_Result = Environment.NewLine + "\r\n\t\t\t\t" + str_OldPermission.Trim() + "\r\n\t\t\t\t" + str_NewPermission.Trim();
                    }
                    else
                    {
                        // For other security changes only the new permissions are shown, and
                        // FileSystemRights names are split into separate words.
                        str_Result = str_NewPermission;
                        str_Result = str_Result.Replace("ReadData", "Read Data")
                                                .Replace("CreateFiles", "Create Files")
                                                .Replace("AppendData", "Append Data")
                                                .Replace("ReadExtendedAttributes", "Read Extended Attributes")
                                                .Replace("WriteExtendedAttributes", "Write Extended Attributes")
                                                .Replace("ExecuteFile", "Execute File")
                                                .Replace("DeleteSubdirectoriesAndFiles", "Delete Subdirectories And Files")
                                                .Replace("ReadAttributes", "Read Attributes")
                                                .Replace("WriteAttributes", "Write Attributes")
                                                .Replace("ReadPermissions", "Read Permissions")
                                                .Replace("ReadAndExecute", "Read And Execute")
                                                .Replace("ChangePermissions", "Change Permissions")
                                                .Replace("TakeOwnership", "Take Ownership")
                                                .Replace("FullControl", "Full Control");
                        // This second pass runs on names that already contain spaces and adds the
                        // folder meaning of each right that files and folders share. For example,
                        // "ExecuteFile" becomes "Execute File" and then "Traverse folder / Execute
                        // File".
                        str_Result = str_Result.Replace("Execute File", "Traverse folder / Execute File")
                                               .Replace("Read Data", "List folder / Read Data")
                                               .Replace("Create Files", "Create Files / Write Data")
                                               .Replace("Append Data", "Create folders / Append Data");
                    }
                }
            }
            catch (Exception ex)
            {

            }
            return str_Result;
        }

        #region Write in File

        /// <summary>
        /// Serializes one CPermissionDetail into a single record, appends it to the current
        /// security file, and then moves that path on to a new name. It returns true only when
        /// every step completes. ReadSecuityDetailFromFolder parses exactly this layout, so fields
        /// must stay in the same order in both methods, and no value may contain '#', because the
        /// reader splits on it.
        /// </summary>
        private bool bWriteSecurityDetailInFile(CPermissionDetail ObjCPermissionDetail)
        {
            bool bResult = false;
            try
            {
                // The header is
                // "#LEP#folder#path#insert##SecurityDetail#created#accessed#modified#owner#".
                // Values use their default ToString form, so the reader has to parse the dates
                // back in the same culture.
                string str_Result = "#LEP#" + ObjCPermissionDetail.bIsFolder + "#" + ObjCPermissionDetail.FileOrFolderPath + "#" + ObjCPermissionDetail.bIsSecurityInsert +
                                     "##SecurityDetail#" + ObjCPermissionDetail.ObjSecurityDetail.CreationDateTime + "#" + ObjCPermissionDetail.ObjSecurityDetail.LastAccessDateTime
                                      + "#" + ObjCPermissionDetail.ObjSecurityDetail.LastModifiedDateTime + "#" + ObjCPermissionDetail.ObjSecurityDetail.Owner + "#";
                // Each rule adds a block of the form
                // "#UserPermDetail#type#attributes#rights##UserDetail#identity#inheritance#inherited#propagation#UserDetail#UserPermDetail#".
                // The reader splits on "#UserPermDetail#" and then on "UserDetail" to take it
                // apart.
                for (int i = 0; i < ObjCPermissionDetail.ObjSecurityDetail.pUserPermDetail.Count; i++)
                {
                    str_Result = str_Result + "#UserPermDetail#" + ObjCPermissionDetail.ObjSecurityDetail.pUserPermDetail[i].AccessControlType + "#" + ObjCPermissionDetail.ObjSecurityDetail.pUserPermDetail[i].FileAttributes
                                 + "#" + ObjCPermissionDetail.ObjSecurityDetail.pUserPermDetail[i].PermissionDetail
                                                + "##UserDetail#" + ObjCPermissionDetail.ObjSecurityDetail.pUserPermDetail[i].UserDetail.IdentityReference
                                                + "#" + ObjCPermissionDetail.ObjSecurityDetail.pUserPermDetail[i].UserDetail.InheritanceFlags + "#" + ObjCPermissionDetail.ObjSecurityDetail.pUserPermDetail[i].UserDetail.IsInherited
                                                + "#" + ObjCPermissionDetail.ObjSecurityDetail.pUserPermDetail[i].UserDetail.PropagationFlags +
                                                "#UserDetail#UserPermDetail#";
                }

                // The closing "#SecurityDetail##LEP#" ends the record. The reader removes a saved
                // record by matching the "#LEP#" on each side of it.
                str_Result = str_Result + "#SecurityDetail##LEP#";
                // Makes sure an EventDetail folder exists under DllCurrentPath before anything is
                // written.
                if (!Directory.Exists(m_FileServerInfo.DllCurrentPath + "\\EventDetail"))
                {
                    Directory.CreateDirectory(m_FileServerInfo.DllCurrentPath + "\\EventDetail\\");
                }
                if (!File.Exists(m_str_SecurityDetailFilePath))
                {
                    File.AppendAllText(m_str_SecurityDetailFilePath, "");
                }
                // Echoes the record to any attached trace listeners.
                Trace.WriteLine(str_Result);
                Trace.WriteLine("");
                File.AppendAllText(m_str_SecurityDetailFilePath, str_Result);
                m_iWriteSecrityEvents++;
                // The file just written now exists, so GetNewFileLocation moves on to a free
                // numbered name. As a result the next record goes to a new file rather than being
                // appended here.
                m_str_SecurityDetailFilePath = GetNewFileLocation(m_str_SecurityDetailFilePath);
                m_iWriteSecrityEvents = 0;
                bResult = true;
            }
            catch (Exception ex)
            {
                // The error is logged with the server name, and the method returns false.
                m_ObjCommonTasks.WriteNetAppLog("Catch  bWriteSecurityDetailInFile  Error -> " + ex.Message, m_FileServerInfo.FileServerIPOrName, OperatingSystem.NetApp, m_FileServerInfo.str_ErrorFilePath);
            }
            return bResult;
        }

        #endregion Write in File

        #region Read Event

        /// <summary>
        /// Splits an event file on "#LEP#" and adds each record's '#'-separated fields to
        /// lstResult. When the security connection is open and more than ten fields have gathered,
        /// it fills field 10 from the stored old security and then starts a new list. The method
        /// returns whatever fields remain, and an empty list when the file is missing.
        /// </summary>
        public List<string> ReadEventDetailFromFolder(string str_EventFilePath)
        {
            List<string> lstResult = new List<string>();
            try
            {
                if (File.Exists(str_EventFilePath))
                {
                    string str_LogDetail = File.ReadAllText(str_EventFilePath);
                    // "#LEP#" contains no regex metacharacters, so Regex.Split treats it as a
                    // literal. The pieces before the first marker and after the last one are
                    // normally empty.
                    string[] strArLogDetail = Regex.Split(str_LogDetail, "#LEP#");
                    for (int i = 0; i < strArLogDetail.Count(); i++)
                    {
                        CEventDetail ObjEventDetail = new CEventDetail();
                        string[] strAr = Regex.Split(strArLogDetail[i], "#");
                        for (int j = 0; j < strAr.Count(); j++)
                        {
                            // Fields keep adding up across records until the list is replaced
                            // below. With a null or closed connection, the result therefore holds
                            // the fields of every record in order.
                            lstResult.Add(strAr[j]);
                        }
                        if (m_SecuritySqlConnection != null)
                        {
                            // Field layout used here: index 4 is the path, 5 the event name, 10
                            // the old security, and 11 is the value passed to the table update.
                            if (m_SecuritySqlConnection.State.ToString() == "Open" && lstResult.Count > 10)
                            {
                                if (lstResult[5].Contains("Security Change"))
                                {
                                    // The table lookup is keyed by the path plus the file's
                                    // current creation time, written as a string.
                                    // ReadSecuityDetailFromFolder stores rows under the same key.
                                    FileInfo ObjFileInfo = new FileInfo(lstResult[4]);
                                    string str_PermissionDetail = "";
                                    str_PermissionDetail = ObjSqlDataBase.GetSecurityDetail(m_SecuritySqlConnection, "netapp_old_security_detail", lstResult[4], ObjFileInfo.CreationTime.ToString());
                                    // Field 10 is overwritten even when the lookup returns "", so
                                    // a missing row clears the old-security value.
                                    lstResult[10] = str_PermissionDetail;
                                    if (str_PermissionDetail != "")
                                    {
                                        // Only an existing row is refreshed, using field 11 and
                                        // the file's current creation and last-access times.
                                        ObjSqlDataBase.UpdateSecurityDetailInTable(m_SecuritySqlConnection, "netapp_old_security_detail", lstResult[11], lstResult[4], ObjFileInfo.CreationTime.ToString(), ObjFileInfo.LastAccessTime.ToString());
                                    }
                                }
                                // A new list makes the next record's fields start again at index
                                // 0, so the fixed indexes above still apply to it.
                                lstResult = new List<string>();
                                str_LogDetail = str_LogDetail.Replace(strArLogDetail[i], "");
                            }
                        }
                        // The file is deleted once the final piece splits into fewer than ten
                        // fields. That final piece is normally the empty text after the closing
                        // "#LEP#", which gives one field, so a normally ended file is deleted
                        // after one pass whatever the table calls returned.
                        if (i == strArLogDetail.Count() - 1 && strAr.Count() < 10)
                        {
                            File.Delete(str_EventFilePath);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception stops the loop. The fields gathered so far are still returned.
                m_ObjCommonTasks.WriteNetAppLog("Catch  ReadEventDetailFromFolder  Error -> " + ex.Message, m_FileServerInfo.FileServerIPOrName, OperatingSystem.NetApp, m_FileServerInfo.str_ErrorFilePath);
            }
            return lstResult;
        }

        #endregion Read Event

        #region Read Security

        /// <summary>
        /// Parses each record written by bWriteSecurityDetailInFile back into a CPermissionDetail
        /// and saves it to the table. A row is inserted when none matches the path and creation
        /// time, and updated otherwise. Saved records are cut from the text; the file is then
        /// deleted when nothing is left, or rewritten with the rest. The returned list stays empty,
        /// so the results are the file and table changes.
        /// </summary>
        public List<string> ReadSecuityDetailFromFolder(string str_SecurityDetailFilePath)
        {
            List<string> lstResult = new List<string>();
            try
            {
                if (File.Exists(str_SecurityDetailFilePath))
                {
                    string str_SecurityDetail = File.ReadAllText(str_SecurityDetailFilePath);
                    // The text as first read is kept so the end of the method can tell whether any
                    // record was removed.
                    string strReadSecurityDetail = str_SecurityDetail;
                    string[] strArLogDetail = Regex.Split(str_SecurityDetail, "#LEP#");

                    for (int i = 0; i < strArLogDetail.Count(); i++)
                    {
                        CPermissionDetail Objweb = new CPermissionDetail();
                        // Part 0 holds "folder#path#insert#", and part 1 holds the timestamps,
                        // owner and rule blocks. Pieces without "#SecurityDetail#", such as the
                        // empty ones around "#LEP#" markers, give one part and are skipped with
                        // bResult left false.
                        string[] strArBaseDetail = Regex.Split(strArLogDetail[i], "#SecurityDetail#");
                        bool bResult = false;
                        if (strArBaseDetail.Count() > 1)
                        {
                            CSecurityDetail ObjCSecurityDetail1 = new CSecurityDetail();
                            string[] strArPath = Regex.Split(strArBaseDetail[0].Trim('#'), "#");
                            Objweb.bIsFolder = Boolean.Parse(strArPath[0]);
                            Objweb.FileOrFolderPath = strArPath[1];
                            Objweb.bIsSecurityInsert = Boolean.Parse(strArPath[2]);
                            // Piece 0 holds "created#accessed#modified#owner#", and each later
                            // piece holds one rule block. Empty pieces between adjacent blocks are
                            // dropped by the check on "UserDetail" below.
                            string[] strArUserDetail = Regex.Split(strArBaseDetail[1], "#UserPermDetail#");

                            string[] strArSecurityDetail = Regex.Split(strArUserDetail[0].Trim('#'), "#");
                            ObjCSecurityDetail1.bIsFolder = Boolean.Parse(strArPath[0]);
                            // DateTime.Parse reads values that DateTime.ToString wrote. A value it
                            // cannot parse throws to the outer catch, and processing of the rest
                            // of the file stops there.
                            ObjCSecurityDetail1.CreationDateTime = DateTime.Parse(strArSecurityDetail[0]);
                            ObjCSecurityDetail1.LastAccessDateTime = DateTime.Parse(strArSecurityDetail[1]);
                            ObjCSecurityDetail1.LastModifiedDateTime = DateTime.Parse(strArSecurityDetail[2]);
                            ObjCSecurityDetail1.Owner = strArSecurityDetail[3];
                            List<CUserPermDetail> ObjlstUserPermDetail = new List<CUserPermDetail>();
                            for (int j = 1, iEnd = strArUserDetail.Count(); j < iEnd; j++)
                            {
                                CUserPermDetail ObjCUserPermDetail = new CUserPermDetail();
                                // Splitting on "UserDetail" gives "type#attributes#rights##" and
                                // "#identity#inheritance#inherited#propagation#", plus an empty
                                // tail. Each half is trimmed of '#' before its fields are split
                                // out.
                                string[] strArduser = Regex.Split(strArUserDetail[j], "UserDetail");
                                if (strArduser.Count() > 1)
                                {

                                    string[] strArUsdDetail = Regex.Split(strArduser[0].Trim('#'), "#");
                                    ObjCUserPermDetail.AccessControlType = strArUsdDetail[0];
                                    ObjCUserPermDetail.FileAttributes = strArUsdDetail[1];
                                    ObjCUserPermDetail.PermissionDetail = strArUsdDetail[2];

                                    CUserdetail ObjUserdetail = new CUserdetail();
                                    string[] strArUsdDetail1 = Regex.Split(strArduser[1].Trim('#'), "#");
                                    ObjUserdetail.IdentityReference = strArUsdDetail1[0];
                                    ObjUserdetail.InheritanceFlags = strArUsdDetail1[1];
                                    ObjUserdetail.IsInherited = strArUsdDetail1[2];
                                    ObjUserdetail.PropagationFlags = strArUsdDetail1[3];
                                    ObjCUserPermDetail.UserDetail = ObjUserdetail;
                                    ObjlstUserPermDetail.Add(ObjCUserPermDetail);

                                }

                            }
                            ObjCSecurityDetail1.pUserPermDetail = ObjlstUserPermDetail;
                            Objweb.ObjSecurityDetail = ObjCSecurityDetail1;
                            if (m_SecuritySqlConnection != null)
                            {
                                // A record with an empty path is never saved, so it stays in the
                                // file.
                                if (m_SecuritySqlConnection.State.ToString() == "Open" && Objweb.FileOrFolderPath != "")
                                {
                                    FileInfo ObjFileInfo = new FileInfo(Objweb.FileOrFolderPath);
                                    // The key is the path plus the current creation time as a
                                    // string, the same key ReadEventDetailFromFolder uses. The
                                    // lookup result decides between insert and update.
                                    string str_PermissionDetail = ObjSqlDataBase.GetSecurityDetail(m_SecuritySqlConnection, "netapp_old_security_detail", Objweb.FileOrFolderPath, ObjFileInfo.CreationTime.ToString());
                                    if (str_PermissionDetail == "")
                                    {
                                        bResult = ObjSqlDataBase.InsertSecurityDetailInTable(m_SecuritySqlConnection, "netapp_old_security_detail", Objweb);
                                    }
                                    else
                                    {
                                        bResult = ObjSqlDataBase.UpdateSecurityDetailInTable(m_SecuritySqlConnection, "netapp_old_security_detail", Objweb);
                                    }
                                }
                            }
                        }
                        if (bResult)
                        {
                            // The pattern only matches a record with "#LEP#" on both sides, the
                            // way a single write produces it.
                            str_SecurityDetail = str_SecurityDetail.Replace("#LEP#" + strArLogDetail[i] + "#LEP#", "");
                            if (str_SecurityDetail == "")
                            {
                                // Once every record has been saved, the text is empty and the file
                                // is deleted. The check below then skips the rewrite.
                                File.Delete(str_SecurityDetailFilePath);
                            }
                        }
                    }
                    // The file is rewritten only when some records were saved and others remain.
                    // When nothing was saved, the file is left untouched.
                    if (str_SecurityDetail != "" && str_SecurityDetail != strReadSecurityDetail)
                    {
                        File.WriteAllText(str_SecurityDetailFilePath, str_SecurityDetail);
                    }
                }
            }
            catch (Exception ex)
            {
                m_ObjCommonTasks.WriteNetAppLog("Catch  ReadSecuityDetailFromFolder  Error ->  " + ex.Message, m_FileServerInfo.FileServerIPOrName, OperatingSystem.NetApp, m_FileServerInfo.str_ErrorFilePath);
            }
            return lstResult;
        }

        #endregion Read Security

        #region GetValidEventDetail

        /// <summary>
        /// Flattens a CEventDetail into a 12-entry row: time without quotes, user, file name, old
        /// path, new path, display event type, status, process, Where, event type with path, old
        /// security and new security. As a side effect, it sets objEventDetail.str_EventName twice
        /// and leaves the longer text in it.
        /// </summary>
        List<string> GetListFromEventObject(CEventDetail objEventDetail, string strEventName)
        {
            List<string> lstResult = new List<string>();
            try
            {
                lstResult.Add(objEventDetail.dateTime.Replace("'", ""));
                lstResult.Add(objEventDetail.UserName);
                // "FRE" and "RE" events take the file name from the old path, and all others from
                // the new path. For example, the last '\' segment of "\\srv\share\a.txt" is
                // "a.txt".
                if (strEventName == "FRE" || strEventName == "RE")
                {
                    lstResult.Add(objEventDetail.OldPath.Split(new char[] { '\\' }).Last());
                }
                else
                {
                    lstResult.Add(objEventDetail.NewPath.Split(new char[] { '\\' }).Last());
                }
                lstResult.Add(objEventDetail.OldPath);
                lstResult.Add(objEventDetail.NewPath);

                // The display event type is stored on the object and added to the row in one step.
                lstResult.Add(objEventDetail.str_EventName = GetEventTypeforShow(objEventDetail.bIsDir, strEventName));

                lstResult.Add(objEventDetail.Status);
                lstResult.Add(objEventDetail.ProcessName);
                lstResult.Add(objEventDetail.Where);
                // Extends the stored name with "  :-  " and the new path, so this entry reads, for
                // example, "type  :-  \\srv\share\a.txt".
                lstResult.Add(objEventDetail.str_EventName = objEventDetail.str_EventName + "  :-  " + objEventDetail.NewPath);
                lstResult.Add(objEventDetail.OldSecurity);
                lstResult.Add(objEventDetail.NewSecurity);
            }
            catch (Exception ex)
            {
                m_ObjCommonTasks.WriteNetAppLog("Catch  GetListFromEventObject   Error -> ", m_FileServerInfo.FileServerIPOrName, OperatingSystem.NetApp, m_FileServerInfo.str_ErrorFilePath);
            }
            return lstResult;
        }

        /// <summary>
        /// Returns true when both events agree on folder flag, old path, process, status and user.
        /// New path, time and security values are not compared. A null argument throws inside the
        /// try, and the method then returns false.
        /// </summary>
        private bool CompareEventValues(CEventDetail objLastEventDetail, CEventDetail objEventDetail)
        {
            bool bResult = false;
            try
            {
                if (objLastEventDetail.bIsDir == objEventDetail.bIsDir &&
                    objLastEventDetail.OldPath == objEventDetail.OldPath &&
                    objLastEventDetail.ProcessName == objEventDetail.ProcessName &&
                    objLastEventDetail.Status == objEventDetail.Status &&
                    objLastEventDetail.UserName == objEventDetail.UserName)
                {
                    bResult = true;
                }
            }
            catch (Exception ex)
            {
                m_ObjCommonTasks.WriteNetAppLog("Catch  CompareEventValues  Error ->  " + ex.Message, m_FileServerInfo.FileServerIPOrName, OperatingSystem.NetApp, m_FileServerInfo.str_ErrorFilePath);
            }
            return bResult;
        }

        #endregion GetValidEventDetail

        #region Decompress Log File

        /// <summary>
        /// Decompresses a gzip file into a new destination file, one byte at a time, and returns
        /// true only if the whole stream was copied. File.Create replaces any destination file that
        /// already exists.
        /// </summary>
        private bool DecompressLogFile(string str_SourceFilePath, string str_DestinationFilePath)
        {
            bool bResult = false;
            try
            {
                FileStream sourceFile = File.OpenRead(str_SourceFilePath);
                FileStream destFile = File.Create(str_DestinationFilePath);

                GZipStream zipStream = new GZipStream(sourceFile, CompressionMode.Decompress);
                int theByte;
                // ReadByte returns -1 at the end of the stream, which ends the copy.
                while ((theByte = zipStream.ReadByte()) != -1)
                {
                    destFile.WriteByte((byte)theByte);
                }
                // Closing the GZipStream also closes sourceFile, its underlying stream. destFile
                // has to be closed separately so that its data is written out.
                zipStream.Close();
                sourceFile.Close();
                destFile.Close();
                bResult = true;
            }
            catch (Exception ex)
            {
                m_ObjCommonTasks.WriteNetAppLog("Catch  DecompressLogFile   " + ex.Message, "", OperatingSystem.NetApp, "");
            }
            return bResult;
        }

        #endregion Decompress Log File

        #region Get Dynamic Number

        /// <summary>
        /// Returns the given path unchanged when no file exists there. Otherwise it builds a
        /// numbered name from m_iFolder, raises the counter, and calls itself until a free name is
        /// found, so numbering continues across calls. For example, with "C:\d\sec.txt" taken and
        /// m_iFolder 1, the result is "C:\d\sec_1.txt". If that is taken too, "1" is found inside
        /// "sec_1" and the result is "C:\d\sec_2.txt".
        /// </summary>
        public string GetNewFileLocation(string str_FileLocation)
        {
            try
            {
                if (File.Exists(str_FileLocation))
                {
                    string str_RequiredFileName = new FileInfo(str_FileLocation).Name;
                    string str_RequiredFileExtention = new FileInfo(str_FileLocation).Extension;

                    string strFileNameWithOutExt = str_RequiredFileName.Replace(str_RequiredFileExtention, "");

                    // Only strips the name when it appears after the first character of the path.
                    // The index is then used to cut the file name off, leaving the folder part.
                    int iFileNameIndex = str_FileLocation.LastIndexOf(strFileNameWithOutExt);
                    if (iFileNameIndex > 0)
                    {

                        int iLength = strFileNameWithOutExt.Length;
                        // Removes the base name plus four characters, which covers a dot and a
                        // three-letter extension such as ".txt".
                        str_FileLocation = str_FileLocation.Remove(iFileNameIndex, iLength + 4);
                    }
                    // The last number used is m_iFolder - 1. If that number is found in the base
                    // name, the name is cut there and the new number is appended; otherwise "_"
                    // and the number are appended.
                    string str_FolderNumber = (m_iFolder - 1).ToString();
                    int iFolderNumberIndex = strFileNameWithOutExt.IndexOf(str_FolderNumber);
                    // A match at position 0 counts as not found, so a name that starts with the
                    // number takes the "_" branch.
                    if (iFolderNumberIndex > 0)
                    {
                        string strOriginalWord = strFileNameWithOutExt.Remove(iFolderNumberIndex);
                        str_FileLocation = str_FileLocation + strOriginalWord + m_iFolder + str_RequiredFileExtention;
                    }
                    else
                    {
                        str_FileLocation = str_FileLocation + strFileNameWithOutExt + "_" + m_iFolder + str_RequiredFileExtention;
                    }
                    m_iFolder++;
                    // The recursion stops at the first path with no file. On an exception, the
                    // path as changed so far is logged and returned.
                    str_FileLocation = GetNewFileLocation(str_FileLocation);
                }
            }
            catch (Exception ex)
            {
                m_ObjCommonTasks.WriteNetAppLog("Catch  GetNewFileLocation   " + ex.Message, "", OperatingSystem.NetApp, "");
            }
            return str_FileLocation;
        }

        #endregion Get Dynamic Number

        #region Get Permission

        /// <summary>
        /// Builds a CSecurityDetail for a path: its owner, and one entry for each access rule,
        /// holding rights names, identity, flags and file attributes. Timestamps are set only when
        /// some rule has rights. If the path does not exist as the requested kind, an empty
        /// CSecurityDetail is returned. Errors are logged, and whatever was filled in so far is
        /// returned.
        /// </summary>
        private CSecurityDetail GetCurrentPermission(string str_FilePath, bool bIsFolder)
        {
            CSecurityDetail ObjCSecurityDetail = new CSecurityDetail();
            try
            {
                List<CUserPermDetail> objlstUserDetail = new List<CUserPermDetail>();
                try
                {
                    bool bFileOrFolderExits = false;
                    if (bIsFolder)
                    {
                        if (Directory.Exists(str_FilePath))
                        {
                            bFileOrFolderExits = true;
                        }
                    }
                    else
                    {
                        if (File.Exists(str_FilePath))
                        {
                            bFileOrFolderExits = true;
                        }
                    }

                    if (bFileOrFolderExits)
                    {
                        FileInfo ObjFileInfo = new FileInfo(str_FilePath);
                        DirectoryInfo dInfo = new DirectoryInfo(str_FilePath);
                        DirectorySecurity dSecurity = dInfo.GetAccessControl();
                        // The two true arguments include both explicit and inherited rules.
                        // Identities are resolved to account names rather than SIDs.
                        AuthorizationRuleCollection rules = dSecurity.GetAccessRules(true, true, typeof(NTAccount));
                        try
                        {
                            // If the owner cannot be turned into an account name, the fallback
                            // reads the owner through File.GetAccessControl as a SID string
                            // instead.
                            ObjCSecurityDetail.Owner = dSecurity.GetOwner(typeof(NTAccount)).ToString();
                        }
                        catch (Exception ex1)
                        {
                            m_ObjCommonTasks.WriteNetAppLog("Catch 1  GetCurrentPermission" + ex1.Message, m_FileServerInfo.FileServerIPOrName, OperatingSystem.NetApp, m_FileServerInfo.str_ErrorFilePath);
                            FileSecurity fSecurity = File.GetAccessControl(str_FilePath);
                            IdentityReference iIdentityReference = fSecurity.GetOwner(typeof(SecurityIdentifier));
                            ObjCSecurityDetail.Owner = iIdentityReference.ToString();
                        }

                        // No rules means nobody has been granted access. One placeholder entry
                        // with a message and a null UserDetail is stored, and timestamps stay at
                        // their defaults because the loop below does not run.
                        if (rules.Count == 0)
                        {
                            CUserPermDetail ObjCUserPermDetail = new CUserPermDetail();
                            ObjCUserPermDetail.UserDetail = null;
                            ObjCUserPermDetail.PermissionDetail = "No groups or users have permission to access this object. However, the owner of this object can assign permissions.";
                            ObjCUserPermDetail.AccessControlType = "";
                            ObjCUserPermDetail.FileAttributes = ObjFileInfo.Attributes.ToString();
                            objlstUserDetail.Add(ObjCUserPermDetail);
                            ObjCSecurityDetail.pUserPermDetail = objlstUserDetail;
                        }
                        foreach (AuthorizationRule rule in rules)
                        {
                            {
                                CUserPermDetail ObjCUserPermDetail = new CUserPermDetail();
                                FileSystemAccessRule fRule = rule as FileSystemAccessRule;
                                List<string> strlstPermission = new List<string>();
                                // Each FileSystemRights value whose bits are all present is
                                // listed, including composite values such as Read or Modify, so a
                                // FullControl rule lists every name. Several members share a value
                                // and so print the same name; the Contains check keeps each name
                                // once.
                                foreach (FileSystemRights r in Enum.GetValues(typeof(FileSystemRights)))
                                {
                                    if (fRule.FileSystemRights.HasFlag(r) && !strlstPermission.Contains(r.ToString()))
                                    {
                                        strlstPermission.Add(r.ToString());
                                    }
                                }

                                if (strlstPermission.Count() != 0)
                                {
                                    ObjCUserPermDetail = new CUserPermDetail();
                                    CUserdetail ObjUserdetail = new CUserdetail();
                                    ObjUserdetail.IdentityReference = rule.IdentityReference.ToString();
                                    ObjUserdetail.InheritanceFlags = rule.InheritanceFlags.ToString();
                                    ObjUserdetail.IsInherited = rule.IsInherited.ToString();
                                    ObjUserdetail.PropagationFlags = rule.PropagationFlags.ToString();
                                    ObjCUserPermDetail.UserDetail = ObjUserdetail;
                                    ObjCUserPermDetail.UserDetail = ObjUserdetail;
                                    foreach (string tr in strlstPermission)
                                    {
                                        // Builds text such as "ReadData | Synchronize | ", with a
                                        // trailing separator. Adding to the initial null gives the
                                        // same result as starting from an empty string.
                                        ObjCUserPermDetail.PermissionDetail = ObjCUserPermDetail.PermissionDetail + tr + " | ";
                                    }
                                    ObjCUserPermDetail.AccessControlType = fRule.AccessControlType.ToString();
                                    ObjCUserPermDetail.FileAttributes = ObjFileInfo.Attributes.ToString();

                                    ObjCSecurityDetail.LastAccessDateTime = ObjFileInfo.LastAccessTime;
                                    ObjCSecurityDetail.LastModifiedDateTime = ObjFileInfo.LastWriteTime;
                                    ObjCSecurityDetail.CreationDateTime = ObjFileInfo.CreationTime;
                                    ObjCSecurityDetail.bIsFolder = bIsFolder;
                                    // Any earlier entry with the same access type, attributes and
                                    // identity is removed before the new one is added. This keeps
                                    // only the last rule for each identity and access type.
                                    var res = objlstUserDetail.Where(item => item.AccessControlType == ObjCUserPermDetail.AccessControlType && item.FileAttributes == ObjCUserPermDetail.FileAttributes && item.UserDetail.IdentityReference == ObjCUserPermDetail.UserDetail.IdentityReference);
                                    if (res != null && res.Count() > 0)
                                    {
                                        CUserPermDetail tObjCUserPermDetail = res.First();
                                        objlstUserDetail.Remove(tObjCUserPermDetail);
                                    }
                                    objlstUserDetail.Add(ObjCUserPermDetail);
                                    ObjCSecurityDetail.pUserPermDetail = objlstUserDetail;
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    m_ObjCommonTasks.WriteNetAppLog("Catch 2  GetCurrentPermission" + ex.Message, m_FileServerInfo.FileServerIPOrName, OperatingSystem.NetApp, m_FileServerInfo.str_ErrorFilePath);
                    int e1 = Marshal.GetLastWin32Error();
                }
            }
            catch (Exception ex)
            {
                m_ObjCommonTasks.WriteNetAppLog("Catch 3  GetCurrentPermission" + ex.Message, m_FileServerInfo.FileServerIPOrName, OperatingSystem.NetApp, m_FileServerInfo.str_ErrorFilePath);
            }
            return ObjCSecurityDetail;
        }

        #endregion Get Permission
    }
}
