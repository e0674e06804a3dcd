/*
 * Turns raw NetApp audit events into short action codes, adds security details to them, and
 * renders those codes as display or rule-file labels. MakeNetAppEventsName rewrites EventName in
 * place from the raw name plus the Attribute and DesiserAttribute strings. InsertFiltredData then
 * works on those codes: it splits Rename Object into rename or move, reads current permissions
 * from disk, and keeps a per-path baseline in the netapp_old_security_detail table so the previous
 * security can be reported as OldPermission. FillEventDetail copies the finished raw event into a
 * CEventDetail, and the two GetEventType methods decode a stored code, with optional leading "!"
 * and "F" markers, into text. Each method logs its own exceptions through m_ObjCommonTasks instead
 * of throwing, and calls GC.Collect on its main exit path.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;

namespace LogReader
{
    public partial class CLogReader : IDisposable
    {
        #region NetApp Events Name

        /// <summary>
        /// This function make name of events as per NetApp log.
        /// </summary>
        private void MakeNetAppEventsName(CRawEventDetail ObjRawEventDetail)
        {
            // The mapping is an ordered else-if chain, so the first matching branch wins and later
            // branches only see events the earlier ones rejected. An event that matches nothing
            // keeps its raw NetApp name. If HandleID or ItemName is null when an EndsWith branch
            // is tested, the NullReferenceException is caught below and EventName stays as it was.
            try
            {
                // Every attribute test is exact string equality, including the trailing "; ". A
                // flag list in another order or without the final space matches no branch. Rename
                // Object is skipped for both item types and is classified later from its paths.
                // For "Create; Open a non-directory; " the create branches need either
                // iNetAppVersion above 6 with HandleID ending "000", or ItemName ending ".zip".
                // For example, with version 6, ItemName "a.txt" and Result "Denied", both create
                // branches fail and the later denied branch yields MD. A denied ".zip" create is
                // still CR, because the create branch comes first.
                if (ObjRawEventDetail.ItemType == "File" && ObjRawEventDetail.EventName != "Rename Object")
                {
                    // Open Object reads become RD only for the listed DesiserAttribute sets, and
                    // the first of these also needs Attribute "Open a non-directory; ". "Read
                    // Object" becomes RU, a separate code from RD. An Open Object asking for "Read
                    // Attributes; Delete; " fails all read tests and reaches the delete branches,
                    // and the null-Attribute delete form also needs Result "Denied". For Set
                    // Object Attributes, the choice between OS and MS comes from the
                    // str_OwnerChange field, not from this event's own attributes, so it depends
                    // on whatever value that field holds at call time.
                    if (ObjRawEventDetail.EventName == "Open Object" && ObjRawEventDetail.Attribute == "Open a non-directory; " &&
                        (ObjRawEventDetail.DesiserAttribute == "Read Data; List Directory; Read Extended Attributes; Read Attributes; Read ACL; Synchronize; " ||
                            ObjRawEventDetail.DesiserAttribute == "Read Attributes; Read ACL; System Security; " ||
                            ObjRawEventDetail.DesiserAttribute == "Read Data; List Directory; Read Extended Attributes; Read Attributes; Read ACL; "))
                    {
                        // read.
                        ObjRawEventDetail.EventName = "RD";
                    }
                    else if (ObjRawEventDetail.EventName == "Open Object" && ObjRawEventDetail.DesiserAttribute == "Read Data; List Directory; Read Attributes; Read ACL; ")
                    {
                        // read.
                        ObjRawEventDetail.EventName = "RD";
                    }
                    else if (ObjRawEventDetail.EventName == "Open Object" && ObjRawEventDetail.DesiserAttribute == "Read Data; List Directory; Read ACL; ")
                    {
                        // Read
                        ObjRawEventDetail.EventName = "RD";
                    }
                    else if (ObjRawEventDetail.EventName == "Read Object")
                    {
                        // Read
                        ObjRawEventDetail.EventName = "RU";
                    }
                    else if (ObjRawEventDetail.EventName == "Open Object" && ObjRawEventDetail.HandleID.EndsWith("000") &&
                        (ObjRawEventDetail.Attribute == "Set Attributes; Create; Fail if exists; Open a non-directory; " ||
                        ObjRawEventDetail.Attribute == "Set Attributes; Create; Open a non-directory; " ||
                            ObjRawEventDetail.Attribute == "Set Attributes; Create; Fail if exists; "))
                    {
                        // Create
                        ObjRawEventDetail.EventName = "CR";
                    }
                    else if (ObjRawEventDetail.Attribute == "Create; Open a non-directory; " && m_FileServerInfo.iNetAppVersion > 6 && ObjRawEventDetail.HandleID.EndsWith("000"))
                    {
                        // Create
                        ObjRawEventDetail.EventName = "CR";
                    }
                    else if (ObjRawEventDetail.Attribute == "Create; Open a non-directory; " && ObjRawEventDetail.ItemName.EndsWith(".zip"))
                    {
                        // Create
                        ObjRawEventDetail.EventName = "CR";
                    }
                    else if (ObjRawEventDetail.EventName == "Open Object with Delete Intent" && ObjRawEventDetail.Attribute == "Set Attributes; Open a non-directory; ")
                    {
                        // Delete.
                        ObjRawEventDetail.EventName = "DE";
                    }
                    else if (ObjRawEventDetail.EventName == "Delete Object Attempt")
                    {
                        // Delete.
                        ObjRawEventDetail.EventName = "DE";
                    }
                    else if (ObjRawEventDetail.EventName == "Unlink Object")
                    {
                        // Delete.
                        ObjRawEventDetail.EventName = "DE";
                    }
                    else if (ObjRawEventDetail.EventName == "Open Object" && ObjRawEventDetail.Attribute == "Set Attributes; Open a non-directory; " && ObjRawEventDetail.DesiserAttribute == "Read Attributes; Delete; ")
                    {
                        // Delete.
                        ObjRawEventDetail.EventName = "DE";
                    }
                    else if (ObjRawEventDetail.EventName == "Open Object" && ObjRawEventDetail.Attribute == "Open a non-directory; " && ObjRawEventDetail.DesiserAttribute == "Read Attributes; Delete; ")
                    {
                        // Delete.
                        ObjRawEventDetail.EventName = "DE";
                    }
                    else if (ObjRawEventDetail.EventName == "Open Object" && ObjRawEventDetail.Attribute == null && ObjRawEventDetail.DesiserAttribute == "Read Attributes; Delete; " && ObjRawEventDetail.Result == "Denied")
                    {
                        // Delete.
                        ObjRawEventDetail.EventName = "DE";
                    }
                    else if (ObjRawEventDetail.EventName == "Write Object")
                    {
                        // Modify.
                        ObjRawEventDetail.EventName = "MD";
                    }
                    else if (ObjRawEventDetail.Attribute == "Create; Open a non-directory; " && ObjRawEventDetail.Result == "Denied")
                    {
                        // Modify
                        ObjRawEventDetail.EventName = "MD";
                    }
                    else if ((ObjRawEventDetail.Attribute == "Open a non-directory; " || ObjRawEventDetail.Attribute == "Set Attributes; Create; Open a non-directory; ") &&
                        ObjRawEventDetail.Result == "Denied" &&
                        (ObjRawEventDetail.DesiserAttribute == "Read Data; List Directory; Write Data; Add File; Append Data; Add Subdirectory; Read Extended Attributes; Write Extended Attributes; Read Attributes; Write Attributes; Read ACL; " ||
                            ObjRawEventDetail.DesiserAttribute == "Read Data; List Directory; Write Data; Add File; Append Data; Add Subdirectory; Read Extended Attributes; Write Extended Attributes; Read Attributes; Write Attributes; Read ACL; Synchronize; "))
                    {
                        // Modify.
                        ObjRawEventDetail.EventName = "MD";
                    }
                    else if (ObjRawEventDetail.EventName == "Set Object Attributes")
                    {
                        // Change Security (Owner).
                        if (str_OwnerChange == "Read Attributes; Write Owner; " || str_OwnerChange == "Write Owner; ")
                        {
                            // Set Security (Owner).
                            ObjRawEventDetail.EventName = "OS";
                        }
                        // Change Security.
                        else
                        {
                            // Set Security (Permission).
                            ObjRawEventDetail.EventName = "MS";
                        }
                    }
                }
                else if (ObjRawEventDetail.ItemType == "Folder" && ObjRawEventDetail.EventName != "Rename Object")
                {
                    // Only this exact create attribute set gives a folder CR. It must be tested
                    // before the plain Open Object branch, which turns every other folder Open
                    // Object into OP. Item types other than "File" and "Folder" pass through the
                    // method unchanged.
                    if (ObjRawEventDetail.EventName == "Open Object" && ObjRawEventDetail.Attribute == "Set Attributes; Create; Fail if exists; Open a directory; ")
                    {
                        // Create
                        ObjRawEventDetail.EventName = "CR";
                    }
                    else if (ObjRawEventDetail.EventName == "Delete Object Attempt")
                    {
                        // Delete.
                        ObjRawEventDetail.EventName = "DE";
                    }
                    else if (ObjRawEventDetail.EventName == "Unlink Object")
                    {
                        // Delete.
                        ObjRawEventDetail.EventName = "DE";
                    }
                    else if (ObjRawEventDetail.EventName == "Open Object")
                    {
                        // Open.
                        ObjRawEventDetail.EventName = "OP";
                    }
                    else if (ObjRawEventDetail.EventName == "Set Object Attributes")
                    {
                        // Change Security (Owner).
                        if (str_OwnerChange == "Read Attributes; Write Owner; " || str_OwnerChange == "Write Owner; ")
                        {
                            // Set Security (Owner).
                            ObjRawEventDetail.EventName = "OS";
                        }
                        // Change Security.
                        else
                        {
                            // Set Security (Permission).
                            ObjRawEventDetail.EventName = "MS";
                        }
                    }
                }
            }
            catch (Exception ObjException)
            {
                // EventName keeps whatever value it had when the exception occurred, so a partly
                // mapped event can continue downstream.
                m_ObjCommonTasks.WriteNetAppLog("Catch  InsertFiltredData   Error -> " + ObjException.Message, m_FileServerInfo.FileServerIPOrName, OperatingSystem.NetApp, m_FileServerInfo.str_ErrorFilePath);
            }
            GC.Collect();
        }

        #endregion

        #region  Insert Filtred Data

        /// <summary>
        /// This function fills permission details of filtred data and keeps the old security detail.
        /// </summary>
        private void InsertFiltredData(CRawEventDetail ObjRawEventDetail)
        {
            // Expects EventName to already hold short codes such as those set by
            // MakeNetAppEventsName, while Rename Object still carries its raw name. The work has
            // two phases: first the item-type branches read current permissions or classify a
            // rename, then security-relevant codes are compared against the stored baseline.
            try
            {
                // ObjSecurityDetail on this per-call object stays null unless the path exists on
                // disk. That null later blocks both the baseline insert and the update.
                CPermissionDetail ObjPermissionDetail = new CPermissionDetail();

                if (ObjRawEventDetail.ItemType == "File" && ObjRawEventDetail.EventName != "Rename Object")
                {
                    ObjPermissionDetail.bIsFolder = false;

                    if (ObjRawEventDetail.EventName == "CR")
                    {
                        // A file that no longer exists at NewPath leaves NewPermission untouched.
                        if (File.Exists(ObjRawEventDetail.NewPath))
                        {
                            ObjPermissionDetail.ObjSecurityDetail = GetCurrentPermission(ObjRawEventDetail.NewPath, false);
                        }
                        // The permission string is built only when both the security detail and
                        // its user permission list were read.
                        if (ObjPermissionDetail.ObjSecurityDetail != null &&
                            ObjPermissionDetail.ObjSecurityDetail.pUserPermDetail != null)
                        {
                            ObjRawEventDetail.NewPermission = ObjSqlDataBase.GetPermissionDetailString(ObjPermissionDetail);
                        }
                    }
                    else
                    if (ObjRawEventDetail.EventName == "CR" && ObjRawEventDetail.ItemName.EndsWith(".zip"))
                    {
                        if (File.Exists(ObjRawEventDetail.NewPath))
                        {
                            ObjPermissionDetail.ObjSecurityDetail = GetCurrentPermission(ObjRawEventDetail.NewPath, false);
                        }
                        if (ObjPermissionDetail.ObjSecurityDetail != null &&
                            ObjPermissionDetail.ObjSecurityDetail.pUserPermDetail != null)
                        {
                            ObjRawEventDetail.NewPermission = ObjSqlDataBase.GetPermissionDetailString(ObjPermissionDetail);
                        }
                    }

                    else if (ObjRawEventDetail.EventName == "OS" || ObjRawEventDetail.EventName == "MS")
                    {
                        // OS and MS read the same current security and differ only in what they
                        // store as NewPermission.
                        if (File.Exists(ObjRawEventDetail.NewPath))
                        {
                            ObjPermissionDetail.ObjSecurityDetail = GetCurrentPermission(ObjRawEventDetail.NewPath, false);
                        }
                        if (ObjRawEventDetail.EventName == "OS")
                        {
                            if (ObjPermissionDetail.ObjSecurityDetail != null &&
                            ObjPermissionDetail.ObjSecurityDetail.pUserPermDetail != null)
                            {
                                string str_permission = "";
                                // For an owner change, NewPermission becomes just the owner name;
                                // concatenating the empty string adds nothing.
                                str_permission = ObjPermissionDetail.ObjSecurityDetail.Owner + str_permission;
                                ObjRawEventDetail.NewPermission = str_permission;
                            }
                        }
                        else
                        {
                            if (ObjPermissionDetail.ObjSecurityDetail != null &&
                            ObjPermissionDetail.ObjSecurityDetail.pUserPermDetail != null)
                            {
                                // For a permission change, NewPermission is the full permission
                                // string from ObjSqlDataBase.
                                ObjRawEventDetail.NewPermission = ObjSqlDataBase.GetPermissionDetailString(ObjPermissionDetail);
                            }
                        }
                    }
                }

                else if (ObjRawEventDetail.ItemType == "Folder" && ObjRawEventDetail.EventName != "Rename Object")
                {
                    ObjPermissionDetail.bIsFolder = true;

                    if (ObjRawEventDetail.EventName == "CR")
                    {
                        // Folders are checked with Directory.Exists and read with the folder flag
                        // true.
                        if (Directory.Exists(ObjRawEventDetail.NewPath))
                        {
                            ObjPermissionDetail.ObjSecurityDetail = GetCurrentPermission(ObjRawEventDetail.NewPath, true);
                        }
                        if (ObjPermissionDetail.ObjSecurityDetail != null &&
                            ObjPermissionDetail.ObjSecurityDetail.pUserPermDetail != null)
                        {
                            ObjRawEventDetail.NewPermission = ObjSqlDataBase.GetPermissionDetailString(ObjPermissionDetail);
                            // A new folder gets the same string as old and new security. The
                            // baseline step below replaces OldPermission with "" when the table
                            // has no record yet.
                            ObjRawEventDetail.OldPermission = ObjSqlDataBase.GetPermissionDetailString(ObjPermissionDetail);
                        }
                    }
                    else if (ObjRawEventDetail.EventName == "OS" || ObjRawEventDetail.EventName == "MS")
                    {
                        if (Directory.Exists(ObjRawEventDetail.NewPath))
                        {
                            ObjPermissionDetail.ObjSecurityDetail = GetCurrentPermission(ObjRawEventDetail.NewPath, true);
                        }
                        if (ObjRawEventDetail.EventName == "OS")
                        {
                            if (ObjPermissionDetail.ObjSecurityDetail != null &&
                            ObjPermissionDetail.ObjSecurityDetail.pUserPermDetail != null)
                            {
                                string str_permission = "";
                                str_permission = ObjPermissionDetail.ObjSecurityDetail.Owner + str_permission;
                                ObjRawEventDetail.NewPermission = str_permission;
                            }
                        }
                        else
                        {
                            if (ObjPermissionDetail.ObjSecurityDetail != null &&
                            ObjPermissionDetail.ObjSecurityDetail.pUserPermDetail != null)
                            {
                                ObjRawEventDetail.NewPermission = ObjSqlDataBase.GetPermissionDetailString(ObjPermissionDetail);
                            }
                        }
                    }
                }
                else if (ObjRawEventDetail.EventName == "Rename Object")
                {
                    // Reached for a Rename Object of any item type, because both branches above
                    // exclude that name.
                    var str_OldPath = ObjRawEventDetail.OldPath;
                    var str_NewPath = ObjRawEventDetail.NewPath;

                    // The last backslash-separated segment is the item's own name.
                    string strOldName = str_OldPath.Split('\\').Last();
                    string strNewName = str_NewPath.Split('\\').Last();

                    // LastIndexOf finds the trailing occurrence of the name, and Remove cuts it
                    // off, leaving the parent path with its trailing backslash. For example,
                    // "\\vol\a\x.txt" becomes "\\vol\a\".
                    var iIndex = str_OldPath.LastIndexOf(strOldName);
                    // A name at index 0 means the path has no backslash, so nothing is removed and
                    // the whole strings are compared. For example, "a.txt" to "b.txt" therefore
                    // yields MV.
                    if (iIndex > 0)
                    {
                        var iLength = strOldName.Length;
                        str_OldPath = str_OldPath.Remove(iIndex, iLength);
                    }

                    var iNewIndex = str_NewPath.LastIndexOf(strNewName);
                    if (iNewIndex > 0)
                    {
                        var iLength = strNewName.Length;
                        str_NewPath = str_NewPath.Remove(iNewIndex, iLength);
                    }

                    // Rename
                    if (str_OldPath == str_NewPath)
                    {
                        // The parents match, so only the name changed.
                        ObjRawEventDetail.EventName = "RE";
                    }
                    // Move.
                    else
                    {
                        // The parents differ. This is MV even when the name changed as well; for
                        // example, "\\vol\a\x.txt" to "\\vol\b\y.txt" gives MV.
                        ObjRawEventDetail.EventName = "MV";
                    }
                }

                // Only permission-bearing codes enter the baseline step; DE, MD, RD, RU, RE, MV
                // and OP skip it. The F-prefixed codes are accepted here although the mapping in
                // this file never produces them.
                if (ObjRawEventDetail.EventName == "MS" ||
                    ObjRawEventDetail.EventName == "OS" ||
                    ObjRawEventDetail.EventName == "CR" ||
                    ObjRawEventDetail.EventName == "FCR" ||
                    ObjRawEventDetail.EventName == "FMS" ||
                    ObjRawEventDetail.EventName == "FOS")
                {
                    // The path is stored on the detail so the inserted or updated row is tied to
                    // this item.
                    ObjPermissionDetail.FileOrFolderPath = ObjRawEventDetail.NewPath;
                    // FileInfo supplies the creation time for the lookup key. The key is NewPath
                    // plus CreationTime.ToString(), so an item recreated at the same path with a
                    // new creation time gets a fresh baseline, and the string follows the current
                    // culture's date format.
                    FileInfo fileInfo = new FileInfo(ObjRawEventDetail.NewPath);
                    {
                        try
                        {
                            // The shared m_SecuritySqlConnection is opened only when closed and is
                            // left open for later calls.
                            if (m_SecuritySqlConnection.State.ToString() == "Closed")
                            {
                                m_SecuritySqlConnection.Open();
                            }
                        }
                        catch (Exception ex)
                        {
                            // An open failure is only logged. Control continues to the state check
                            // below, which then takes the file fallback.
                            m_ObjCommonTasks.WriteNetAppLog("Catch InsertFiltredData Error -> " + ex.Message, m_FileServerInfo.FileServerIPOrName, OperatingSystem.NetApp, m_FileServerInfo.str_ErrorFilePath);
                        }
                        if (m_SecuritySqlConnection != null && m_SecuritySqlConnection.State.ToString() == "Open")
                        {
                            // An empty result means no baseline exists yet for this path and
                            // creation time.
                            string str_oldpermission = ObjSqlDataBase.GetSecurityDetail(m_SecuritySqlConnection, "netapp_old_security_detail",
                                ObjRawEventDetail.NewPath, fileInfo.CreationTime.ToString());

                            if (str_oldpermission == "")
                            {
                                // Insert Security
                                if (ObjPermissionDetail.ObjSecurityDetail != null)
                                {
                                    // On first sight, the current security becomes the baseline
                                    // and OldPermission is "", since nothing earlier is known.
                                    // This also overwrites the folder-create value set above.
                                    ObjSqlDataBase.InsertSecurityDetailInTable(m_SecuritySqlConnection, "netapp_old_security_detail", ObjPermissionDetail);
                                    ObjRawEventDetail.OldPermission = "";
                                }
                            }
                            else
                            {
                                // The stored baseline is read and reported as the old security
                                // before the update below replaces it. The next change on this
                                // item is then compared against the current state.
                                ObjRawEventDetail.OldPermission = str_oldpermission;
                                {
                                    // Update Security.
                                    if (ObjPermissionDetail.ObjSecurityDetail != null)
                                    {
                                        // If the path had vanished, ObjSecurityDetail is null and
                                        // the stored baseline stays as it was, though
                                        // OldPermission is still reported.
                                        ObjSqlDataBase.UpdateSecurityDetailInTable(m_SecuritySqlConnection, "netapp_old_security_detail", ObjPermissionDetail);
                                    }
                                }
                            }
                        }
                        else
                        {
                            // With no open connection, only create codes keep their security,
                            // written to a file with bIsSecurityInsert set. OS and MS keep their
                            // NewPermission but leave no baseline record.
                            if (ObjRawEventDetail.EventName == "CR" || ObjRawEventDetail.EventName == "FCR")
                            {
                                ObjPermissionDetail.bIsSecurityInsert = true;
                                bWriteSecurityDetailInFile(ObjPermissionDetail);
                            }
                        }
                    }
                }
            }
            catch (Exception ObjException)
            {
                m_ObjCommonTasks.WriteNetAppLog("Catch  InsertFiltredData   Error -> " + ObjException.Message, m_FileServerInfo.FileServerIPOrName, OperatingSystem.NetApp, m_FileServerInfo.str_ErrorFilePath);
            }
            // Runs after both success and a caught exception.
            GC.Collect();
        }

        #endregion


        /// <summary>
        /// This function fill CEventDetail from CRawEventDetail.
        /// </summary>
        private CEventDetail FillEventDetail(CEventDetail ObjCEventDetail, CRawEventDetail ObjRawEventDetail)
        {
            // Fills and returns the same instance that was passed in, so the caller's object is
            // changed. After an exception, the partly filled object is returned.
            try
            {
                // Any type other than "Folder", including null, is normalised to "File" on the raw
                // event itself, so later readers of ItemType see the change too.
                if (ObjRawEventDetail.ItemType != "Folder")
                {
                    ObjRawEventDetail.ItemType = "File";
                }
                // bIsDir receives the text "File" or "Folder", not a boolean.
                ObjCEventDetail.bIsDir = ObjRawEventDetail.ItemType;
                ObjCEventDetail.dateTime = ObjRawEventDetail.CreatedateTime;
                ObjCEventDetail.OldPath = "";
                // Contains tests for a substring, so prefixed codes such as "FRE" or "!MV" also
                // carry OldPath. A null EventName throws here and is logged.
                if (ObjRawEventDetail.EventName.Contains("RE") || ObjRawEventDetail.EventName.Contains("MV"))
                {
                    ObjCEventDetail.OldPath = ObjRawEventDetail.OldPath;
                }
                ObjCEventDetail.NewPath = ObjRawEventDetail.NewPath;
                // Only OS, MS and FMS publish NewSecurity, so a CR's captured NewPermission is
                // dropped here. OldSecurity is copied for every code.
                if (ObjRawEventDetail.EventName == "OS" || ObjRawEventDetail.EventName == "MS" || ObjRawEventDetail.EventName == "FMS")
                    ObjCEventDetail.NewSecurity = ObjRawEventDetail.NewPermission;
                else
                    ObjCEventDetail.NewSecurity = "";
                ObjCEventDetail.OldSecurity = ObjRawEventDetail.OldPermission;
                // ProcessName is set to this constant for every event.
                ObjCEventDetail.ProcessName = "CIFS";
                ObjCEventDetail.Status = ObjRawEventDetail.Result;
                ObjCEventDetail.UserName = ObjRawEventDetail.UserName;
                ObjCEventDetail.What = ObjRawEventDetail.EventName;
                ObjCEventDetail.Where = ObjRawEventDetail.IP;
                // The boolean is stored as "True" or "False".
                ObjCEventDetail.bIsQtree = ObjRawEventDetail.bIsQtree.ToString();

            }
            catch (Exception ObjException)
            {
                m_ObjCommonTasks.WriteNetAppLog("Catch  FillEventDetail   " + ObjException.Message, m_FileServerInfo.FileServerIPOrName, OperatingSystem.NetApp, m_FileServerInfo.str_ErrorFilePath);
            }
            GC.Collect();
            return ObjCEventDetail;
        }

        /// <summary>
        /// Chooses folder or file labels by strItemType, not by the F prefix in the code.
        /// </summary>
        private string GetEventTypeforShow(string strItemType, string strEventName)
        {
            string strWhatName = "";
            try
            {
                // The empty string returns here without the GC.Collect below. A null code fails
                // this test, throws at StartsWith, and is caught, so it yields "".
                if (strEventName == "")
                {
                    return "";
                }
                // At most one "!" and then one "F" are stripped, in that order. For example,
                // "!FCR" becomes "CR", while "F!CR" becomes "!CR" and matches nothing.
                if (strEventName.StartsWith("!"))
                {
                    strEventName = strEventName.Substring(1);
                }

                if (strEventName.StartsWith("F"))
                {
                    strEventName = strEventName.Substring(1);
                }

                // Folder labels are used only for the exact type "Folder"; anything else falls to
                // the file labels, which have no OP entry.
                if (strItemType == "Folder")
                {
                    // CR, RE, MS, DS and PM are compared ignoring case, but DE, MV, OS and OP are
                    // compared exactly. So "cr" on a folder gives "Folder Create", while "de"
                    // gives "".
                    if (strEventName.Equals("CR", StringComparison.InvariantCultureIgnoreCase))
                    {
                        strWhatName = "Folder Create";
                    }
                    else if (strEventName.Equals("DE"))
                    {
                        strWhatName = "Folder Delete";
                    }
                    else if (strEventName.Equals("RE", StringComparison.InvariantCultureIgnoreCase))
                    {
                        strWhatName = "Folder Rename";
                    }
                    else if (strEventName.Equals("MS", StringComparison.InvariantCultureIgnoreCase))
                    {
                        strWhatName = "Folder Security Change (Permissions)";
                    }
                    else if (strEventName.Equals("DS", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // DS and PM share the MS label.
                        strWhatName = "Folder Security Change (Permissions)";
                    }
                    else if (strEventName.Equals("PM", StringComparison.InvariantCultureIgnoreCase))
                    {
                        strWhatName = "Folder Security Change (Permissions)";
                    }
                    else if (strEventName.Equals("MV"))
                    {
                        strWhatName = "Folder Move";
                    }
                    else if (strEventName.Equals("OS"))
                    {
                        strWhatName = "Folder Security Change (Owner)";
                    }
                    else if (strEventName.Equals("OP"))
                    {
                        strWhatName = "Folder Open (Fail)";
                    }
                }
                else if (strEventName.Equals("CR"))
                {
                    strWhatName = "File Create";
                }
                else if (strEventName.Equals("RD"))
                {
                    // RD and RU get different file labels: a read versus a content view.
                    strWhatName = "File Read";
                }
                else if (strEventName.Equals("RU"))
                {
                    strWhatName = "File Content View";
                }
                else if (strEventName.Equals("RE"))
                {
                    strWhatName = "File Rename";
                }
                else if (strEventName.Equals("MD"))
                {
                    strWhatName = "File Modify";
                }
                else if (strEventName.Equals("DE"))
                {
                    strWhatName = "File Delete";
                }
                else if (strEventName.Equals("MS"))
                {
                    strWhatName = "File Security Change (Permissions)";
                }
                else if (strEventName.Equals("DS"))
                {
                    strWhatName = "File Security Change (Permissions)";
                }
                else if (strEventName.Equals("PM"))
                {
                    strWhatName = "File Security Change (Permissions)";
                }
                else if (strEventName.Equals("MV"))
                {
                    strWhatName = "File Move";
                }
                else if (strEventName.Equals("OS"))
                {
                    strWhatName = "File Security Change (Owner)";
                }
            }
            catch (Exception ObjException)
            {
                m_ObjCommonTasks.WriteNetAppLog("Catch  GetEventTypeforShow   " + ObjException.Message, m_FileServerInfo.FileServerIPOrName, OperatingSystem.NetApp, m_FileServerInfo.str_ErrorFilePath);
            }
            GC.Collect();
            // Codes with no branch return "".
            return strWhatName;
        }

        /// <summary>
        /// Returns labels without a File or Folder word, and decides folder handling from the F
        /// prefix in the code rather than from an item type.
        /// </summary>
        private string GetEventTypeforRuleFile(string strEventName)
        {
            string strWhatName = "";
            try
            {
                if (strEventName == "")
                {
                    return "";
                }
                // The "!" marker is remembered so the RU and RD labels can show a failure.
                bool bIsFail = false;

                if (strEventName.StartsWith("!"))
                {
                    bIsFail = true;
                    strEventName = strEventName.Substring(1);
                }

                // The F marker is tested only after any "!" is removed, so "!FCR" is a folder
                // create.
                bool bIsFolder = false;
                if (strEventName.StartsWith("F"))
                {
                    bIsFolder = true;
                    strEventName = strEventName.Substring(1);
                }

                // The folder branch has no RD, RU or MD entries, so "FMD" returns "".
                if (bIsFolder)
                {
                    if (strEventName.Equals("CR", StringComparison.InvariantCultureIgnoreCase))
                    {
                        strWhatName = "Create";
                    }
                    else if (strEventName.Equals("DE"))
                    {
                        strWhatName = "Delete";
                    }
                    else if (strEventName.Equals("RE", StringComparison.InvariantCultureIgnoreCase))
                    {
                        strWhatName = "Rename";
                    }
                    else if (strEventName.Equals("MS", StringComparison.InvariantCultureIgnoreCase))
                    {
                        strWhatName = "Security Change (Permissions)";
                    }
                    else if (strEventName.Equals("MV"))
                    {
                        strWhatName = "Move";
                    }
                    else if (strEventName.Equals("OS"))
                    {
                        strWhatName = "Security Change (Owner)";
                    }
                    else if (strEventName.Equals("OP"))
                    {
                        // OP gets the "(Fail)" label whether or not "!" was present.
                        strWhatName = "Open (Fail)";
                    }
                }
                else if (strEventName.Equals("RU"))
                {
                    // The fail flag changes only RU and RD. For example, "!RD" gives "Open/Modify
                    // (Fail)" and "RD" gives "Read", while "!MD" still gives plain "Modify".
                    if (bIsFail)
                    {
                        strWhatName = "Content View (Fail)";
                    }
                    else
                    {
                        strWhatName = "Content View";
                    }
                }
                else if (strEventName.Equals("RD"))
                {
                    if (bIsFail)
                    {
                        strWhatName = "Open/Modify (Fail)";
                    }
                    else
                    {
                        strWhatName = "Read";
                    }
                }
                else if (strEventName.Equals("CR"))
                {
                    strWhatName = "Create";
                }
                else if (strEventName.Equals("RE"))
                {
                    strWhatName = "Rename";
                }
                else if (strEventName.Equals("MD"))
                {
                    strWhatName = "Modify";
                }
                else if (strEventName.Equals("DE"))
                {
                    strWhatName = "Delete";
                }
                else if (strEventName.Equals("MS"))
                {
                    strWhatName = "Security Change (Permissions)";
                }
                else if (strEventName.Equals("MV"))
                {
                    strWhatName = "Move";
                }
                else if (strEventName.Equals("OS"))
                {
                    strWhatName = "Security Change (Owner)";
                }
            }
            catch (Exception ObjException)
            {
                m_ObjCommonTasks.WriteNetAppLog("Catch  GetEventTypeforRuleFile   " + ObjException.Message, m_FileServerInfo.FileServerIPOrName, OperatingSystem.NetApp, "");
            }
            GC.Collect();
            // Unknown codes, and codes whose processing threw, return "".
            return strWhatName;
        }
    }
}
