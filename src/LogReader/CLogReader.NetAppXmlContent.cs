/*
 * Parses an XML string of audit events and turns the qualifying ones into event records for the
 * rest of the reader. Each event's named Data entries are copied into a CRawEventDetail. A chain
 * of filters can drop the event on the way: entry count, name patterns, open flags, excluded
 * users, timestamps and event codes. Survivors have their paths resolved through
 * GetActualFilePath, are converted with FillEventDetail, and then go one of two ways. They either
 * feed the extended-attribute and DDC caches, or pass duplicate checks and are written to dump
 * files (when bDataDump is set) or batched into the shared m_pEventDetail queue. Any exception
 * hands the whole string to ReadXMLFileSec instead.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace LogReader
{
    public partial class CLogReader : IDisposable
    {
        /// <summary>
        /// The parameter holds the XML text itself, not a stream; it is wrapped into one below. The
        /// method returns nothing: results leave through InsertFiltredData, the dump files, the
        /// shared queue, the DDC and extended-attribute lists, and a log write.
        /// </summary>
        private void ReadNetAppXMLFileContent(String contentStream)
        {
            try
            {
                // A malformed document or one that does not match the Events type throws here,
                // which lands in the catch block and reroutes the same text to ReadXMLFileSec.
                XmlSerializer serializer = new XmlSerializer(typeof(Events));
                Events pEvents = new Events();
                Stream stream = GenerateStreamFromString(contentStream);

                pEvents = (Events)serializer.Deserialize(stream);

                // Qualifying events collect here first and are moved to the shared m_pEventDetail
                // in batches, so the shared lock is taken once per batch rather than once per
                // event.
                Queue pEventDetail = Queue.Synchronized(new Queue());

                // Dump-mode accumulator: each emitted event appends one tagged record, and
                // iBufferCount decides when the text is flushed to a file.
                String strBuffer = "";
                int iBufferCount = 0;
                // With m_FileServerInfo null, the null-conditional yields null and the folder
                // becomes "\DumpData" alone; the creation steps below are skipped in that case.
                string sDumpFolder = m_FileServerInfo?.DllCurrentPath + "\\DumpData";
                // A sibling text file next to the folder, e.g. DllCurrentPath "C:\Svc" gives
                // folder "C:\Svc\DumpData" and file "C:\Svc\DumpData.txt"; this method only makes
                // sure it exists and never writes to it.
                string sFilePath = sDumpFolder + ".txt";
                if (m_FileServerInfo != null)
                {
                    if (!Directory.Exists(sDumpFolder))
                    {
                        Directory.CreateDirectory(sDumpFolder);
                    }
                }

                if (m_FileServerInfo != null)
                {
                    if (!File.Exists(sFilePath))
                    {
                        // Appending an empty string creates the file with no content when it is
                        // missing.
                        File.AppendAllText(sFilePath, "");
                    }
                }

                foreach (var itm in pEvents.EventList)
                {

                    // Events without an EventData element are ignored entirely.
                    if (itm.EventData != null)
                    {
                        // Only events carrying more than four Data entries go on, except "Unlink
                        // Object", which is also accepted with exactly four. For example, four
                        // entries on "Open Object" are skipped, while four on "Unlink Object" are
                        // kept.
                        if (itm.EventData.Data.Count > 4 || (itm.EventData.Data.Count == 4 && itm.System.EventName == "Unlink Object"))
                        {

                            // Set when ObjectType is neither "File" nor "Stream"; it is passed to
                            // every GetActualFilePath call for this event.
                            bool bIsDir = false;


                            CRawEventDetail ObjRawEventDetail = new CRawEventDetail();

                            var objectnames = itm.EventData.Data.Where(dt => dt.Name == "ObjectName");
                            if (objectnames != null && objectnames.Count() > 0)
                            {
                                // The item name is the text after the last '/', e.g.
                                // "/vol/share/a/b.txt" gives "b.txt", while NewPath keeps the full
                                // string; a FileName entry later overrides both.
                                ObjRawEventDetail.ItemName = objectnames.First().data.Split('/').Last();
                                ObjRawEventDetail.NewPath = objectnames.First().data;
                                // The event is dropped when the name matches any listed suffix, or
                                // when the full path contains ':' or "/." (any segment starting
                                // with a dot). Because && binds tighter than ||, the "ct" suffix
                                // only excludes names without "contact": "act" is dropped,
                                // "contact" is kept. The "pi" suffix drops names such as "api".
                                if (ObjRawEventDetail.ItemName.EndsWith(".pslock", StringComparison.OrdinalIgnoreCase) ||
                                    ObjRawEventDetail.ItemName.EndsWith(".~PSTMP", StringComparison.OrdinalIgnoreCase) ||
                                    objectnames.First().data.Contains(":") || objectnames.First().data.Contains("/.")
                                    || ObjRawEventDetail.ItemName.EndsWith("/.DS_Store", StringComparison.OrdinalIgnoreCase) ||
                                    ObjRawEventDetail.ItemName.EndsWith(";/") ||
                                    ObjRawEventDetail.ItemName.EndsWith("lp_ddc", StringComparison.OrdinalIgnoreCase) ||
                                    ObjRawEventDetail.ItemName.EndsWith("lp_comp", StringComparison.OrdinalIgnoreCase) ||
                                    ObjRawEventDetail.ItemName.EndsWith("ct", StringComparison.OrdinalIgnoreCase) && !ObjRawEventDetail.ItemName.Contains("contact") ||
                                     ObjRawEventDetail.ItemName.EndsWith("pi", StringComparison.OrdinalIgnoreCase) || ObjRawEventDetail.ItemName.EndsWith("DATE_SIZE", StringComparison.OrdinalIgnoreCase))
                                {
                                    continue;
                                }
                            }
                            ObjRawEventDetail.EventName = itm.System.EventName;

                            // "File" and "Stream" both become ItemType "File"; any other value
                            // counts as a folder. With no ObjectType entry at all, ItemType stays
                            // null, which the rename branch further down relies on.
                            var objtypes = itm.EventData.Data.Where(dt => dt.Name == "ObjectType");
                            if (objtypes != null && objtypes.Count() > 0)
                            {
                                if (objtypes.First().data == "File")
                                {
                                    ObjRawEventDetail.ItemType = "File";
                                }
                                else if (objtypes.First().data == "Stream")
                                {
                                    ObjRawEventDetail.ItemType = "File";
                                }
                                else
                                {
                                    bIsDir = true;
                                    // This overwrites the Data entry inside the deserialized event
                                    // as well, not only the copy in ObjRawEventDetail.
                                    objtypes.First().data = "Folder";
                                    ObjRawEventDetail.ItemType = objtypes.First().data;
                                }
                            }

                            var handleids = itm.EventData.Data.Where(dt => dt.Name == "HandleID");
                            if (handleids != null && handleids.Count() > 0)
                            {
                                ObjRawEventDetail.HandleID = handleids.First().data;
                            }

                            // The empty default lets the Contains and equality tests on Attribute
                            // below run when the event has no Attributes entry.
                            ObjRawEventDetail.Attribute = "";
                            var attributes = itm.EventData.Data.Where(dt => dt.Name == "Attributes");
                            if (attributes != null && attributes.Count() > 0)
                            {
                                ObjRawEventDetail.Attribute = attributes.First().data;
                            }

                            // A file open is dropped when its attributes include "Create;" and its
                            // handle ID does not end in "000"; the EndsWith call expects a
                            // HandleID entry to have been found above.
                            if (ObjRawEventDetail.EventName == "Open Object" && ObjRawEventDetail.ItemType == "File" && !ObjRawEventDetail.HandleID.EndsWith("000")
                                && ObjRawEventDetail.Attribute.Contains("Create;"))
                            {
                                continue;

                            }
                            // Successful folder opens are dropped unless the attribute string
                            // matches this exact text, trailing space included; failed folder
                            // opens always continue.
                            if (ObjRawEventDetail.EventName == "Open Object" && ObjRawEventDetail.ItemType == "Folder" &&
                                itm.System.Result.Contains("Success")
                             && ObjRawEventDetail.Attribute != "Set Attributes; Create; Fail if exists; Open a directory; ")
                            {
                                continue;

                            }
                            var subjectDomainNames = itm.EventData.Data.Where(dt => dt.Name == "SubjectDomainName");
                            if (subjectDomainNames != null && subjectDomainNames.Count() > 0)
                            {
                                ObjRawEventDetail.UserName = subjectDomainNames.First().data;
                                var subjectusernames = itm.EventData.Data.Where(dt => dt.Name == "SubjectUserName").First();
                                ObjRawEventDetail.UserName = ObjRawEventDetail.UserName + "\\" + subjectusernames.data;
                                // When the exclusion switch in LinuxParser is on, events from any
                                // user in its IExUser list are skipped.
                                if (LogReader.LinuxParser.bExUser && LogReader.LinuxParser.IExUser.Contains(subjectusernames.data))
                                {
                                    continue;
                                }
                            }

                            // The time is converted to local and formatted with the current
                            // culture; the MD check further down parses this string back with
                            // DateTime.Parse.
                            ObjRawEventDetail.CreatedateTime = itm.System.TimeCreated.SystemTime.ToLocalTime().ToString();
                            ObjRawEventDetail.Result = itm.System.Result;
                            // "Audit Success" maps to "Success" and "Audit Failure" to "Denied";
                            // any other result text passes through unchanged.
                            if (ObjRawEventDetail.Result == "Audit Success")
                                ObjRawEventDetail.Result = "Success";
                            else if (ObjRawEventDetail.Result == "Audit Failure")
                                ObjRawEventDetail.Result = "Denied";

                            ObjRawEventDetail.ProcessName = "CIFS";

                            // The DesiredAccess text is kept in DesiserAttribute; it decides the
                            // extended-attribute handling after conversion.
                            var desiredAttributes = itm.EventData.Data.Where(dt => dt.Name == "DesiredAccess");
                            if (desiredAttributes != null && desiredAttributes.Count() > 0)
                            {
                                ObjRawEventDetail.DesiserAttribute = desiredAttributes.First().data;
                            }


                            var informationSet = itm.EventData.Data.Where(dt => dt.Name == "InformationSet");
                            if (informationSet != null && informationSet.Count() > 0)
                            {
                                ObjRawEventDetail.InformationSet = informationSet.First().data;
                                // Events whose information set includes a last-modified-time
                                // change are skipped.
                                if (ObjRawEventDetail.InformationSet.Contains("Last Modified Time; "))
                                {
                                    continue;
                                }
                            }
                            // When a FileName entry exists it replaces the name and path taken
                            // from ObjectName.
                            var eventfilenames = itm.EventData.Data.Where(dt => dt.Name == "FileName");
                            if (eventfilenames != null && eventfilenames.Count() > 0)
                            {
                                ObjRawEventDetail.ItemName = eventfilenames.First().data.Split(new char[] { '/' }).Last();
                                ObjRawEventDetail.NewPath = eventfilenames.First().data;

                            }

                            var subjectIPs = itm.EventData.Data.Where(dt => dt.Name == "SubjectIP");
                            if (subjectIPs != null && subjectIPs.Count() > 0)
                            {
                                ObjRawEventDetail.IP = subjectIPs.First().data;
                            }

                            // For renames, NewPath comes from the NewPath entry, while OldPath and
                            // the item name come from the OldPath entry.
                            if (ObjRawEventDetail.EventName == "Rename Object")
                            {
                                var NewPaths = itm.EventData.Data.Where(dt => dt.Name == "NewPath").First();
                                if (NewPaths != null)
                                {
                                    ObjRawEventDetail.NewPath = NewPaths.data;
                                }

                                var OldPaths = itm.EventData.Data.Where(dt => dt.Name == "OldPath").First();
                                if (OldPaths != null)
                                {
                                    ObjRawEventDetail.ItemName = OldPaths.data.Split(new char[] { '/' }).Last();
                                    ObjRawEventDetail.OldPath = OldPaths.data;
                                }

                            }
                            // Set only for an MD event on an existing file written within five
                            // seconds of the event; it lets that event through the duplicate check
                            // further down.
                            bool bFile = false;
                            // Reads take a short route: the code becomes "RU", only NewPath is
                            // resolved, MakeNetAppEventsName is not called, and no "F" prefix is
                            // added. A denied read ends up as "!RU".
                            if (ObjRawEventDetail.EventName == "Read Object")
                            {
                                ObjRawEventDetail.EventName = "RU";

                                // The raw detail itself is passed along with the event code, time
                                // and SQL connection, so the resolver can consult the database for
                                // this event.
                                ObjRawEventDetail.NewPath = GetActualFilePath(ObjRawEventDetail.NewPath, bIsDir, ObjRawEventDetail.EventName, ObjRawEventDetail.CreatedateTime, "", m_SecuritySqlConnection, ObjRawEventDetail);

                                // Paths longer than 260 characters are converted with
                                // GetWin32LongPath; a path of exactly 260 is left as is.
                                if (ObjRawEventDetail.NewPath.Length > 260)
                                {
                                    ObjRawEventDetail.NewPath = GetWin32LongPath(ObjRawEventDetail.NewPath);

                                }
                                if (ObjRawEventDetail.Result == "Denied")
                                {
                                    ObjRawEventDetail.EventName = "!" + ObjRawEventDetail.EventName;

                                }

                            }
                            else
                            {
                                // The event code is set on ObjRawEventDetail here; the codes
                                // compared below, such as "MD", "MS" and "OS", are the ones
                                // assigned by this call.
                                MakeNetAppEventsName(ObjRawEventDetail);

                                // Both paths are resolved the same way and lengthened past 260
                                // characters; OldPath is set only for renames.
                                if (ObjRawEventDetail.OldPath !=null)
                                {
                                    ObjRawEventDetail.OldPath = GetActualFilePath(ObjRawEventDetail.OldPath, bIsDir, ObjRawEventDetail.EventName, ObjRawEventDetail.CreatedateTime, "", m_SecuritySqlConnection, ObjRawEventDetail);
                                    if (ObjRawEventDetail.OldPath.Length > 260)
                                    {
                                        ObjRawEventDetail.OldPath = GetWin32LongPath(ObjRawEventDetail.OldPath);
                                    }
                                }
                                if(ObjRawEventDetail.NewPath != null)
                                {
                                    ObjRawEventDetail.NewPath = GetActualFilePath(ObjRawEventDetail.NewPath, bIsDir, ObjRawEventDetail.EventName, ObjRawEventDetail.CreatedateTime, "", m_SecuritySqlConnection, ObjRawEventDetail);
                                    if (ObjRawEventDetail.NewPath.Length > 260)
                                    {
                                        ObjRawEventDetail.NewPath = GetWin32LongPath(ObjRawEventDetail.NewPath);
                                    }
                                }

                                // The event is dropped when the new path resolves to an empty
                                // string and there is no old path.
                                if (ObjRawEventDetail.NewPath == "" && ObjRawEventDetail.OldPath == null)
                                {
                                    continue;
                                }

                                // An MD event on an existing file is kept only when the file's
                                // last write time lies within five seconds before the event. For
                                // example, an event at 10:00:08 against a write at 10:00:02
                                // differs by 6 s and is dropped, while a write at 10:00:05 gives 3
                                // s and sets bFile. A write later than the event gives a negative
                                // span and also passes.
                                if (ObjRawEventDetail.EventName == "MD" && File.Exists(ObjRawEventDetail.NewPath))
                                {

                                    FileInfo fInfo = new FileInfo(ObjRawEventDetail.NewPath);
                                    var ts = DateTime.Parse(ObjRawEventDetail.CreatedateTime.Replace("'", "").Replace("T", " ")) - fInfo.LastWriteTime;
                                    if (ts.TotalSeconds > 5)
                                    {
                                        continue;
                                    }
                                    else
                                        bFile = true;
                                }

                                // When ObjectType gave no type, a rename's type is read from disk.
                                // A successful rename probes the new path, any other result probes
                                // the old path, and the type stays null if neither exists.
                                if (ObjRawEventDetail.NewPath != "" && ObjRawEventDetail.ItemType == null && ObjRawEventDetail.EventName == "Rename Object")
                                {
                                    if (ObjRawEventDetail.Result == "Success")
                                    {
                                        if (System.IO.Directory.Exists(ObjRawEventDetail.NewPath))
                                        {
                                            ObjRawEventDetail.ItemType = "Folder";
                                        }
                                        else if (System.IO.File.Exists(ObjRawEventDetail.NewPath))
                                        {
                                            ObjRawEventDetail.ItemType = "File";
                                        }
                                    }
                                    else
                                    {
                                        if (System.IO.Directory.Exists(ObjRawEventDetail.OldPath))
                                        {
                                            ObjRawEventDetail.ItemType = "Folder";
                                        }
                                        else if (System.IO.File.Exists(ObjRawEventDetail.OldPath))
                                        {
                                            ObjRawEventDetail.ItemType = "File";
                                        }
                                    }
                                }
                                // These codes are inserted through InsertFiltredData under SQLLock
                                // before the "F" and "!" prefixes are added. An unlink whose
                                // target file still exists stops right after the insert.
                                if (ObjRawEventDetail.EventName == "MS" || ObjRawEventDetail.EventName == "OS" || ObjRawEventDetail.EventName == "FMS" || ObjRawEventDetail.EventName == "FOS"
                                    || ObjRawEventDetail.EventName == "Rename Object" || ObjRawEventDetail.EventName == "Unlink Object" || itm.System.EventName == "Unlink Object")
                                {
                                    lock (SQLLock)
                                    {
                                        InsertFiltredData(ObjRawEventDetail);
                                    }

                                    if (itm.System.EventName == "Unlink Object" && File.Exists(ObjRawEventDetail.NewPath))
                                    {
                                        continue;
                                    }
                                }
                                // Prefix order matters: the folder "F" goes on first and the
                                // denied "!" outside it, e.g. "MS" on a denied folder becomes
                                // "!FMS".
                                if (ObjRawEventDetail.ItemType == "Folder")
                                {
                                    ObjRawEventDetail.EventName = "F" + ObjRawEventDetail.EventName;
                                }
                                if (ObjRawEventDetail.Result == "Denied")
                                {
                                    ObjRawEventDetail.EventName = "!" + ObjRawEventDetail.EventName;
                                }


                                // Only "FOP" is dropped here; a denied "!FOP" continues.
                                if (ObjRawEventDetail.EventName == "FOP")
                                {
                                    continue;
                                }
                            }

                            CFilterEvents pEvents1 = new CFilterEvents();
                            CEventDetail objEventDetail = new CEventDetail();
                            // FillEventDetail copies the raw fields into a CEventDetail whose What
                            // holds the final event code.
                            objEventDetail = FillEventDetail(objEventDetail, ObjRawEventDetail);
                            // An empty result sends the event down the extended-attribute branch
                            // only; any other result goes to the duplicate checks and output
                            // instead.
                            String eventWhat = GetEventTypeforRuleFile(objEventDetail.What);
                            {
                                if (eventWhat.Equals(""))
                                {
                                    if (ObjRawEventDetail.DesiserAttribute != null)
                                    {
                                        // The field keeps the latest event that had a
                                        // DesiredAccess value, and is handed to bIsDuplicateEvent
                                        // for every later event.
                                        ObjAttributeExtentedEvent = objEventDetail;
                                        if (ObjRawEventDetail.DesiserAttribute.Contains("Write Extended Attributes;") ||
                                            ObjRawEventDetail.DesiserAttribute.Contains("Read Extended Attributes;"))
                                        {
                                            // The list is capped: once it grows past 10000
                                            // entries, the oldest 5000 are removed, e.g. 10001
                                            // leaves 5001.
                                            if (!IExtAttributeList.Contains(ObjAttributeExtentedEvent))
                                            {
                                                IExtAttributeList.Add(ObjAttributeExtentedEvent);
                                            }
                                            if (IExtAttributeList.Count > 10000)
                                            {
                                                IExtAttributeList.RemoveRange(0, 5000);
                                            }

                                            // DDCLock guards m_DDCInfoList, which is both searched
                                            // and trimmed inside this block.
                                            lock (DDCLock)
                                            {
                                                // Only extended-attribute writes that do not also
                                                // include the "Read Data; List Directory;" access
                                                // refresh the cache.
                                                if (ObjRawEventDetail.DesiserAttribute.Contains("Write Extended Attributes;") &&
                                                !ObjRawEventDetail.DesiserAttribute.Contains("Read Data; List Directory;"))
                                                {
                                                    // A path already cached is removed and re-added with
                                                    // fresh values, moving it to the end of the list so
                                                    // front-end trimming drops it last.
                                                    DDCInfo _ni = m_DDCInfoList.FindLast(dd => dd.FilePath == ObjRawEventDetail.NewPath);
                                                    if (_ni == null)
                                                    {
                                                        string ContentType = "";
                                                        string RiskType = "";
                                                        string confidenceLevel = "";
                                                        string matchingpattern = "";

                                                        // ReadLPDDC fills the four ref strings for the path;
                                                        // only ContentType and RiskType are stored, while
                                                        // the other two appear just in the log line.
                                                        ReadLPDDC(ObjRawEventDetail.NewPath, ref ContentType, ref RiskType, ref confidenceLevel, ref matchingpattern);
                                                        m_ObjCommonTasks.WriteNetAppLog(ObjRawEventDetail.NewPath + "   " + ContentType + "   " + RiskType + "   " + confidenceLevel + "   " + matchingpattern + System.Environment.NewLine, "", OperatingSystem.NetApp, "");
                                                        DDCInfo _DDCInfo = new DDCInfo();
                                                        _DDCInfo.FilePath = ObjRawEventDetail.NewPath;
                                                        _DDCInfo.ContentType = ContentType;
                                                        _DDCInfo.RiskLevel = RiskType;
                                                        // When the list holds more than Macro.DDCInfoList
                                                        // entries, the first Macro.DDCInfoRemove are removed
                                                        // before adding.
                                                        if (m_DDCInfoList.Count() > Macro.DDCInfoList)
                                                        {
                                                            m_DDCInfoList.RemoveRange(0, Macro.DDCInfoRemove);
                                                        }
                                                        m_DDCInfoList.Add(_DDCInfo);
                                                    }
                                                    else
                                                    {
                                                        // The old entry is removed before the refreshed one
                                                        // is added, so each path keeps a single entry.
                                                        m_DDCInfoList.Remove(_ni);
                                                        string ContentType = "";
                                                        string RiskType = "";
                                                        string confidenceLevel = "";
                                                        string matchingpattern = "";

                                                        ReadLPDDC(ObjRawEventDetail.NewPath, ref ContentType, ref RiskType, ref confidenceLevel, ref matchingpattern);
                                                        DDCInfo _DDCInfo = new DDCInfo();
                                                        _DDCInfo.FilePath = ObjRawEventDetail.NewPath;
                                                        _DDCInfo.ContentType = ContentType;
                                                        _DDCInfo.RiskLevel = RiskType;
                                                        if (m_DDCInfoList.Count() > Macro.DDCInfoList)
                                                        {
                                                            m_DDCInfoList.RemoveRange(0, Macro.DDCInfoRemove);
                                                        }
                                                        m_DDCInfoList.Add(_DDCInfo);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // A denied delete whose target no longer exists is rewritten
                                    // as a successful "DE" or "FDE"; bIsDir here holds the text
                                    // "File" for files.
                                    if (objEventDetail.What == "!DE" || objEventDetail.What == "!FDE")
                                    {
                                        if (objEventDetail.bIsDir == "File")
                                        {
                                            if (!File.Exists(objEventDetail.NewPath))
                                            {
                                                objEventDetail.What = "DE";
                                                objEventDetail.Status = "Success";
                                            }
                                        }
                                        else
                                        {
                                            if (!Directory.Exists(objEventDetail.NewPath))
                                            {
                                                objEventDetail.What = "FDE";
                                                objEventDetail.Status = "Success";
                                            }
                                        }
                                    }

                                    // Both flags are filled by bIsDuplicateEvent and passed on to
                                    // BisMultipleModifyEx.
                                    bool bIsMGFT = false, bIsScanner = false;
                                    // An event passes when three tests hold. It must be new, or be
                                    // an MD event with bFile set. It must not be an MS event on a
                                    // file flagged by BisMultipleModify. And its new and old
                                    // security must differ (two nulls count as equal).
                                    // bIsDuplicateEvent is the first operand, so it always runs
                                    // and sets both flags.
                                    if ((!bIsDuplicateEvent(objEventDetail, ObjAttributeExtentedEvent, ref bIsScanner, ref bIsMGFT) || (objEventDetail.What == "MD" && bFile != false)) && !(objEventDetail.What.Contains("MS") && (objEventDetail.bIsDir == "File") && BisMultipleModify(objEventDetail)) && !(objEventDetail.What.Contains("MS") && (objEventDetail.NewSecurity == objEventDetail.OldSecurity)))
                                    {
                                        // The version is loaded once from Version.txt and stays 0
                                        // when the file is absent, so the lookup repeats for each
                                        // later event. For example, DllCurrentPath "C:\Svc\srv1"
                                        // with server "srv1" reads "C:\Svc\srv1\Version.txt", and
                                        // "C:\Svc" reads the same file through the added
                                        // subfolder.
                                        if (m_iNetAppVersion == 0 && m_FileServerInfo != null)
                                        {
                                            string sVersion = "";
                                            if (m_FileServerInfo.DllCurrentPath.EndsWith(m_FileServerInfo.FileServerIPOrName))
                                                sVersion = m_FileServerInfo.DllCurrentPath.Trim('\\') + "\\Version.txt";
                                            else
                                                sVersion = m_FileServerInfo.DllCurrentPath.Trim('\\') + "\\" + m_FileServerInfo.FileServerIPOrName + "\\Version.txt";
                                            if (File.Exists(sVersion))
                                            {
                                                NetAppApi netappapi = new NetAppApi();
                                                string version = File.ReadAllText(sVersion);
                                                m_iNetAppVersion = netappapi.NetAppVersionList(version);
                                            }
                                        }

                                        // The event is held back only when the version is known
                                        // and below 12 and an MD event is flagged as a repeated
                                        // modify. Version 11 drops it, while version 12 or an
                                        // unknown 0 keeps it without calling the modify checks.
                                        if (!(m_iNetAppVersion < 12 && m_iNetAppVersion != 0) || !(objEventDetail.What.Contains("MD") && (BisMultipleModify(objEventDetail) || BisMultipleModifyEx(objEventDetail, bIsScanner, bIsMGFT))))
                                        {
                                            // MS events are emitted only when at least one
                                            // security value is present.
                                            if (!objEventDetail.What.Contains("MS") || objEventDetail.NewSecurity != null || objEventDetail.OldSecurity != null)
                                            {
                                                if (m_FileServerInfo.bDataDump)
                                                {
                                                    iBufferCount++;

                                                    // Each event becomes one tagged record preceded by
                                                    // Macro.SEPRATOR, with the fields in fixed order.
                                                    strBuffer = strBuffer + Macro.SEPRATOR + "<netapp><ndt>" + objEventDetail.dateTime + "</ndt><nen>" + objEventDetail.str_EventName + "</nen><nw>" + objEventDetail.What + "</nw><ns>" + objEventDetail.Status + "</ns><npn>" + objEventDetail.ProcessName + "</npn><nop>" + objEventDetail.OldPath + "</nop><nnp>" + objEventDetail.NewPath + "</nnp><nun>" + objEventDetail.UserName + "</nun><nos>" + objEventDetail.OldSecurity + "</nos><nns>" + objEventDetail.NewSecurity + "</nns><nwhe>" + objEventDetail.Where + "</nwhe><nidr>" + objEventDetail.bIsDir + "</nidr><nise>" + objEventDetail.bIsShareEvent + "</nise><niqt>" + objEventDetail.bIsQtree.ToString() + "</niqt></netapp>";

                                                    // After 51 records the buffer is written to a new
                                                    // file named by the current tick count, with
                                                    // extension ".netapp", in the dump folder, then
                                                    // reset.
                                                    if (iBufferCount > 50)
                                                    {
                                                        if (strBuffer.Length > 20)
                                                        {
                                                            File.AppendAllText(sDumpFolder + "\\" + DateTime.Now.Ticks.ToString() + ".netapp", strBuffer);
                                                        }
                                                        strBuffer = "";
                                                        iBufferCount = 0;
                                                    }

                                                }
                                                else
                                                {
                                                    // When the local batch reaches 21 events it is moved
                                                    // to the shared queue under its lock; these moves do
                                                    // not touch iTotalProcessEventCount.
                                                    pEventDetail.Enqueue(objEventDetail);
                                                    if (pEventDetail.Count > 20)
                                                    {
                                                        lock (m_pEventDetail)
                                                        {
                                                            while (pEventDetail.Count > 0)
                                                            {
                                                                m_pEventDetail.Enqueue(pEventDetail.Dequeue());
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

                // The leftover dump buffer is flushed after the loop, or in queue mode the
                // remaining batch is drained.
                if (m_FileServerInfo.bDataDump)
                {
                    if (strBuffer.Length > 20)
                    {
                        File.AppendAllText(sDumpFolder + "\\" + DateTime.Now.Ticks.ToString() + ".netapp", strBuffer);
                    }

                }
                else
                {
                    lock (m_pEventDetail)
                    {
                        while (pEventDetail.Count > 0)
                        {
                            // Only this final drain counts events. Once the running total passes
                            // 5000, Dispose is called on this instance and the counter starts
                            // again at 0.
                            iTotalProcessEventCount++;
                            m_pEventDetail.Enqueue(pEventDetail.Dequeue());
                            if (iTotalProcessEventCount > 5000)
                            {

                                this.Dispose();
                                iTotalProcessEventCount = 0;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, whether from parsing, a missing entry, file access or the
                // database, sends the whole text to ReadXMLFileSec. Rows already inserted or
                // batches already moved before the failure stay in place.
                ReadXMLFileSec(contentStream);
            }

        }
    }
}
