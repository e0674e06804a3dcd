/*
 * Drains a queue of captured file-server events, filters each one against the loaded rules, and
 * formats each event that passes as a pipe-delimited record. Each record is appended to a
 * GUID-named file in a dump folder as a length prefix followed by UTF-16 text. When the event's
 * share root belongs to a group of several mapped share paths, the event is replayed once per path
 * in the group, and each copy is filtered and written on its own. Every record ends with a
 * sensitivity suffix drawn from the shared scan cache m_DDCInfoList, which is touched only while
 * DDCLock is held; appends and file rotation run under thisLockForExtraEventInfo. Files over 3 MB
 * are moved aside, and after every 500-odd records and at the end the dump files are moved into
 * the Logs folder. A small helper reports whether a given number of seconds has passed since a
 * stored time and then restarts it.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Data;
using System.Linq;
using System.Threading;
using System.Data.SqlClient;
using System.IO;

namespace LogReader
{
    public partial class CLogReader  : IDisposable 
    {
        /// <summary>
        /// Consumes pExtraEventDetail until its Count reaches zero, creating the dump folder first
        /// if it is missing. An exception from a single event is logged and the loop moves to the
        /// next event; an exception outside the loop is logged and ends the call. Either way
        /// m_iThreadCount is decremented exactly once per call.
        /// </summary>
        private void WriteExtraEvent(Queue pExtraEventDetail, string strFileDumpPath, string strLogPath)
        {
            try
            {
                // Counts records written during this call only, so each worker running this method
                // keeps its own count. Passing 500 triggers a move of the dump folder's files and
                // resets the count.
                int icount = 0;
                CEventDetail pEventDetail = null;
                if (!Directory.Exists(strFileDumpPath))
                {
                    Directory.CreateDirectory(strFileDumpPath);
                }

                // A fresh GUID name gives each call its own primary file. EventinfoTemp1.ini has a
                // fixed name and is used only when appending to the primary file throws.
                string uniqueFilename = Guid.NewGuid().ToString();
                string strPath = strFileDumpPath.TrimEnd('\\') + "\\" + uniqueFilename + ".ini";
                string strPath1 = strFileDumpPath.TrimEnd('\\') + "\\" + "EventinfoTemp1.ini";

                // The loop ends as soon as the queue is empty. Items enqueued after that point are
                // left for another call.
                while (pExtraEventDetail.Count > 0)
                {
                    try
                    {
                    if (!m_FileServerInfo.ThreadRunning && pExtraEventDetail.Count == 0)
                        break;
                    if (pExtraEventDetail == null)
                    {
                        Thread.Sleep(3000);
                        continue;
                    }
                    pEventDetail = null;
                    // Dequeue runs under a lock on the queue object itself, so producers that
                    // enqueue must lock the same object for the two to exclude each other.
                    lock (pExtraEventDetail)
                    {
                        pEventDetail = (CEventDetail)pExtraEventDetail.Dequeue();
                    }
                    if (pEventDetail == null)
                    {
                        continue;
                    }

                    // An event with no time stamp or no rule code cannot be dated or classified,
                    // so it is dropped without a log entry.
                    if (string.IsNullOrEmpty(pEventDetail.dateTime) || string.IsNullOrEmpty(pEventDetail.What))
                    {
                        pEventDetail = null;
                        continue;
                    }

                    // What holds the raw rule code at this point. The code is kept in strrulesfile
                    // for the record's type column, and What is replaced by the action name that
                    // GetEventTypeforRuleFile returns.
                    string strrulesfile = pEventDetail.What;

                    if (string.IsNullOrEmpty(strrulesfile.Trim()))
                    {
                        pEventDetail = null;
                        continue;
                    }

                    // Turns the long-path UNC prefix back into a plain UNC root, so
                    // \\?\UNC\srv\data\docs\a.txt becomes \\srv\data\docs\a.txt.
                    pEventDetail.NewPath = pEventDetail.NewPath.Replace("\\\\?\\UNC\\", "\\\\");
                    string strAction = GetEventTypeforRuleFile(strrulesfile);
                    pEventDetail.What = strAction;


                    // strBytes starts as "0" and is passed by reference to every IsFilterPass
                    // call, which can change it; its final value fills the bytes column of the
                    // record.
                    string strBytes = "0";
                    // Splitting a UNC path on backslashes yields two empty entries, then the
                    // server, then the share, so entries 2 and 3 rebuild the share root. For
                    // \\srv\data\docs\a.txt, strReplacePath is \\srv\data and strNewFilePath is
                    // \docs\a.txt. A path with fewer than four entries throws here, and the
                    // per-event catch logs the error and drops the event.
                    string[] pStrRemoveDrive = pEventDetail.NewPath.Split('\\');
                    string strReplacePath = "\\\\" + pStrRemoveDrive[2] + "\\" + pStrRemoveDrive[3];
                    string strNewFilePath = pEventDetail.NewPath.Replace(strReplacePath, "");
                    string strOldFilePath = "";

                    // Only renames and moves carry an old path that needs the same root stripping.
                    // For every other action strOldFilePath stays empty.
                    if (pEventDetail.What == "Rename" || pEventDetail.What == "Move")
                    {
                        pEventDetail.OldPath = pEventDetail.OldPath.Replace("\\\\?\\UNC\\", "\\\\");
                        string[] pOldStrRemoveDrive = pEventDetail.OldPath.Split('\\');                        
                        string strOldReplacePath = "\\\\" + pOldStrRemoveDrive[2] + "\\" + pOldStrRemoveDrive[3];
                        strOldFilePath = pEventDetail.OldPath.Replace(strOldReplacePath, "");
                    }

                    // strContentType, when set, later replaces the detail column of the
                    // single-record output.
                    bool bFilterResult = false;
                    string strContentType = "";

                    // The returned list is read by position: entry 5 holds the category text, and
                    // entries 10 and 11 are handed to GetCustomizedPermissionDetail when the
                    // detail column is built.
                    List<string> listOfPolicyWrite = GetListFromEventObject(pEventDetail, strrulesfile);

                    // A permissions event whose new and old security values are equal is tagged
                    // "ACL changed".
                    if (listOfPolicyWrite[5].Contains("Security Change (Permissions)"))
                    {
                        if (pEventDetail.NewSecurity == pEventDetail.OldSecurity)
                        {
                            strContentType = "ACL changed";
                        }
                        else
                        {
                            // CheckPropertyModifyEvent receives the list itself, and entry 5 is
                            // checked again afterwards. If it now names a property modification,
                            // What becomes "Property Change", and the later GetListFromEventObject
                            // calls see that value.
                            CheckPropertyModifyEvent(listOfPolicyWrite);
                            if(listOfPolicyWrite[5].Contains("Property Modified"))
                            {
                                pEventDetail.What = "Property Change";
                            }
                        }
                    }

                    // With share groups mapped, a NetApp share entry holding one path filters the
                    // event once if that path prefixes the event. An entry holding several paths
                    // that include the event's share root replays the event under every one of
                    // those paths.
                    if (bIsMultiShareMapped)
                    {
                        try
                        {
                            for (int i = 0; i < m_pNetAppShare.Count(); i++)
                            {
                                if (m_pNetAppShare[i].pMultiShare != null)
                                {
                                    // This case only sets bFilterResult, and the event then goes
                                    // through the common formatting further down. A later
                                    // single-path entry that also matches overwrites the result.
                                    if(m_pNetAppShare[i].pMultiShare.Count() == 1 && pEventDetail.NewPath.StartsWith(m_pNetAppShare[i].pMultiShare[0]))
                                    {                                        
                                        bFilterResult = m_ObjCFilterEvents.IsFilterPass(m_ObjCRulesData, pEventDetail, ref strBytes, m_FileServerInfo);
                                    }
                                    else if (m_pNetAppShare[i].pMultiShare.Count() > 1 && m_pNetAppShare[i].pMultiShare.Contains(strReplacePath))
                                    {
                                        // Parsed once, before the replay loop, because dateTime is
                                        // rewritten in quoted form on each passing copy. A parse
                                        // failure throws into the catch at the end of the group
                                        // block.
                                        DateTime dtEventDate = DateTime.Parse(pEventDetail.dateTime);
                                        for (int k = 0; k < m_pNetAppShare[i].pMultiShare.Count(); k++)
                                        {
                                            // The share-relative part is grafted onto each group
                                            // path: group path \\srv2\data plus \docs\a.txt gives
                                            // \\srv2\data\docs\a.txt. The same event object is
                                            // mutated for every copy.
                                            string strMultiShareNewPath = m_pNetAppShare[i].pMultiShare[k] + strNewFilePath;
                                            pEventDetail.NewPath = strMultiShareNewPath;

                                            // Only renames get their old path regrafted. For a
                                            // move, OldPath keeps the value set before the share
                                            // loop.
                                            if (pEventDetail.What == "Rename")
                                            {
                                                string strOldPath = m_pNetAppShare[i].pMultiShare[k] + strOldFilePath;
                                                pEventDetail.OldPath = strOldPath;
                                            }

                                            // Each grafted copy is filtered separately, so a copy
                                            // can be written under one group path and skipped
                                            // under another.
                                            bFilterResult = m_ObjCFilterEvents.IsFilterPass(m_ObjCRulesData, pEventDetail, ref strBytes, m_FileServerInfo);

                                            if (bFilterResult)
                                            {
                                                try
                                                {
                                                    // Produces yyyy-MM-ddTHH:mm:ss wrapped in single
                                                    // quotes, always built from the time parsed before
                                                    // the loop.
                                                    pEventDetail.dateTime = pEventDetail.dateTime.Replace("'", "");

                                                    DateTime dt = dtEventDate;
                                                    pEventDetail.dateTime = string.Format("{0:yyyy/MM/dd HH:mm:ss}", dt);
                                                    pEventDetail.dateTime = pEventDetail.dateTime.Replace(" ", "T").Replace("/", "-");
                                                    pEventDetail.dateTime = "'" + pEventDetail.dateTime + "'";
                                                }
                                                catch
                                                {
                                                    // If formatting fails, spaces and slashes are
                                                    // swapped but no quotes are added here.
                                                    pEventDetail.dateTime = pEventDetail.dateTime.Replace(" ", "T").Replace("/", "-");
                                                }

                                                // Forward slashes in both paths become backslashes
                                                // before the paths go into the record.
                                                string strMultiOldFilePath = pEventDetail.OldPath.Replace("/", "\\").TrimStart('/'); ;
                                                string strMultiModifyNewPath = pEventDetail.NewPath.Replace("/", "\\").TrimStart('/');
                                                
                                                // Rebuilt from the mutated event, so the category
                                                // and detail entries reflect this copy's paths and
                                                // current action.
                                                List<string> listOfPolicyWrite1 = GetListFromEventObject(pEventDetail, strrulesfile);
                                                // "!RD" is written as "!OP". strrulesfile is not
                                                // reset between copies, so later copies pass the
                                                // code chosen here to GetListFromEventObject.
                                                if(strrulesfile == "!RD")
                                                {
                                                    strrulesfile = "!OP";
                                                }

                                                // When entry 10 is set and the category is a
                                                // permissions change, GetPermissionDiff receives the
                                                // list. Entry 5, as it then stands, selects the
                                                // short code: folder or file permissions, owner, or
                                                // property change. With entry 10 empty, only the two
                                                // permissions categories are mapped, and any other
                                                // category keeps the incoming code.
                                                if (listOfPolicyWrite1[10] != "")
                                                {
                                                    if (listOfPolicyWrite1[5].Contains("Security Change (Permissions)"))
                                                    {
                                                        GetPermissionDiff(listOfPolicyWrite1);
                                                        if (listOfPolicyWrite1[5] == "Folder Security Change (Permissions)")
                                                        {
                                                            strrulesfile = "FDS";
                                                        }
                                                        else if (listOfPolicyWrite1[5] == "File Security Change (Permissions)")
                                                        {
                                                            strrulesfile = "DS";
                                                        }
                                                        else if(listOfPolicyWrite1[5] == "Folder Security Change (Owner)")
                                                        {
                                                            strrulesfile = "FOS";
                                                        }
                                                        else if (listOfPolicyWrite1[5] == "File Security Change (Owner)")
                                                        {
                                                            strrulesfile = "OS";
                                                        }
                                                        else if (listOfPolicyWrite1[5].Contains("Folder Property Modified"))
                                                        {
                                                            strrulesfile = "FPM";
                                                        }
                                                        else if (listOfPolicyWrite1[5] == "File Property Modified")
                                                        {
                                                            strrulesfile = "PM";
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    if (listOfPolicyWrite1[5] == "Folder Security Change (Permissions)")
                                                    {
                                                        strrulesfile = "FDS";
                                                    }
                                                    else if (listOfPolicyWrite1[5] == "File Security Change (Permissions)")
                                                    {
                                                        strrulesfile = "DS";
                                                    }
                                                }
                                                
                                                // Pipes inside the detail become colons because the
                                                // record itself is pipe-delimited.
                                                string strDetail = GetCustomizedPermissionDetail(listOfPolicyWrite1[5], listOfPolicyWrite1[10], listOfPolicyWrite1[11]);
                                                strDetail = strDetail.Replace("|", ":");

                                                // A time that still has no T has its spaces replaced
                                                // by T and is wrapped in quotes.
                                                if (!pEventDetail.dateTime.Contains("T"))
                                                {
                                                    pEventDetail.dateTime = pEventDetail.dateTime.Replace(" ", "T");
                                                    pEventDetail.dateTime = "'" + pEventDetail.dateTime + "'";
                                                }

                                                // Record layout is time|user|codeZ|first path|second
                                                // path|process|bytes|Where|detail#. Codes containing
                                                // RE or MV put the old path first; every other code
                                                // puts the new path first.
                                                string strResult = pEventDetail.dateTime + "|" +
                                                                  pEventDetail.UserName + "|" +
                                                                  strrulesfile + "Z|";
                                                if (strrulesfile.Contains("RE") || strrulesfile.Contains("MV"))
                                                {
                                                    strResult += strMultiOldFilePath + "|" +
                                                                strMultiModifyNewPath + "|";
                                                }
                                                else
                                                {
                                                    strResult += strMultiModifyNewPath + "|" +
                                                                 strMultiOldFilePath + "|";
                                                }

                                                // Group copies write the event's process name in
                                                // this column, whereas the single-record output
                                                // writes the literal CIFS.
                                                strResult += pEventDetail.ProcessName + "|" +
                                                    strBytes + "|" +
                                                    pEventDetail.Where + "|" +
                                                    strDetail + "#";

                                                // DDCLock guards m_DDCInfoList and the ReadLPDDC
                                                // calls. The ref flag lets the finally block release
                                                // the lock only if it was actually taken.
                                                bool bIsDDCGrabberLocked = false;                                                

                                                try
                                                {
                                                    Monitor.Enter(DDCLock, ref bIsDDCGrabberLocked);
                                                    // Modify, create, move and rename codes always
                                                    // rescan the file through ReadLPDDC. The content
                                                    // type, policy name, risk level and regex rule are
                                                    // then appended after the <LEP_SEN> marker,
                                                    // separated by <LEP_SEP1>.
                                                    if (strrulesfile == "MD" || strrulesfile == "CR" || strrulesfile == "MV" || strrulesfile == "RE")
                                                    {
                                                        string strContentType1 = "";
                                                        string strRiskLevel = "";
                                                        string strRegexRule = "";
                                                        string strPolicyName = "";


                                                        ReadLPDDC(strMultiModifyNewPath, ref strContentType1, ref strRiskLevel, ref strRegexRule, ref strPolicyName);
                                                        strResult += "<LEP_SEN>" + strContentType1 + "<LEP_SEP1>" + strPolicyName + "<LEP_SEP1>" + strRiskLevel + "<LEP_SEP1>" + strRegexRule;
                                                        DDCInfo pDDCF = new DDCInfo();
                                                        pDDCF.FilePath = strMultiModifyNewPath;
                                                        pDDCF.ContentType = strContentType1;
                                                        pDDCF.RiskLevel = strRiskLevel;

                                                        // A cache entry is added only when no existing entry
                                                        // has the same path, content type and risk level.
                                                        // Once the list holds more than Macro.DDCInfoList
                                                        // entries, the first Macro.DDCInfoRemove entries,
                                                        // which are the earliest added, are removed before
                                                        // the add.
                                                        DDCInfo ExistsPDDCFFileOld = m_DDCInfoList.Find(dd => dd.FilePath == strMultiModifyNewPath && dd.ContentType == strContentType1 && dd.RiskLevel == strRiskLevel);
                                                        if (ExistsPDDCFFileOld == null)
                                                        {
                                                            if (m_DDCInfoList.Count() > Macro.DDCInfoList)
                                                            {
                                                                m_DDCInfoList.RemoveRange(0, Macro.DDCInfoRemove);
                                                            }
                                                            m_DDCInfoList.Add(pDDCF);
                                                        }
                                                    }
                                                    else if (strrulesfile == "DE")
                                                    {
                                                        // A delete writes a bare marker with no sensitivity
                                                        // fields and drops the most recent cache entry for
                                                        // that path.
                                                        strResult += "<LEP_SEN>";
                                                        //Delete
                                                        DDCInfo ExistsPDDCFFile1 = m_DDCInfoList.FindLast(dd => dd.FilePath == strMultiModifyNewPath);
                                                        if (ExistsPDDCFFile1 != null)
                                                        {
                                                            m_DDCInfoList.Remove(ExistsPDDCFFile1);
                                                        }
                                                    }
                                                    else   // Fetch existing record
                                                    {

                                                        // Any other code reuses the most recent cached scan
                                                        // for the path and calls ReadLPDDC only on a miss.
                                                        DDCInfo ExistsPDDCFFile1 = m_DDCInfoList.FindLast(dd => dd.FilePath == strMultiModifyNewPath);
                                                        if (ExistsPDDCFFile1 == null)
                                                        {
                                                            //read ddc
                                                            string strContentType1 = "";
                                                            string strRiskLevel = "";
                                                            string strRegexRule = "";
                                                            string strPolicyName = "";
                                                            ReadLPDDC(strMultiModifyNewPath, ref strContentType1, ref strRiskLevel, ref strRegexRule, ref strPolicyName);
                                                            strResult += "<LEP_SEN>" + strContentType1 + "<LEP_SEP1>" + strPolicyName + "<LEP_SEP1>" + strRiskLevel + "<LEP_SEP1>" + strRegexRule;
                                                            DDCInfo pDDCF = new DDCInfo();
                                                            pDDCF.FilePath = strMultiModifyNewPath;
                                                            pDDCF.ContentType = strContentType1;
                                                            pDDCF.RiskLevel = strRiskLevel;

                                                            if (m_DDCInfoList.Count() > Macro.DDCInfoList)
                                                            {
                                                                m_DDCInfoList.RemoveRange(0, Macro.DDCInfoRemove);
                                                            }
                                                            m_DDCInfoList.Add(pDDCF);
                                                        }
                                                        else
                                                        {
                                                            // A cache hit stores no policy name or regex rule,
                                                            // so those two fields are written empty.
                                                            strResult += "<LEP_SEN>" + ExistsPDDCFFile1.ContentType + "<LEP_SEP1>" + "<LEP_SEP1>" + ExistsPDDCFFile1.RiskLevel + "<LEP_SEP1>";
                                                        }


                                                    }

                                                }
                                                finally
                                                {
                                                    if (bIsDDCGrabberLocked)
                                                        Monitor.Exit(DDCLock);
                                                }

                                                // The append, the size checks and the moves all run
                                                // under thisLockForExtraEventInfo, so no other
                                                // holder of that lock can move a file while this
                                                // record is being appended.
                                                bool bIsexportEvents = false;
                                                try
                                                {
                                                    Monitor.Enter(thisLockForExtraEventInfo, ref bIsexportEvents);

                                                    icount++;

                                                    try
                                                    {
                                                        // Written as a four-byte character count followed by
                                                        // the UTF-16 text, so a reader takes twice the count
                                                        // in bytes. For example, "ab#" gives a count of 3
                                                        // and 6 bytes of text.
                                                        int count = strResult.Length;

                                                        using (BinaryWriter fwriter = new BinaryWriter(File.Open(strPath, FileMode.Append)))
                                                        {
                                                            fwriter.Write(count);
                                                            byte[] infoBytes = System.Text.Encoding.Unicode.GetBytes(strResult);
                                                            fwriter.Write(infoBytes);
                                                        }
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        // If the primary file cannot be opened or written,
                                                        // the record goes to the fallback file. If that also
                                                        // fails, the record text and error are logged and
                                                        // the record is not stored.
                                                        try
                                                        {
                                                            int count = strResult.Length;

                                                            using (BinaryWriter fwriter = new BinaryWriter(File.Open(strPath1, FileMode.Append)))
                                                            {
                                                                fwriter.Write(count);
                                                                byte[] infoBytes = System.Text.Encoding.Unicode.GetBytes(strResult);
                                                                fwriter.Write(infoBytes);
                                                            }
                                                        }
                                                        catch (Exception ex1)
                                                        {
                                                            m_ObjCommonTasks.WriteNetAppLog(strResult + " File not Write for send ERROR: " + ex1.Message, m_FileServerInfo.FileServerIPOrName, OperatingSystem.NetApp, m_FileServerInfo.str_ErrorFilePath);
                                                        }
                                                    }

                                                    // A file over 3 MB is moved to the location
                                                    // GetNewFileLocation returns, so the next append
                                                    // creates a fresh file under the same name. The
                                                    // fallback file is checked the same way.
                                                    double FilesizePathMB = m_ObjCommonTasks.GetFileSizeInMB(strPath);
                                                    if (FilesizePathMB > 3)
                                                    {
                                                        string FilePath = m_ObjCommonTasks.GetNewFileLocation(strPath);
                                                        File.Move(strPath, FilePath);
                                                    }

                                                    double FilesizePathMB1 = m_ObjCommonTasks.GetFileSizeInMB(strPath1);
                                                    if (FilesizePathMB1 > 3)
                                                    {
                                                        string FilePath1 = m_ObjCommonTasks.GetNewFileLocation(strPath1);
                                                        File.Move(strPath1, FilePath1);
                                                    }
                                                }
                                                finally
                                                {
                                                    if (bIsexportEvents)
                                                    {
                                                        Monitor.Exit(thisLockForExtraEventInfo);
                                                    }
                                                }

                                                // Once more than 500 records are written, every file
                                                // in the dump folder is moved to Logs and this
                                                // call's count starts again.
                                                if (icount > 500)
                                                {
                                                    MoveLogFiles(strFileDumpPath, m_FileServerInfo.DllCurrentPath + "\\Logs");
                                                    icount = 0;
                                                }
                                                // Inside the replay loop, this break only ends the
                                                // remaining copies of this event.
                                                if (!m_FileServerInfo.ThreadRunning && pExtraEventDetail.Count == 0)
                                                    break;
                                            }
                                        }
                                        // Clearing the event and leaving the share loop keeps the
                                        // common path below from writing the original, ungrafted
                                        // event a second time.
                                        pEventDetail = null;
                                        break;
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Any exception while handling share groups falls back to one filter
                            // pass on the event as it stands, which may already be a grafted copy.
                            // The common path below then writes it.
                            bFilterResult = m_ObjCFilterEvents.IsFilterPass(m_ObjCRulesData, pEventDetail, ref strBytes, m_FileServerInfo);
                        }
                    }

                    if (!bIsMultiShareMapped)
                    {
                        // Without share groups, every event gets exactly one filter pass here.
                        bFilterResult = m_ObjCFilterEvents.IsFilterPass(m_ObjCRulesData, pEventDetail, ref strBytes, m_FileServerInfo);
                    }

                    // Events flagged as qtree are filtered again whatever the share mapping, and
                    // this later result decides.
                    if (pEventDetail != null && pEventDetail.bIsQtree.Equals("true", StringComparison.OrdinalIgnoreCase))
                    {
                        bFilterResult = m_ObjCFilterEvents.IsFilterPass(m_ObjCRulesData, pEventDetail, ref strBytes, m_FileServerInfo);
                    }

                    // Null here means a share group has already written its copies, or the event
                    // was cleared.
                    if (pEventDetail == null)
                    {
                        continue;
                    }
                    // The single-record path mirrors the group formatting. It takes the time from
                    // the event itself and writes CIFS in the process column.
                    if (bFilterResult)
                    {
                        try
                        {
                            // Quotes left by an earlier reformat are stripped so the value can be
                            // parsed. A value that does not parse falls to the catch, which swaps
                            // the separators but adds no quotes.
                            pEventDetail.dateTime = pEventDetail.dateTime.Replace("'", "");

                            DateTime dt = DateTime.Parse(pEventDetail.dateTime);
                            pEventDetail.dateTime = string.Format("{0:yyyy/MM/dd HH:mm:ss}", dt);
                            pEventDetail.dateTime = pEventDetail.dateTime.Replace(" ", "T").Replace("/", "-");
                            pEventDetail.dateTime = "'" + pEventDetail.dateTime + "'";
                        }
                        catch
                        {
                            pEventDetail.dateTime = pEventDetail.dateTime.Replace(" ", "T").Replace("/", "-");
                        }

                        // strOldFilePath now holds the full old path for output, replacing the
                        // share-relative value computed earlier.
                        strOldFilePath = pEventDetail.OldPath.Replace("/", "\\").TrimStart('/'); ;
                        string strModifyNewPath = pEventDetail.NewPath.Replace("/", "\\").TrimStart('/');

                        // Built after the action may have become "Property Change", so entry 5
                        // reflects that.
                        List<string> listOfPolicyWrite1 = GetListFromEventObject(pEventDetail, strrulesfile);

                        if (strrulesfile == "!RD")
                        {
                            strrulesfile = "!OP";
                        }

                        if (listOfPolicyWrite1[10] != "")
                        {
                            if (listOfPolicyWrite1[5].Contains("Security Change (Permissions)"))
                            {
                                GetPermissionDiff(listOfPolicyWrite1);
                                if (listOfPolicyWrite1[5] == "Folder Security Change (Permissions)")
                                {
                                    strrulesfile = "FDS";
                                }
                                else if (listOfPolicyWrite1[5] == "File Security Change (Permissions)")
                                {
                                    strrulesfile = "DS";
                                }
                                else if (listOfPolicyWrite1[5] == "Folder Security Change (Owner)")
                                {
                                    strrulesfile = "FOS";
                                }
                                else if (listOfPolicyWrite1[5] == "File Security Change (Owner)")
                                {
                                    strrulesfile = "OS";
                                }
                                else if (listOfPolicyWrite1[5].Contains("Folder Property Modified"))
                                {
                                    strrulesfile = "FPM";
                                }
                                else if (listOfPolicyWrite1[5] == "File Property Modified")
                                {
                                    strrulesfile = "PM";
                                }
                            }
                        }
                        else
                        {
                            if (listOfPolicyWrite1[5] == "Folder Security Change (Permissions)")
                            {
                                strrulesfile = "FDS";
                            }
                            else if (listOfPolicyWrite1[5] == "File Security Change (Permissions)")
                            {
                                strrulesfile = "DS";
                            }
                        }
                        

                        string strDetail = GetCustomizedPermissionDetail(listOfPolicyWrite1[5], listOfPolicyWrite1[10], listOfPolicyWrite1[11]);
                        strDetail = strDetail.Replace("|", ":");

                        // A permissions event whose computed detail is empty still gets the text
                        // "ACL changed".
                        if(pEventDetail.What == "Security Change (Permissions)" && strDetail == "")
                        {
                            strDetail = "ACL changed";
                        }

                        // The tag set when old and new security were equal overrides any computed
                        // detail.
                        if(strContentType != "")
                        {
                            strDetail = strContentType;
                        }

                        if (!pEventDetail.dateTime.Contains("T"))
                        {
                            pEventDetail.dateTime = pEventDetail.dateTime.Replace(" ", "T");
                            pEventDetail.dateTime = "'" + pEventDetail.dateTime + "'";
                        }

                        string strResult = pEventDetail.dateTime + "|" +
                                          pEventDetail.UserName + "|" +
                                          strrulesfile + "Z|";
                        // Same column order as the group output: codes containing RE or MV write
                        // the old path first.
                        if (strrulesfile.Contains("RE")|| strrulesfile.Contains("MV"))
                        {
                            strResult += strOldFilePath + "|" +
                                        strModifyNewPath + "|";
                        }
                        else
                        {
                            strResult += strModifyNewPath + "|" +
                                         strOldFilePath + "|";
                        }

                        strResult += "CIFS|" +
                            strBytes + "|" +
                            pEventDetail.Where + "|" +
                            strDetail + "#";


                        // Same cache handling as the group path, keyed on the full new path of the
                        // event.
                        bool bIsDDCGrabberLocked = false;

                        try
                        {
                            Monitor.Enter(DDCLock, ref bIsDDCGrabberLocked);
                            if (strrulesfile == "MD" || strrulesfile == "CR" || strrulesfile == "MV" || strrulesfile == "RE")
                            {
                                string strContentType1 = "";
                                string strRiskLevel = "";
                                string strRegexRule = "";
                                string strPolicyName = "";


                                ReadLPDDC(strModifyNewPath, ref strContentType1, ref strRiskLevel, ref strRegexRule, ref strPolicyName);
                                strResult += "<LEP_SEN>" + strContentType1 + "<LEP_SEP1>" + strPolicyName + "<LEP_SEP1>" + strRiskLevel + "<LEP_SEP1>" + strRegexRule;

                                DDCInfo pDDCF = new DDCInfo();
                                pDDCF.FilePath = strModifyNewPath;
                                pDDCF.ContentType = strContentType1;
                                pDDCF.RiskLevel = strRiskLevel;

                                DDCInfo ExistsPDDCFFileOld = m_DDCInfoList.Find(dd => dd.FilePath == strModifyNewPath && dd.ContentType == strContentType1 && dd.RiskLevel == strRiskLevel);
                                if (ExistsPDDCFFileOld == null)
                                {
                                    if (m_DDCInfoList.Count() > Macro.DDCInfoList)
                                    {
                                        m_DDCInfoList.RemoveRange(0, Macro.DDCInfoRemove);
                                    }
                                    m_DDCInfoList.Add(pDDCF);
                                }
                            }
                            else if (strrulesfile == "DE")
                            {
                                strResult += "<LEP_SEN>";
                                //Delete
                                DDCInfo ExistsPDDCFFile1 = m_DDCInfoList.FindLast(dd => dd.FilePath == strModifyNewPath);
                                if(ExistsPDDCFFile1 != null)
                                {
                                    m_DDCInfoList.Remove(ExistsPDDCFFile1);
                                }
                            }
                            else   // Fetch existing record
                            {

                                DDCInfo ExistsPDDCFFile1 = m_DDCInfoList.FindLast(dd => dd.FilePath == strModifyNewPath);
                                if (ExistsPDDCFFile1 == null)
                                {
                                    //read ddc
                                    string strContentType1 = "";
                                    string strRiskLevel = "";
                                    string strRegexRule = "";
                                    string strPolicyName = "";
                                    ReadLPDDC(strModifyNewPath, ref strContentType1, ref strRiskLevel, ref strRegexRule, ref strPolicyName);
                                    strResult += "<LEP_SEN>" + strContentType1 + "<LEP_SEP1>" + strPolicyName + "<LEP_SEP1>" + strRiskLevel + "<LEP_SEP1>" + strRegexRule;

                                    DDCInfo pDDCF = new DDCInfo();
                                    pDDCF.FilePath = strModifyNewPath;
                                    pDDCF.ContentType = strContentType1;
                                    pDDCF.RiskLevel = strRiskLevel;

                                    if (m_DDCInfoList.Count() > Macro.DDCInfoList)
                                    {
                                        m_DDCInfoList.RemoveRange(0, Macro.DDCInfoRemove);
                                    }
                                    m_DDCInfoList.Add(pDDCF);
                                }
                                else
                                {
                                    strResult += "<LEP_SEN>" + ExistsPDDCFFile1.ContentType + "<LEP_SEP1>" + "<LEP_SEP1>" + ExistsPDDCFFile1.RiskLevel + "<LEP_SEP1>";
                                }


                            }

                        }
                        finally
                        {
                            if (bIsDDCGrabberLocked)
                                Monitor.Exit(DDCLock);
                        }

                        bool bIsexportEvents = false;
                        try
                        {
                            Monitor.Enter(thisLockForExtraEventInfo, ref bIsexportEvents);
                            icount++;

                            try
                            {
                                // Same length-prefixed UTF-16 layout as the group output, so both
                                // kinds of record can be read with one reader.
                                int count = strResult.Length;

                                using (BinaryWriter fwriter = new BinaryWriter(File.Open(strPath, FileMode.Append)))
                                {
                                    fwriter.Write(count);
                                    byte[] infoBytes = System.Text.Encoding.Unicode.GetBytes(strResult);
                                    fwriter.Write(infoBytes);
                                }

                                pEventDetail = null;
                            }
                            catch (Exception ex)
                            {
                                try
                                {
                                    int count = strResult.Length;

                                    using (BinaryWriter fwriter = new BinaryWriter(File.Open(strPath1, FileMode.Append)))
                                    {
                                        fwriter.Write(count);
                                        byte[] infoBytes = System.Text.Encoding.Unicode.GetBytes(strResult);
                                        fwriter.Write(infoBytes);
                                    }

                                    pEventDetail = null;
                                }
                                catch (Exception ex1)
                                {
                                    m_ObjCommonTasks.WriteNetAppLog(strResult + " File not Write for send ERROR: " + ex1.Message, m_FileServerInfo.FileServerIPOrName, OperatingSystem.NetApp, m_FileServerInfo.str_ErrorFilePath);
                                }
                            }

                            // Rotation runs after every append, including one that fell back to
                            // the second file.
                            double FilesizePathMB = m_ObjCommonTasks.GetFileSizeInMB(strPath);
                            if (FilesizePathMB > 3)
                            {
                                string FilePath = m_ObjCommonTasks.GetNewFileLocation(strPath);
                                File.Move(strPath, FilePath);
                            }

                            double FilesizePathMB1 = m_ObjCommonTasks.GetFileSizeInMB(strPath1);
                            if (FilesizePathMB1 > 3)
                            {
                                string FilePath1 = m_ObjCommonTasks.GetNewFileLocation(strPath1);
                                File.Move(strPath1, FilePath1);
                            }
                        }
                        finally
                        {
                            if (bIsexportEvents)
                            {
                                Monitor.Exit(thisLockForExtraEventInfo);
                            }
                        }

                        if (icount > 500)
                        {
                            MoveLogFiles(strFileDumpPath, m_FileServerInfo.DllCurrentPath + "\\Logs");
                            icount = 0;
                        }
                        // Ends early only when ThreadRunning is false and nothing is left in the
                        // queue.
                        if (!m_FileServerInfo.ThreadRunning && pExtraEventDetail.Count == 0)
                            break;
                    }

                    }
                    catch (Exception ex)
                    {
                        // Per-event failures, such as a short path or an unparsable time, are
                        // logged here and the loop continues with the next event.
                        m_ObjCommonTasks.WriteNetAppLog("Catch WriteExtraEvent Error -> " + ex.Message, m_FileServerInfo.FileServerIPOrName, OperatingSystem.NetApp, m_FileServerInfo.str_ErrorFilePath);
                    }
                }

                // Remaining dump files go to Logs at the end. The dump folder is deleted only if
                // at least one file moved; Directory.Delete throws on a non-empty folder, and the
                // outer catch logs that.
                var bVal = MoveLogFiles(strFileDumpPath, m_FileServerInfo.DllCurrentPath + "\\Logs");
                if (bVal)
                    Directory.Delete(strFileDumpPath);

                // Decremented on normal exit, while the outer catch decrements on failure. The
                // delete comes first, so a throwing delete skips this line and the count still
                // drops only once.
                m_iThreadCount--;
               

            }
            catch (Exception ex)
            {
                m_ObjCommonTasks.WriteNetAppLog("Catch WriteExtraEvent Error -> " + ex.Message, m_FileServerInfo.FileServerIPOrName, OperatingSystem.NetApp, m_FileServerInfo.str_ErrorFilePath);
                m_iThreadCount--;
            }
        }

        /// <summary>
        /// Moves every file directly inside str_Source to str_Destination, naming each one
        /// EventInfo.ini followed by a new GUID and .ini so the names stay distinct. The
        /// destination folder is not created here. Returns true if at least one file moved; any
        /// exception stops the loop and is swallowed, leaving the files not yet moved in place.
        /// </summary>
        private bool MoveLogFiles(string str_Source, string str_Destination)
        {
            bool bMove = false;
            try
            {
                string[] strFile = Directory.GetFiles(str_Source);

                if (strFile.Count() != 0)
                {
                    foreach (string fileItem in strFile)
                    {
                        string strFileName = Guid.NewGuid().ToString();

                        File.Move(fileItem, str_Destination.TrimEnd('\\') + "\\" + "EventInfo.ini" +
                            strFileName + ".ini");
                        bMove = true;
                    }
                }
            }
            catch(Exception ex)
            {

            }

            return bMove;
        }
        /// <summary>
        /// Returns true when more than iTimeIntervalInSec seconds have passed since dReadTime, and
        /// then resets dReadTime to now, so repeated calls return true at most once per interval.
        /// With dReadTime 12 seconds ago and an interval of 10, it returns true and restarts the
        /// timer; at exactly 10 seconds it returns false, because the test is strictly greater.
        /// </summary>
        public bool CheckTimeIntervalInSec(int iTimeIntervalInSec, ref DateTime dReadTime)
        {
            bool isIntervalExceeds = false;

            try
            {
                double iTimeDifference;

                // Uses local time from DateTime.Now, the same clock used to reset dReadTime.
                iTimeDifference = (DateTime.Now - dReadTime).TotalSeconds;

                if (iTimeDifference > iTimeIntervalInSec)
                {
                    isIntervalExceeds = true;
                    dReadTime = System.DateTime.Now;
                }

            }
            catch (System.Exception ex)
            {

                // A failure is logged with empty server and error-path arguments, and false is
                // returned.
                m_ObjCommonTasks.WriteNetAppLog("Catch CheckRuleFileUpdate Error -> " + ex.Message, "", OperatingSystem.NetApp, "");
            }

            return isIntervalExceeds;
        }
    }
}
