/*
 * Turns a batch of captured file-server events into length-prefixed text records appended to a
 * dump file, as part of CLogReader. TrackChanges handles lstEventDetail in parallel. Each event is
 * checked for required fields, its UNC prefix is normalised, and it is filtered by IsFilterPass
 * against m_ObjCRulesData, either once or once per member share of a mapped multi-share group. A
 * passing event becomes a pipe-delimited string, to which classification data from ReadLPDDC is
 * appended. DDCLock guards the m_DDCInfoList cache and thisLockForEventInfo guards the dump files
 * and counters. Records that cannot be written to strFileDumpName go to strFileDumpNameTemp, and
 * dump files above 3 MB are moved aside.
 */
using System;
using System.Text;
using System.Threading;
using ManageOntap;
using System.Collections.Generic;
using Microsoft.Win32;
using System.Data;
using System.Linq;
using System.IO;
using System.Threading.Tasks;


namespace LogReader
{
    public partial class CLogReader : IDisposable
    {
        /// <summary>
        /// Returns nothing; its output is the records appended to the two dump files. iEventCount
        /// and iTempEventCount are locals captured by every parallel iteration and are only changed
        /// inside lock(thisLockForEventInfo). An exception inside one iteration is logged and loses
        /// only that event; the outer catch logs failures raised by Parallel.ForEach itself.
        /// </summary>
        void TrackChanges(FileServerInfo ObjFileServerInfo, CommonTasks objCommonTasks, string strFileDumpName, string strFileDumpNameTemp, List<CEventDetail> lstEventDetail)
        {
            int iEventCount = 0;
            int iTempEventCount = 0;
            try
            {
                // Iterations run on pool threads in no fixed order, so records from one batch may
                // be appended in a different order than lstEventDetail. The state object lets an
                // iteration call Break at the end.
                Parallel.ForEach(lstEventDetail, (objEventDetail, state) =>
                {
                    Thread.CurrentThread.Priority = System.Threading.ThreadPriority.AboveNormal;       //To minimize delay on change detection and notification
                    try
                    {
                    // Assigning null to the lambda parameter only drops the event for this
                    // iteration, without changing the list. Every later step checks objEventDetail
                    // for null.
                    if (string.IsNullOrEmpty(objEventDetail.dateTime) || string.IsNullOrEmpty(objEventDetail.What) || string.IsNullOrEmpty(objEventDetail.NewPath))
                    {
                        objEventDetail = null;
                    }

                    // strOperation keeps the raw operation code, such as "!RD", and this is what
                    // the record carries. objEventDetail.What is replaced below by the rule-file
                    // event type. A What made only of whitespace also drops the event.
                    string strOperation = ""; if (objEventDetail != null) { strOperation = objEventDetail.What; if (string.IsNullOrEmpty(strOperation.Trim())) { objEventDetail = null; } }
                    if (objEventDetail != null)
                    {
                        // Turns an extended-length UNC prefix into a plain one, so
                        // "\\?\UNC\srv\share\a.txt" becomes "\\srv\share\a.txt".
                        objEventDetail.NewPath = objEventDetail.NewPath.Replace("\\\\?\\UNC\\", "\\\\");
                        // The mapped type is what IsFilterPass and GetListFromEventObject see in
                        // What; the record itself uses strOperation.
                        string strWhat = GetEventTypeforRuleFile(strOperation);

                        objEventDetail.What = strWhat;
                        // Starts at "0" and is passed by ref to IsFilterPass, which may change it.
                        // Its final value is the record's priority field.
                        string strPriority = "0";
                        // Splitting "\\srv\share\dir\a.txt" on '\' gives ["", "", "srv", "share",
                        // "dir", "a.txt"], so indices 2 and 3 form strshare "\\srv\share". A path
                        // with fewer than four parts throws here, and the iteration catch logs it.
                        string[] strLocationArray = objEventDetail.NewPath.Split('\\');
                        string strshare = @"\\" + strLocationArray[2] + @"\" + strLocationArray[3];
                        // Replace removes every occurrence of strshare in the path. For the
                        // example above it leaves "\dir\a.txt", which is later appended to each
                        // member share name.
                        string strFilePathNoShare = objEventDetail.NewPath.Replace(strshare, "");
                        string strOldFilePathNoShare = "";

                        // Only Rename and Move get a normalised old path split off from its share;
                        // for other types strOldFilePathNoShare stays empty.
                        if (objEventDetail.What == "Rename" || objEventDetail.What == "Move")
                        {
                            objEventDetail.OldPath = objEventDetail.OldPath.Replace("\\\\?\\UNC\\", "\\\\");
                            string[] strLocationOldPath = objEventDetail.OldPath.Split('\\');
                            string strshareOld = @"\\" + strLocationOldPath[2] + @"\" + strLocationOldPath[3];
                            strOldFilePathNoShare = objEventDetail.OldPath.Replace(strshareOld, "");
                        }

                        // Stays false unless a filter call sets it, so an event that no branch
                        // below filters is dropped.
                        bool bFilterPass = false;
                        string strAdditionaltext = "";

                        // The code reads this list by position. Index 5 holds the event
                        // description compared with texts such as "File Security Change
                        // (Permissions)", and indices 10 and 11 are passed to
                        // GetCustomizedPermissionDetail.
                        List<string> EventList = GetListFromEventObject(objEventDetail, strOperation);

                        // For a permission change, equal NewSecurity and OldSecurity gives
                        // strAdditionaltext "ACL changed", which only the single-record path below
                        // uses. Otherwise CheckPropertyModifyEvent may rewrite EventList[5]; if it
                        // then says "Property Modified", What becomes "Property Change" before
                        // filtering.
                        if ((EventList[5].Contains("Security Change (Permissions)")))
                        {
                            if (objEventDetail.NewSecurity == objEventDetail.OldSecurity)
                            {
                                strAdditionaltext = "ACL changed";
                            }
                            else
                            {
                                CheckPropertyModifyEvent(EventList);
                                if (EventList[5].Contains("Property Modified"))
                                {
                                    objEventDetail.What = "Property Change";
                                }
                            }
                        }
                        // Each m_pNetAppShare entry with a pMultiShare group is tried. A one-entry
                        // group whose name prefixes NewPath gets a single filter check and leaves
                        // the event to the common path below. A larger group that contains
                        // strshare writes a record per member share here, then nulls the event so
                        // the common path writes nothing more.
                        if (bIsMultiShareMapped)
                        {
                            for (int i = 0; i < m_pNetAppShare.Count(); i++)
                            {
                                if (m_pNetAppShare[i].pMultiShare != null)
                                {
                                    // This is a case-sensitive prefix test on the normalised path.
                                    // The loop does not stop after it matches, so a later group
                                    // can still take the event.
                                    if (m_pNetAppShare[i].pMultiShare.Count() == 1 && objEventDetail.NewPath.StartsWith(m_pNetAppShare[i].pMultiShare[0]))
                                    {
                                        bFilterPass = m_ObjCFilterEvents.IsFilterPass(m_ObjCRulesData, objEventDetail, ref strPriority, m_FileServerInfo);
                                    }
                                    else if (m_pNetAppShare[i].pMultiShare.Count() > 1 && m_pNetAppShare[i].pMultiShare.Contains(strshare))
                                    {
                                        // Rebases the event onto each member share in turn. With
                                        // group ["\\srv\a", "\\srv\b"] and rest "\dir\x.txt",
                                        // NewPath becomes "\\srv\a\dir\x.txt" and then
                                        // "\\srv\b\dir\x.txt", and each is filtered on its own.
                                        // OldPath is rebased only for Rename; a Move keeps its
                                        // original old path.
                                        for (int iSharelength = 0; iSharelength < m_pNetAppShare[i].pMultiShare.Count(); iSharelength++)
                                        {
                                            string strMultishareFilePath = m_pNetAppShare[i].pMultiShare[iSharelength] + strFilePathNoShare;
                                            objEventDetail.NewPath = strMultishareFilePath;
                                            if (objEventDetail.What == "Rename")
                                            {
                                                string strMultishareOldFilePath = m_pNetAppShare[i].pMultiShare[iSharelength] + strOldFilePathNoShare;
                                                objEventDetail.OldPath = strMultishareOldFilePath;
                                            }

                                            bFilterPass = m_ObjCFilterEvents.IsFilterPass(m_ObjCRulesData, objEventDetail, ref strPriority, m_FileServerInfo);

                                            if (bFilterPass)
                                            {
                                                try
                                                {

                                                    // Strips quotes, parses with the current culture and
                                                    // rewrites to the form yyyy-MM-ddTHH:mm:ss wrapped
                                                    // in single quotes. Stripping the quotes first lets
                                                    // the second and later member shares re-parse the
                                                    // already formatted value. If parsing fails, only
                                                    // spaces and slashes are replaced and no quotes are
                                                    // added.
                                                    objEventDetail.dateTime = objEventDetail.dateTime.Replace("'", "");
                                                    objEventDetail.dateTime = string.Format("{0:yyyy/MM/dd HH:mm:ss}", DateTime.Parse(objEventDetail.dateTime));
                                                    objEventDetail.dateTime = objEventDetail.dateTime.Replace(" ", "T").Replace("/", "-");
                                                    objEventDetail.dateTime = "'" + objEventDetail.dateTime + "'";
                                                }
                                                catch
                                                {
                                                    objEventDetail.dateTime = objEventDetail.dateTime.Replace(" ", "T").Replace("/", "-");
                                                }
                                                // Forward slashes in both paths become backslashes
                                                // before the paths go into the record and into the
                                                // classification lookups.
                                                string strOldPath = objEventDetail.OldPath;
                                                strOldPath = strOldPath.Replace("/", "\\").TrimStart('/');
                                                string strMultiModifyNewPath = objEventDetail.NewPath;
                                                strMultiModifyNewPath = strMultiModifyNewPath.Replace("/", "\\").TrimStart('/');

                                                // Rebuilt from this share's rewritten paths, so
                                                // index 5 and the permission fields match the copy
                                                // being written.
                                                List<string> EventListMultishare = GetListFromEventObject(objEventDetail, strOperation);
                                                // strOperation lives outside the loop over member
                                                // shares. The "!RD" to "!OP" change and any security
                                                // code set below carry over to the next share's
                                                // record.
                                                if (strOperation == "!RD")
                                                {
                                                    strOperation = "!OP";
                                                }
                                                string strPermissionChange = "";
                                                // Security and property events get a specific code
                                                // from the exact description in index 5: FDS, DS,
                                                // FOS, OS, FPM or PM. That chain runs only when
                                                // index 10 is non-empty and the description contains
                                                // "Security Change (Permissions)", after
                                                // GetPermissionDiff has had a chance to rewrite it.
                                                // With index 10 empty, only the two permission
                                                // descriptions are mapped.
                                                if (EventListMultishare[5].Contains("Security") || EventListMultishare[5].Contains("Property"))
                                                {
                                                    if (EventListMultishare[10] != "")
                                                    {
                                                        if (EventListMultishare[5].Contains("Security Change (Permissions)"))
                                                        {
                                                            GetPermissionDiff(EventListMultishare);

                                                            if (EventListMultishare[5] == "Folder Security Change (Permissions)")
                                                            {
                                                                strOperation = "FDS";
                                                            }
                                                            else if (EventListMultishare[5] == "File Security Change (Permissions)")
                                                            {
                                                                strOperation = "DS";
                                                            }
                                                            else if (EventListMultishare[5] == "Folder Security Change (Owner)")
                                                            {
                                                                strOperation = "FOS";
                                                            }
                                                            else if (EventListMultishare[5] == "File Security Change (Owner)")
                                                            {
                                                                strOperation = "OS";
                                                            }
                                                            else if (EventListMultishare[5].Contains("Folder Property Modified"))
                                                            {
                                                                strOperation = "FPM";
                                                            }
                                                            else if (EventListMultishare[5] == "File Property Modified")
                                                            {
                                                                strOperation = "PM";
                                                            }
                                                        }
                                                    }
                                                    else
                                                    {
                                                        if (EventListMultishare[5] == "Folder Security Change (Permissions)")
                                                        {
                                                            strOperation = "FDS";
                                                        }
                                                        else if (EventListMultishare[5] == "File Security Change (Permissions)")
                                                        {
                                                            strOperation = "DS";
                                                        }
                                                    }
                                                    // Any "|" in the permission text is turned into ":"
                                                    // so that it cannot add fields to the pipe-delimited
                                                    // record.
                                                    strPermissionChange = GetCustomizedPermissionDetail(EventListMultishare[5], EventListMultishare[10], EventListMultishare[11]);
                                                    strPermissionChange = strPermissionChange.Replace("|", ":");
                                                }

                                                // A timestamp that failed to parse and had no space
                                                // still lacks "T". It is quoted here without being
                                                // reformatted.
                                                if (!objEventDetail.dateTime.Contains("T"))
                                                {
                                                    objEventDetail.dateTime = objEventDetail.dateTime.Replace(" ", "T");
                                                    objEventDetail.dateTime = "'" + objEventDetail.dateTime + "'";
                                                }
                                                // Field layout:
                                                // time|user|code+"Z"|path|path|process|priority|Where|permission#.
                                                // For any code containing "RE" or "MV" the old path
                                                // comes before the new one; otherwise the new path
                                                // comes first. For example, an MD event gives
                                                // "…|MDZ|\\srv\a\x.txt||proc|0|…#".
                                                string data_to_send = objEventDetail.dateTime + "|" + objEventDetail.UserName + "|" + strOperation + "Z|";
                                                if (strOperation.Contains("RE") || strOperation.Contains("MV"))
                                                {
                                                    data_to_send += strOldPath + "|" + strMultiModifyNewPath + "|";
                                                }
                                                else
                                                {
                                                    data_to_send += strMultiModifyNewPath + "|" + strOldPath + "|";
                                                }
                                                data_to_send += objEventDetail.ProcessName + "|" + strPriority + "|" + objEventDetail.Where + "|" + strPermissionChange + "#";


                                                // The ref flag lets the finally block release
                                                // DDCLock only if it was acquired. Inside the lock,
                                                // ReadLPDDC results are appended after
                                                // "<IXDELOR_SEN>" as content type, owner email, risk
                                                // level and owner, joined by "<IXDELOR_SEP1>".
                                                bool bLockTaken = false;
                                                try
                                                {
                                                    System.Threading.Monitor.Enter(DDCLock, ref bLockTaken);
                                                    //Read PII file mime-type contain
                                                    if (strOperation == "MD" || strOperation == "CR" || strOperation == "MV" || strOperation == "RE")
                                                    {
                                                        // For MD, CR, MV and RE the file is always
                                                        // classified again. The result is cached unless an
                                                        // entry with the same path, content type and risk
                                                        // level already exists.
                                                        string strContentType = "", strRiskLevel = "", strFileOwner = "", strFileOwnerEmail = "";
                                                        ReadLPDDC(strMultiModifyNewPath, ref strContentType, ref strRiskLevel, ref strFileOwner, ref strFileOwnerEmail);
                                                        data_to_send = data_to_send + "<IXDELOR_SEN>" + strContentType + "<IXDELOR_SEP1>" + strFileOwnerEmail + "<IXDELOR_SEP1>" + strRiskLevel + "<IXDELOR_SEP1>" + strFileOwner;
                                                        DDCInfo objDDC = new DDCInfo();
                                                        objDDC.FilePath = strMultiModifyNewPath;
                                                        objDDC.ContentType = strContentType;
                                                        objDDC.RiskLevel = strRiskLevel;
                                                        DDCInfo DDCFileContent = m_DDCInfoList.Find(dd => dd.FilePath == strMultiModifyNewPath && dd.ContentType == strContentType && dd.RiskLevel == strRiskLevel);
                                                        if (DDCFileContent == null)
                                                        {
                                                            // The cache is trimmed from its oldest end. Once
                                                            // Count exceeds Macro.DDCInfoList, the first
                                                            // Macro.DDCInfoRemove entries are removed before the
                                                            // new entry is added.
                                                            if (m_DDCInfoList.Count() > Macro.DDCInfoList)
                                                            {
                                                                m_DDCInfoList.RemoveRange(0, Macro.DDCInfoRemove);
                                                            }
                                                            m_DDCInfoList.Add(objDDC);
                                                        }
                                                    }
                                                    else if (strOperation == "DE")
                                                    {
                                                        // A delete sends an empty classification section and
                                                        // removes only the most recent cache entry for the
                                                        // path.
                                                        data_to_send = data_to_send + "<IXDELOR_SEN>";
                                                        DDCInfo FilePII = m_DDCInfoList.FindLast(dd => dd.FilePath == strMultiModifyNewPath);
                                                        if (FilePII != null)
                                                        {
                                                            m_DDCInfoList.Remove(FilePII);
                                                        }
                                                    }
                                                    else
                                                    {

                                                        // For other codes, the cache serves only as a
                                                        // presence check. With no entry, the file is
                                                        // classified and cached. With an entry, it is
                                                        // classified again but not cached again, and an RU
                                                        // event by DomainUserName clears data_to_send so
                                                        // that nothing is written.
                                                        DDCInfo FilePII = m_DDCInfoList.FindLast(dd => dd.FilePath == strMultiModifyNewPath);
                                                        if (FilePII == null)
                                                        {
                                                            string strNewContentType = "", strNewRiskLevel = "", strNewFileOwner = "", strNewFileOwnerEmail = "";
                                                            ReadLPDDC(strMultiModifyNewPath, ref strNewContentType, ref strNewRiskLevel, ref strNewFileOwner, ref strNewFileOwnerEmail);
                                                            data_to_send = data_to_send + "<IXDELOR_SEN>" + strNewContentType + "<IXDELOR_SEP1>" + strNewFileOwnerEmail + "<IXDELOR_SEP1>" + strNewRiskLevel + "<IXDELOR_SEP1>" + strNewFileOwner;

                                                            DDCInfo objDDC = new DDCInfo();
                                                            objDDC.FilePath = strMultiModifyNewPath;
                                                            objDDC.ContentType = strNewContentType;
                                                            objDDC.RiskLevel = strNewRiskLevel;
                                                            if (m_DDCInfoList.Count() > Macro.DDCInfoList)
                                                            {
                                                                m_DDCInfoList.RemoveRange(0, Macro.DDCInfoRemove);
                                                            }
                                                            m_DDCInfoList.Add(objDDC);
                                                        }
                                                        else
                                                        {
                                                            string strNewContentType = "", strNewRiskLevel = "", strNewFileOwner = "", strNewFileOwnerEmail = "";
                                                            if (strOperation == "RU")
                                                            {
                                                                if (objEventDetail.UserName != ObjFileServerInfo.DomainUserName) // change by domain user+password
                                                                {
                                                                    ReadLPDDC(strMultiModifyNewPath, ref strNewContentType, ref strNewRiskLevel, ref strNewFileOwner, ref strNewFileOwnerEmail);
                                                                    data_to_send = data_to_send + "<IXDELOR_SEN>" + strNewContentType + "<IXDELOR_SEP1>" + strNewFileOwnerEmail + "<IXDELOR_SEP1>" + strNewRiskLevel + "<IXDELOR_SEP1>" + strNewFileOwner;
                                                                }
                                                                else { data_to_send = ""; }
                                                            }
                                                            else
                                                            {
                                                                ReadLPDDC(strMultiModifyNewPath, ref strNewContentType, ref strNewRiskLevel, ref strNewFileOwner, ref strNewFileOwnerEmail);
                                                                data_to_send = data_to_send + "<IXDELOR_SEN>" + strNewContentType + "<IXDELOR_SEP1>" + strNewFileOwnerEmail + "<IXDELOR_SEP1>" + strNewRiskLevel + "<IXDELOR_SEP1>" + strNewFileOwner;
                                                            }
                                                        }
                                                    }
                                                }
                                                finally { if (bLockTaken) { System.Threading.Monitor.Exit(DDCLock); } }

                                                // The write and the counters use their own lock,
                                                // apart from DDCLock, so one event can be classified
                                                // while another is being written. Each record is a
                                                // 4-byte Int32 holding the character count followed
                                                // by the UTF-16 bytes. A 40-character record
                                                // therefore takes 4 + 80 bytes.
                                                lock (thisLockForEventInfo)
                                                {
                                                    if (data_to_send != "")
                                                    {
                                                        iTempEventCount++;
                                                        iEventCount++;
                                                        try
                                                        {
                                                            int length = data_to_send.Length;
                                                            using (BinaryWriter bw = new BinaryWriter(File.Open(strFileDumpName, FileMode.Append)))
                                                            {
                                                                bw.Write(length);
                                                                byte[] buffer = Encoding.Unicode.GetBytes(data_to_send);
                                                                bw.Write(buffer);
                                                            }
                                                        }
                                                        catch (Exception e1)
                                                        {
                                                            // If the main dump file cannot be opened or written,
                                                            // the record goes to strFileDumpNameTemp. If that
                                                            // also fails, the record text is logged with the
                                                            // error and no record is kept.
                                                            try
                                                            {
                                                                int length = data_to_send.Length;
                                                                using (BinaryWriter bw = new BinaryWriter(File.Open(strFileDumpNameTemp, FileMode.Append)))
                                                                {
                                                                    bw.Write(length);
                                                                    byte[] buffer = Encoding.Unicode.GetBytes(data_to_send);
                                                                    bw.Write(buffer);
                                                                }
                                                            }
                                                            catch (Exception e2)
                                                            {
                                                                objCommonTasks.WriteNetAppLog((data_to_send) + " File not Write for send ERROR: " + e2.Message, m_FileServerInfo.FileServerIPOrName, OperatingSystem.NetApp, m_FileServerInfo.str_ErrorFilePath);
                                                            }
                                                        }

                                                        // After more than 1000 records in this call, each
                                                        // dump file above 3 MB is moved to the name from
                                                        // GetNewFileLocation, so the next append creates a
                                                        // fresh file.
                                                        if (iTempEventCount > 1000)
                                                        {
                                                            double size = m_ObjCommonTasks.GetFileSizeInMB(strFileDumpName);
                                                            if (size > 3)
                                                            {
                                                                string strNewFilename = m_ObjCommonTasks.GetNewFileLocation(strFileDumpName);
                                                                File.Move(strFileDumpName, strNewFilename);
                                                            }
                                                            double sizeTemp = m_ObjCommonTasks.GetFileSizeInMB(strFileDumpNameTemp);
                                                            if (sizeTemp > 3)
                                                            {
                                                                string strNewFilename = m_ObjCommonTasks.GetNewFileLocation(strFileDumpNameTemp);
                                                                File.Move(strFileDumpNameTemp, strNewFilename);
                                                            }
                                                        }
                                                    }
                                                }

                                                // This break leaves only the loop over member
                                                // shares; the Parallel.ForEach keeps going.
                                                if (!m_FileServerInfo.ThreadRunning &&
                                                    m_pEventDetail.Count==0)
                                                {
                                                    break;
                                                }
                                                GC.Collect();
                                            }
                                        }

                                        // The group has been handled, so the common path below
                                        // skips the event and the loop over m_pNetAppShare ends.
                                        objEventDetail = null;
                                        break; 
                                    }
                                    
                                }

                            }
                        }
                        else if (!bIsMultiShareMapped)
                        {
                            // Without multi-share mapping, each event is filtered once on its own
                            // path.
                            bFilterPass = m_ObjCFilterEvents.IsFilterPass(m_ObjCRulesData, objEventDetail, ref strPriority, m_FileServerInfo);
                        }
                        // For a qtree event ("true" in any case), the filter result is computed
                        // again on the current path and replaces what the branch above decided.
                        if (objEventDetail != null && objEventDetail.bIsQtree.Equals("true", StringComparison.OrdinalIgnoreCase))
                        {
                            bFilterPass = m_ObjCFilterEvents.IsFilterPass(m_ObjCRulesData, objEventDetail, ref strPriority, m_FileServerInfo);
                        }
                        if (!bFilterPass)
                        {
                            objEventDetail = null;
                        }
                        if (objEventDetail != null)
                        {
                            try
                            {

                                // Same timestamp normalisation as in the multi-share path, so
                                // records from both paths share one time format.
                                objEventDetail.dateTime = objEventDetail.dateTime.Replace("'", "");
                                DateTime dt = DateTime.Parse(objEventDetail.dateTime);
                                objEventDetail.dateTime = string.Format("{0:yyyy/MM/dd HH:mm:ss}", dt);
                                objEventDetail.dateTime = objEventDetail.dateTime.Replace(" ", "T").Replace("/", "-");
                                objEventDetail.dateTime = "'" + objEventDetail.dateTime + "'";
                            }
                            catch
                            {
                                objEventDetail.dateTime = objEventDetail.dateTime.Replace(" ", "T").Replace("/", "-");
                            }
                            string strOldPath = objEventDetail.OldPath;
                            strOldPath = strOldPath.Replace("/", "\\").TrimStart('/');
                            string strModifyNewPath = objEventDetail.NewPath;
                            strModifyNewPath = objEventDetail.NewPath.Replace("/", "\\").TrimStart('/');

                            // Built after the timestamp rewrite, so the list reflects the final
                            // values of this event.
                            List<string> EventDetailList = GetListFromEventObject(objEventDetail, strOperation);

                            string strPermissionChange = "";
                            if (strOperation == "!RD")
                            {
                                strOperation = "!OP";
                            }
                            if (EventDetailList[5].Contains("Security") || EventDetailList[5].Contains("Property"))
                            {
                                if (EventDetailList[10] != "")
                                {
                                    if (EventDetailList[5].Contains("Security Change (Permissions)"))
                                    {
                                        GetPermissionDiff(EventDetailList);

                                        if (EventDetailList[5] == "Folder Security Change (Permissions)")
                                        {
                                            strOperation = "FDS";
                                        }
                                        else if (EventDetailList[5] == "File Security Change (Permissions)")
                                        {
                                            strOperation = "DS";
                                        }
                                        else if (EventDetailList[5] == "Folder Security Change (Owner)")
                                        {
                                            strOperation = "FOS";
                                        }
                                        else if (EventDetailList[5] == "File Security Change (Owner)")
                                        {
                                            strOperation = "OS";
                                        }
                                        else if (EventDetailList[5].Contains("Folder Property Modified"))
                                        {
                                            strOperation = "FPM";
                                        }
                                        else if (EventDetailList[5] == "File Property Modified")
                                        {
                                            strOperation = "PM";
                                        }
                                    }
                                }
                                else
                                {
                                    if (EventDetailList[5] == "Folder Security Change (Permissions)")
                                    {
                                        strOperation = "FDS";
                                    }
                                    else if (EventDetailList[5] == "File Security Change (Permissions)")
                                    {
                                        strOperation = "DS";
                                    }
                                }
                                // Any "|" in the permission text is turned into ":" so that it
                                // cannot add fields to the pipe-delimited record.
                                strPermissionChange = GetCustomizedPermissionDetail(EventDetailList[5], EventDetailList[10], EventDetailList[11]);
                                strPermissionChange = strPermissionChange.Replace("|", ":");
                                // An empty permission text for a permission change becomes "ACL
                                // changed". A strAdditionaltext set earlier, when the old and new
                                // security were equal, overrides any computed text.
                                if (objEventDetail.What == "Security Change (Permissions)" && strPermissionChange == "")
                                {
                                    strPermissionChange = "ACL changed";
                                }
                                if (strAdditionaltext != "") {
                                    strPermissionChange = strAdditionaltext;
                                }
                            }

                            if (!objEventDetail.dateTime.Contains("T"))
                            {
                                objEventDetail.dateTime = objEventDetail.dateTime.Replace(" ", "T");
                                objEventDetail.dateTime = "'" + objEventDetail.dateTime + "'";
                            }
                            string data_to_send = objEventDetail.dateTime + "|" + objEventDetail.UserName + "|" + strOperation + "Z|";
                            if (strOperation.Contains("RE") || strOperation.Contains("MV"))
                            {
                                data_to_send += strOldPath + "|" + strModifyNewPath + "|";
                            }
                            else
                            {
                                data_to_send += strModifyNewPath + "|" + strOldPath + "|";
                            }
                            // Unlike the multi-share record, the process field here is always the
                            // literal "CIFS" rather than ProcessName.
                            data_to_send += "CIFS|" + strPriority + "|" + objEventDetail.Where + "|" + strPermissionChange + "#";


                            bool bLockTaken = false;
                            try
                            {
                                System.Threading.Monitor.Enter(DDCLock, ref bLockTaken);
                                //Read PII file mime-type contain
                                if (strOperation == "MD" || strOperation == "CR" || strOperation == "MV" || strOperation == "RE")
                                {
                                    string strContentType = "", strRiskLevel = "", strFileOwner = "", strFileOwnerEmail = "";
                                    ReadLPDDC(strModifyNewPath, ref strContentType, ref strRiskLevel, ref strFileOwner, ref strFileOwnerEmail);

                                    data_to_send = data_to_send + "<IXDELOR_SEN>" + strContentType + "<IXDELOR_SEP1>" + strFileOwnerEmail + "<IXDELOR_SEP1>" + strRiskLevel + "<IXDELOR_SEP1>" + strFileOwner;

                                    DDCInfo objDDC = new DDCInfo();
                                    objDDC.FilePath = strModifyNewPath;
                                    objDDC.ContentType = strContentType;
                                    objDDC.RiskLevel = strRiskLevel;
                                    // Uses the most recent matching cache entry to decide whether
                                    // this classification is already cached.
                                    DDCInfo DDCFileContent = m_DDCInfoList.FindLast(dd => dd.FilePath == strModifyNewPath && dd.ContentType == strContentType && dd.RiskLevel == strRiskLevel);
                                    if (DDCFileContent == null)
                                    {
                                        if (m_DDCInfoList.Count() > Macro.DDCInfoList)
                                        {
                                            m_DDCInfoList.RemoveRange(0, Macro.DDCInfoRemove);
                                        }
                                        m_DDCInfoList.Add(objDDC);
                                    }
                                }
                                else if (strOperation == "DE")
                                {
                                    data_to_send = data_to_send + "<IXDELOR_SEN>";
                                    DDCInfo FilePII = m_DDCInfoList.FindLast(dd => dd.FilePath == strModifyNewPath);
                                    if (FilePII != null)
                                    {
                                        m_DDCInfoList.Remove(FilePII);
                                    }
                                }
                                else
                                {
                                    // Same presence-check rule as the multi-share path. Here a
                                    // suppressed RU event also nulls the event, along with the
                                    // empty data_to_send.
                                    DDCInfo FilePII = m_DDCInfoList.FindLast(dd => dd.FilePath == strModifyNewPath);
                                    if (FilePII == null)
                                    {
                                        string strNewContentType = "", strNewRiskLevel = "", strNewFileOwner = "", strNewFileOwnerEmail = "";
                                        ReadLPDDC(strModifyNewPath, ref strNewContentType, ref strNewRiskLevel, ref strNewFileOwner, ref strNewFileOwnerEmail);
                                        data_to_send = data_to_send + "<IXDELOR_SEN>" + strNewContentType + "<IXDELOR_SEP1>" + strNewFileOwnerEmail + "<IXDELOR_SEP1>" + strNewRiskLevel + "<IXDELOR_SEP1>" + strNewFileOwner;

                                        DDCInfo objDDC = new DDCInfo();
                                        objDDC.FilePath = strModifyNewPath;
                                        objDDC.ContentType = strNewContentType;
                                        objDDC.RiskLevel = strNewRiskLevel;
                                        if (m_DDCInfoList.Count() > Macro.DDCInfoList)
                                        {
                                            m_DDCInfoList.RemoveRange(0, Macro.DDCInfoRemove);
                                        }
                                        m_DDCInfoList.Add(objDDC);
                                    }
                                    else
                                    {
                                        string strNewContentType = "", strNewRiskLevel = "", strNewFileOwner = "", strNewFileOwnerEmail = "";
                                        if (strOperation == "RU")
                                        {
                                            if (objEventDetail.UserName != ObjFileServerInfo.DomainUserName) // change by domain user+password
                                            {
                                                ReadLPDDC(strModifyNewPath, ref strNewContentType, ref strNewRiskLevel, ref strNewFileOwner, ref strNewFileOwnerEmail);
                                                data_to_send = data_to_send + "<IXDELOR_SEN>" + strNewContentType + "<IXDELOR_SEP1>" + strNewFileOwnerEmail + "<IXDELOR_SEP1>" + strNewRiskLevel + "<IXDELOR_SEP1>" + strNewFileOwner;
                                            }
                                            else { data_to_send = ""; objEventDetail = null; }
                                        }
                                        else
                                        {
                                            ReadLPDDC(strModifyNewPath, ref strNewContentType, ref strNewRiskLevel, ref strNewFileOwner, ref strNewFileOwnerEmail);
                                            data_to_send = data_to_send + "<IXDELOR_SEN>" + strNewContentType + "<IXDELOR_SEP1>" + strNewFileOwnerEmail + "<IXDELOR_SEP1>" + strNewRiskLevel + "<IXDELOR_SEP1>" + strNewFileOwner;
                                        }
                                    }
                                }
                            }
                            finally { if (bLockTaken) { System.Threading.Monitor.Exit(DDCLock); } }

                            // Same record format and same fallback to strFileDumpNameTemp as the
                            // multi-share path; a successful write also nulls the local event.
                            lock (thisLockForEventInfo)
                            {
                                if (data_to_send != "")
                                {
                                    iTempEventCount++;
                                    iEventCount++;
                                    try
                                    {
                                        int length = data_to_send.Length;
                                        using (BinaryWriter bw = new BinaryWriter(File.Open(strFileDumpName, FileMode.Append)))
                                        {
                                            bw.Write(length);
                                            byte[] buffer = Encoding.Unicode.GetBytes(data_to_send);
                                            bw.Write(buffer);
                                        }
                                        
                                        objEventDetail = null;
                                    }
                                    catch (Exception e1)
                                    {
                                        try
                                        {
                                            int length = data_to_send.Length;
                                            using (BinaryWriter bw = new BinaryWriter(File.Open(strFileDumpNameTemp, FileMode.Append)))
                                            {
                                                bw.Write(length);
                                                byte[] buffer = Encoding.Unicode.GetBytes(data_to_send);
                                                bw.Write(buffer);
                                            }
                                            objEventDetail = null;
                                        }
                                        catch (Exception e2)
                                        {
                                            objCommonTasks.WriteNetAppLog((data_to_send) + " File not Write for send ERROR: " + e2.Message, m_FileServerInfo.FileServerIPOrName, OperatingSystem.NetApp, m_FileServerInfo.str_ErrorFilePath);
                                        }
                                    }
                                    if (iTempEventCount > 1000)
                                    {
                                        double size = m_ObjCommonTasks.GetFileSizeInMB(strFileDumpName);
                                        if (size > 3)
                                        {
                                            string strNewFilename = m_ObjCommonTasks.GetNewFileLocation(strFileDumpName);
                                            File.Move(strFileDumpName, strNewFilename);
                                        }
                                        double sizeTemp = m_ObjCommonTasks.GetFileSizeInMB(strFileDumpNameTemp);
                                        if (sizeTemp > 3)
                                        {
                                            string strNewFilename = m_ObjCommonTasks.GetNewFileLocation(strFileDumpNameTemp);
                                            File.Move(strFileDumpNameTemp, strNewFilename);
                                        }
                                        // The count restarts after each check, so the size check
                                        // runs once per further 1001 records in this call.
                                        iTempEventCount = 0;
                                    }
                                }
                            }

                            // Break stops new iterations with higher indices once ThreadRunning is
                            // false and m_pEventDetail is empty. Iterations already running, and
                            // those with lower indices, still complete.
                            if (!m_FileServerInfo.ThreadRunning &&
                                                    m_pEventDetail.Count == 0)
                            {
                                state.Break();  // break the parallel.foreach
                            }
                        }
                    }
                    }
                    catch (Exception ex)
                    {
                        // Logs the message, for example from a path too short to split or a null
                        // OldPath. Only this event is lost, and the other iterations continue.
                        objCommonTasks.WriteNetAppLog("Catch TrackChanges Error -> " + ex.Message, m_FileServerInfo.FileServerIPOrName, OperatingSystem.NetApp, m_FileServerInfo.str_ErrorFilePath);
                    }
                });
            }
            catch (Exception ex)
            {
                objCommonTasks.WriteNetAppLog("Catch TrackChanges Error -> " + ex.Message, m_FileServerInfo.FileServerIPOrName, OperatingSystem.NetApp, m_FileServerInfo.str_ErrorFilePath);
            }
        }
    }
}
