/*
 * Turns event paths of the form "(volume);/relative/path" into UNC paths of the form
 * \\server\share\relative\path, using the share list in m_pNetAppShare and the server name in
 * m_FileServerInfo. GetActualFilePath matches the volume part against each share's JunctionName,
 * strNetAppVolPath or junction_path, and for CR events when m_iNetAppVersion is below 8 it first
 * probes the disk by creation time. GetActualFilePathLower probes each share on disk and falls
 * back to matching the first handle ID. Both methods fill the share list through
 * GetNetShares.BuildNetShareEnumList when it is empty, and both log exceptions instead of
 * throwing. bIsNotFileUsing polls once a second until a file can be opened exclusively.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;

namespace LogReader
{
    public partial class CLogReader : IDisposable
    {
        /// <summary>
        /// Resolves an event path to a UNC path by comparing its volume part with the share list,
        /// and may set ObjRawEventDetail.bIsQtree on the junction_path and strNetAppVolPath
        /// branches. It returns "" when nothing matches.
        /// </summary>
        string GetActualFilePath(string strFilePath, bool bIsFile, string str_Event,string str_DateTime, string str_HandleID, SqlConnection ObjSecuritySqlConnection, CRawEventDetail ObjRawEventDetail)
        {
           
            // Stays empty unless some branch builds a path; callers see "" as "not resolved".
            string str_ActualFullFilePath = "";

            var lstfinalPath  = new List<string>();
            try
            {
                // An empty path or a bare "/" returns "" before the share list is touched or
                // built.
                if (strFilePath == "" || strFilePath== "/")
                {
                    return str_ActualFullFilePath;
                }
                {
                    // The share list is built lazily; every lookup below reads m_pNetAppShare, so
                    // an empty list after this call means no branch can match.
                    if (m_pNetAppShare.Count == 0)
                    {
                        GetNetShares.BuildNetShareEnumList("");
                    }
                    // Regex.Split on ";/" separates volume from path: "(vol1);/dir/a.txt" gives
                    // ["(vol1)", "dir/a.txt"]. With no ";/" the array has one element, so First()
                    // and Last() both return the whole string.
                    string[] array_FilePath = System.Text.RegularExpressions.Regex.Split(strFilePath, ";/");
                    string strRemainFilePath = array_FilePath.Last();
                    // Strips the parentheses so "(vol1)" becomes "vol1", the form compared with
                    // JunctionName and strNetAppVolPath below.
                    string strVolSharePath = array_FilePath.First().Replace("(", "").Replace(")", "");
                    int iCount = m_pNetAppShare.Count();
                    // For CR events when m_iNetAppVersion is below 8, each share is tried on disk
                    // first, and the first candidate whose creation time is close to the event
                    // time is returned at once.
                    if (m_iNetAppVersion< 8 && str_Event== "CR")
                    {
                        for (int iTemp = 0; iTemp < m_pNetAppShare.Count(); iTemp++)
                        {
                            // When bIsFile is false the candidate is checked with File.Exists, and
                            // otherwise with Directory.Exists.
                            if (bIsFile == false)
                            {
                                string strFullPath = m_pNetAppShare[iTemp].strNetAppShareFullPath + "\\" +array_FilePath.Last();
                                if (strFullPath.Contains("/"))
                                {
                                    strFullPath = strFullPath.Replace("/", "\\");
                                }
                                if (File.Exists(strFullPath))
                                {
                                    FileInfo objFile = new FileInfo(strFullPath);
                                    DateTime dCreationTime = objFile.CreationTime;
                                    // DateTime.Parse uses the current culture; a string it cannot
                                    // read throws and ends in the catch block with "" returned.
                                    DateTime dEventTime = DateTime.Parse(str_DateTime);
                                    double dDiffSeconds = (dEventTime - dCreationTime).TotalSeconds;
                                    // The match window is under 10 seconds either way: created
                                    // 12:00:03 for an event at 12:00:00 gives -3 seconds and
                                    // matches, while 12:00:15 gives -15 and the loop moves on.
                                    if (Math.Abs(dDiffSeconds) < 10)
                                    {
                                        str_ActualFullFilePath = strFullPath;
                                        return str_ActualFullFilePath;
                                    }
                                }
                            }

                            else
                            {
                                string strFullPath = m_pNetAppShare[iTemp].strNetAppShareFullPath + "\\" + array_FilePath.Last();
                                if (strFullPath.Contains("/"))
                                {
                                    strFullPath = strFullPath.Replace("/", "\\");
                                }
                                if (Directory.Exists(strFullPath))
                                {
                                    DirectoryInfo objDirFolder = new DirectoryInfo(strFullPath);
                                    DateTime dCreationTime = objDirFolder.CreationTime;
                                    DateTime dEventTime = DateTime.Parse(str_DateTime);
                                    double dDiffSeconds = (dEventTime - dCreationTime).TotalSeconds;
                                    if (Math.Abs(dDiffSeconds) < 10)
                                    {
                                        str_ActualFullFilePath = strFullPath;
                                        return str_ActualFullFilePath;
                                    }
                                }
                            }
                        }
                    }

                    // Collects shares whose JunctionName equals the volume part. The query is
                    // deferred, so each Count() and First() below runs it again over
                    // m_pNetAppShare.
                    IEnumerable<NetAppShare> netAppObj1 =
                                       from item in m_pNetAppShare
                                       where item.JunctionName == strVolSharePath
                                       select item;
                    if (netAppObj1.Count() > 0)
                    {
                        // Compares JunctionName + "/" + share name with the share's volume path.
                        // Share s1 at junction vol1 with volume path vol1/q1 gives "vol1/s1" !=
                        // "vol1/q1" and enters this branch; volume path vol1/s1 takes the else
                        // branch instead.
                        if (netAppObj1.First().JunctionName + "/" + netAppObj1.First().strNetAppShareName != netAppObj1.First().strNetAppVolPath)
                        {
                            if (netAppObj1.Count() == 1)
                            {
                                // Starts the result at the share root; the relative part is
                                // appended after the prefix check below.
                                str_ActualFullFilePath = "\\\\" + m_FileServerInfo.FileServerIPOrName + "\\" + netAppObj1.First().strNetAppShareName;
                                string strtempFilePath = strVolSharePath + "/" + strRemainFilePath;
                                // Example: volume "vol1" and remainder "q1/dir/a.txt" make
                                // "vol1/q1/dir/a.txt". This starts with "vol1/q1", and removing it
                                // and trimming leading slashes leaves "dir/a.txt", so the result
                                // is \\server\s1\dir\a.txt.
                                if (strtempFilePath.StartsWith(netAppObj1.First().strNetAppVolPath))
                                {
                                    strtempFilePath = strtempFilePath.Replace(netAppObj1.First().strNetAppVolPath, "");
                                    strRemainFilePath = strtempFilePath.TrimStart(new Char[] { '/' });
                                }

                                else if (netAppObj1.Count() > 1)
                                {
                                    IEnumerable<NetAppShare> netAppObj =
                             from item in m_pNetAppShare
                             where strtempFilePath.StartsWith(item.strNetAppVolPath)
                             select item;
                                    str_ActualFullFilePath = "\\\\" + m_FileServerInfo.FileServerIPOrName + "\\" + netAppObj.First().strNetAppShareName;
                                }

                                // If the prefix did not match, the whole remainder is appended
                                // unchanged after the share root.
                                str_ActualFullFilePath = str_ActualFullFilePath + "\\" + strRemainFilePath;
                                if (str_ActualFullFilePath.Contains("/"))
                                {
                                    str_ActualFullFilePath = str_ActualFullFilePath.Replace("/", "\\");
                                }
                            }

                            else
                            {
                                // With several junction matches, a remainder that already starts
                                // with a share name is put straight under the server. Otherwise
                                // the first matched share's name is put in front of it.
                                if (netAppObj1.Count() > 1)
                                {
                                    IEnumerable<NetAppShare> netAppObj2 =
                             from item in netAppObj1
                             where strRemainFilePath.StartsWith(item.strNetAppShareName)
                             select item;
                                    if (netAppObj2.Count() > 0)
                                    {
                                        str_ActualFullFilePath = "\\\\" + m_FileServerInfo.FileServerIPOrName + "\\" + strRemainFilePath;
                                    }
                                    else
                                    {
                                        str_ActualFullFilePath = "\\\\" + m_FileServerInfo.FileServerIPOrName + "\\" + netAppObj1.First().strNetAppShareName + "\\" + strRemainFilePath;
                                    }
                                }
                                if (str_ActualFullFilePath.Contains("/"))
                                {
                                    str_ActualFullFilePath = str_ActualFullFilePath.Replace("/", "\\");
                                }
                            }
                        }
                        else
                        {
                            // The share sits at junction/sharename, so the remainder after ";/" is
                            // used directly under the server, since it is expected to begin with
                            // the share name.
                            str_ActualFullFilePath = "\\\\" + m_FileServerInfo.FileServerIPOrName + "\\" + array_FilePath.Last();
                            if (str_ActualFullFilePath.Contains("/"))
                            {
                                str_ActualFullFilePath = str_ActualFullFilePath.Replace("/", "\\");
                            }
                            string strtempFilePath = strVolSharePath + "/" + strRemainFilePath;
                            // With several junction matches, the result is rebuilt from shares
                            // whose volume path prefixes volume + "/" + remainder. If none match,
                            // First() throws and the catch block logs.
                            if (netAppObj1.Count() > 1)
                            {
                                IEnumerable<NetAppShare> netAppObj =
                                 from item in m_pNetAppShare
                                 where strtempFilePath.StartsWith(item.strNetAppVolPath)
                                 select item;

                                // If more than one volume path fits, a remainder that already
                                // starts with one of their share names goes straight under the
                                // server. Otherwise the first fitting share's name is inserted.
                                if (netAppObj.Count() > 1)
                                {
                                    IEnumerable<NetAppShare> netAppObj3 =
                                 from item in netAppObj
                                 where strRemainFilePath.StartsWith(item.strNetAppShareName)
                                 select item;
                                    if (netAppObj3.Count() > 0)
                                    {
                                        str_ActualFullFilePath = "\\\\" + m_FileServerInfo.FileServerIPOrName + "\\" + strRemainFilePath;
                                    }
                                    else
                                    {
                                        str_ActualFullFilePath = "\\\\" + m_FileServerInfo.FileServerIPOrName + "\\" + netAppObj.First().strNetAppShareName + "\\" + strRemainFilePath;
                                    }
                                }
                                else
                                {
                                    str_ActualFullFilePath = "\\\\" + m_FileServerInfo.FileServerIPOrName + "\\" + netAppObj.First().strNetAppShareName + "\\" + strRemainFilePath;
                                }
                                if (str_ActualFullFilePath.Contains("/"))
                                {
                                    str_ActualFullFilePath = str_ActualFullFilePath.Replace("/", "\\");
                                }
                            }
                        }
                    }
                    else
                    {
                        // Fallback when no JunctionName matches: compares the volume part with
                        // each share's full strNetAppVolPath instead.
                        IEnumerable<NetAppShare> netAppObj2 =
                                 from item in m_pNetAppShare
                                 where item.strNetAppVolPath == strVolSharePath
                                 select item;
                        if (netAppObj2.Count() > 0)
                        {
                            // Same junction/sharename test as above. The steps that follow repeat
                            // the junction-name branch with volume-path matches.
                            if (netAppObj2.First().JunctionName + "/" + netAppObj2.First().strNetAppShareName!= netAppObj2.First().strNetAppVolPath)
                            {
                                str_ActualFullFilePath = "\\\\" + m_FileServerInfo.FileServerIPOrName + "\\" + netAppObj2.First().strNetAppShareName;
                                string strtempFilePath = strVolSharePath + "/" + strRemainFilePath;
                                if (strtempFilePath.StartsWith(netAppObj2.First().strNetAppVolPath))
                                {
                                    strtempFilePath = strtempFilePath.Replace(netAppObj2.First().strNetAppVolPath, "");
                                    strRemainFilePath = strtempFilePath.TrimStart(new Char[] { '/' });
                                }

                                else if (netAppObj2.Count() > 1)
                                {
                                    IEnumerable<NetAppShare> netAppObj =
                             from item in m_pNetAppShare
                             where strtempFilePath.StartsWith(item.strNetAppVolPath)
                             select item;
                                    str_ActualFullFilePath = "\\\\" + m_FileServerInfo.FileServerIPOrName + "\\" + netAppObj.First().strNetAppShareName;
                                }

                                str_ActualFullFilePath = str_ActualFullFilePath + "\\" + strRemainFilePath;
                                if (str_ActualFullFilePath.Contains("/"))
                                {
                                    str_ActualFullFilePath = str_ActualFullFilePath.Replace("/", "\\");
                                }
                            }
                            else
                            {
                                str_ActualFullFilePath = "\\\\" + m_FileServerInfo.FileServerIPOrName + "\\" + array_FilePath.Last();
                                if (str_ActualFullFilePath.Contains("/"))
                                {
                                    str_ActualFullFilePath = str_ActualFullFilePath.Replace("/", "\\");
                                }
                                string strtempFilePath = strVolSharePath + "/" + strRemainFilePath;
                                if (netAppObj2.Count() > 1)
                                {
                                    IEnumerable<NetAppShare> netAppObj =
                                     from item in m_pNetAppShare
                                     where strtempFilePath.StartsWith(item.strNetAppVolPath)
                                     select item;

                                    if (netAppObj.Count() > 1)
                                    {
                                        IEnumerable<NetAppShare> netAppObj3 =
                                     from item in netAppObj
                                     where strRemainFilePath.StartsWith(item.strNetAppShareName)
                                     select item;
                                        if (netAppObj3.Count() > 0)
                                        {
                                            str_ActualFullFilePath = "\\\\" + m_FileServerInfo.FileServerIPOrName + "\\" + strRemainFilePath;
                                        }
                                        else
                                        {
                                            str_ActualFullFilePath = "\\\\" + m_FileServerInfo.FileServerIPOrName + "\\" + netAppObj.First().strNetAppShareName + "\\" + strRemainFilePath;
                                        }
                                    }
                                    else
                                    {
                                        str_ActualFullFilePath = "\\\\" + m_FileServerInfo.FileServerIPOrName + "\\" + netAppObj.First().strNetAppShareName + "\\" + strRemainFilePath;
                                    }
                                    if (str_ActualFullFilePath.Contains("/"))
                                    {
                                        str_ActualFullFilePath = str_ActualFullFilePath.Replace("/", "\\");
                                    }
                                }
                                // If the built path does not mention the first matched share's
                                // name, it is rebuilt as server\share\remainder so that share
                                // always appears in the result.
                                if (str_ActualFullFilePath != "" && !str_ActualFullFilePath.Contains(netAppObj2.First().strNetAppShareName))
                                {
                                    str_ActualFullFilePath = "\\\\" + m_FileServerInfo.FileServerIPOrName + "\\" + netAppObj2.First().strNetAppShareName + "\\" + array_FilePath.Last();
                                }
                            }
                        }
                        else
                        {
                            // Last attempt by junction_path, limited to entries whose
                            // junction_path holds a backslash, because the event path is rewritten
                            // to backslashes before the prefix test.
                            IEnumerable<NetAppShare> netAppObj1_ =
                                from item in m_pNetAppShare
                                where item.junction_path.Contains("\\")
                                select item;

                            // Example: "(vol1);/q1/a.txt" becomes "vol1\q1/a.txt", then
                            // "vol1\q1\a.txt" after the slash swap below.
                            string strtempFilePath = strFilePath.Replace("(", "").Replace(")", "").Replace(";/", "\\");
                            if (strtempFilePath.Contains("/"))
                            {
                                strtempFilePath = strtempFilePath.Replace("/", "\\");
                            }
                            // Narrows the earlier query. The source is read when the query is
                            // built, so this chains a second filter onto the backslash filter
                            // instead of replacing it.
                            netAppObj1_ =
                                 from item in netAppObj1_
                                 where strtempFilePath.StartsWith(item.junction_path)
                                 select item;

                            if (netAppObj1_.Count() > 0)
                            {
                                if (netAppObj1_.First().JunctionName + "/" + netAppObj1_.First().strNetAppShareName != netAppObj1_.First().strNetAppVolPath)
                                {
                                    // Removes the junction_path prefix by length. For
                                    // junction_path "vol1\q1", "vol1\q1\a.txt" leaves "\a.txt",
                                    // which is appended to \\server\share as is.
                                    int iLeng = netAppObj1_.First().junction_path.Length;
                                    var strValue = strtempFilePath.Remove(0, iLeng);
                                    // When the path is the junction itself, nothing is left, so
                                    // the result stays "" and bIsQtree is not set.
                                    if (strValue != "")
                                    {
                                        str_ActualFullFilePath = "\\\\" + m_FileServerInfo.FileServerIPOrName + "\\" + netAppObj1_.First().strNetAppShareName + strValue;
                                        ObjRawEventDetail.bIsQtree = true;
                                    }

                                }
                                else
                                {
                                    // In this else branch bIsQtree is set only when the remainder
                                    // held a forward slash.
                                    str_ActualFullFilePath = "\\\\" + m_FileServerInfo.FileServerIPOrName + "\\" + array_FilePath.Last();
                                    if (str_ActualFullFilePath.Contains("/"))
                                    {
                                        str_ActualFullFilePath = str_ActualFullFilePath.Replace("/", "\\");
                                        ObjRawEventDetail.bIsQtree = true;
                                    }
                                }
                            }

                            else
                            {
                                // No junction_path prefix fit, so this tries shares with a
                                // backslash junction_path whose strNetAppVolPath prefixes the
                                // rewritten path.
                                netAppObj1_ =
                               from item in m_pNetAppShare
                               where item.junction_path.Contains("\\") && strtempFilePath.StartsWith(item.strNetAppVolPath)
                               select item;
                                if (netAppObj1_.Count() > 0)
                                {
                                    if (netAppObj1_.First().JunctionName + "/" + netAppObj1_.First().strNetAppShareName != netAppObj1_.First().strNetAppVolPath)
                                    {
                                        // Here the volume path length is removed. This assumes it
                                        // is written with the same separators as the rewritten
                                        // path, or the prefix test above would have failed.
                                        int iLeng = netAppObj1_.First().strNetAppVolPath.Length;
                                        var strValue = strtempFilePath.Remove(0, iLeng);
                                        str_ActualFullFilePath = "\\\\" + m_FileServerInfo.FileServerIPOrName + "\\" + netAppObj1_.First().strNetAppShareName + strValue;
                                        ObjRawEventDetail.bIsQtree = true;
                                    }
                                    else
                                    {
                                        str_ActualFullFilePath = "\\\\" + m_FileServerInfo.FileServerIPOrName + "\\" + array_FilePath.Last();
                                        if (str_ActualFullFilePath.Contains("/"))
                                        {
                                            str_ActualFullFilePath = str_ActualFullFilePath.Replace("/", "\\");
                                            ObjRawEventDetail.bIsQtree = true;
                                        }
                                    }
                                }
                            }
                            if (str_ActualFullFilePath.Contains("/"))
                            {
                                str_ActualFullFilePath = str_ActualFullFilePath.Replace("/", "\\");
                            }
                        }
                        // If every branch above left the result empty, this retries with the raw
                        // path: "(vol1);/q1/a.txt" becomes "vol1/q1/a.txt", which is matched
                        // against volume path prefixes with forward slashes kept.
                        if(str_ActualFullFilePath=="")
                        {
                            var TempstrFilePath = strFilePath.TrimStart(new Char[] { '(' });
                            TempstrFilePath = TempstrFilePath.Replace(");", "");
                            IEnumerable<NetAppShare> netAppObj1_1 =
                                   from item in m_pNetAppShare
                                   where TempstrFilePath.StartsWith(item.strNetAppVolPath)
                                   select item;
                            if (netAppObj1_1.Count() != 0)
                            {
                                if (netAppObj1_1.First().JunctionName + "/" + netAppObj1_1.First().strNetAppShareName != netAppObj1_1.First().strNetAppVolPath)
                                {
                                    // Regex.Split treats the volume path as a regex pattern.
                                    // Splitting "vol1/q1/a.txt" on "vol1/q1" and taking the last
                                    // piece gives "/a.txt", which becomes "\a.txt" after the share
                                    // name.
                                    string[] array_VolRemainPath = System.Text.RegularExpressions.Regex.Split(TempstrFilePath, netAppObj1_1.First().strNetAppVolPath);
                                    str_ActualFullFilePath = "\\\\" + m_FileServerInfo.FileServerIPOrName + "\\" + netAppObj1_1.First().strNetAppShareName + array_VolRemainPath.Last().Replace("/", "\\");
                                }
                                else
                                {
                                    str_ActualFullFilePath = "\\\\" + m_FileServerInfo.FileServerIPOrName + "\\" + array_FilePath.Last();
                                    if (str_ActualFullFilePath.Contains("/"))
                                    {
                                        str_ActualFullFilePath = str_ActualFullFilePath.Replace("/", "\\");
                                        ObjRawEventDetail.bIsQtree = true;
                                    }
                                }
                            }
                            
                        }
                        // Final fallback for CR events when m_iNetAppVersion is below 8: the bare
                        // remainder under the server name. Unlike the other branches, no slash
                        // conversion is done here.
                        if (m_iNetAppVersion< 8 && str_Event == "CR" && str_ActualFullFilePath=="")
                        {
                            str_ActualFullFilePath = "\\\\" + m_FileServerInfo.FileServerIPOrName + "\\" + array_FilePath.Last();
                        }
                    }                    

                }

            }
            catch (Exception)
            {
                // Any exception, including First() on an empty match or a failed DateTime.Parse,
                // is logged. The method then returns whatever path had been built so far.
                m_ObjCommonTasks.WriteNetAppLog("Catch  GetActualFilePath", "", OperatingSystem.NetApp,"");
            }
            return str_ActualFullFilePath;
        }

        /// <summary>
        /// Resolves a path by probing each share on disk. It returns the first collected candidate,
        /// the input path unchanged when none is collected, or the last probed candidate if an
        /// exception was thrown.
        /// </summary>
        string GetActualFilePathLower(string strFilePath, bool bIsFile, string str_Event,string str_DateTime, string str_HandleID, SqlConnection ObjSecuritySqlConnection)
        {
            string str_ActualFullFilePath = "";
            
            List<string> lstfinalPath = new List<string>();
            // An empty path or "/" returns "" before the share list is built.
            if (strFilePath == "" || strFilePath == "/")
            {
                return str_ActualFullFilePath;
            }
            try
            {

                if (m_pNetAppShare.Count == 0)
                {
                    GetNetShares.BuildNetShareEnumList("");
                }
                int iUNCPathCount = m_pNetAppShare.Count();
                string strtempFilePath = strFilePath;

                // Only a path starting with "(" is rewritten: "(vol1);/dir/a.txt" trims to
                // "vol1);/dir/a.txt", loses ");" to become "vol1/dir/a.txt", and the slash swap
                // gives "vol1\dir\a.txt".
                if (strtempFilePath.StartsWith("("))
                {
                    strtempFilePath = strtempFilePath.TrimStart(new Char[] { '(' });
                    strtempFilePath = strtempFilePath.Replace(");", "");
                    strtempFilePath = strtempFilePath.Replace("/", "\\");
                }
                for (int iCount = 0; iCount < iUNCPathCount; iCount++)
                {
                    // The stripped prefix is saved back into strtempFilePath, so later shares in
                    // the loop see the shortened path, not the original.
                    if (strtempFilePath.StartsWith(m_pNetAppShare[iCount].strNetAppVolPath))
                    {
                        strtempFilePath = strtempFilePath.Remove(0, m_pNetAppShare[iCount].strNetAppVolPath.Length);
                    }

                    // Share path and relative path are joined with no separator, so the relative
                    // part is expected to start with one.
                    str_ActualFullFilePath = m_pNetAppShare[iCount].strNetAppShareFullPath;
                    str_ActualFullFilePath = str_ActualFullFilePath + strtempFilePath;

                    if (bIsFile == false)
                    {
                        if (File.Exists(str_ActualFullFilePath))
                        {
                            FileInfo Obj_FileInfo = new FileInfo(str_ActualFullFilePath);
                            // This is an exact string match between the event time and the
                            // culture-formatted CreationTime. A match stops the loop, but the
                            // returned value is still lstfinalPath[0].
                            if (str_DateTime == Obj_FileInfo.CreationTime.ToString())
                            {
                                // Both branches break; the Contains check only prevents a
                                // duplicate entry.
                                if (lstfinalPath.Contains(str_ActualFullFilePath))
                                {
                                    break;
                                }
                                else
                                {
                                    lstfinalPath.Add(str_ActualFullFilePath);
                                    break;
                                }
                            }
                            // For non-CR events on an existing file, a share whose handle ID
                            // equals the first ';'-separated ID in str_HandleID also adds a
                            // candidate.
                            if ((str_Event.Contains("CR")) == false)
                            {

                                string[] str_HandleID_Array = str_HandleID.Split(';');
                                string str_FirstHandleID = str_HandleID_Array.First();
                                if (m_pNetAppShare[iCount].strNetAppShareHandleID == str_FirstHandleID)
                                {
                                    // This candidate is built from the original strFilePath, not
                                    // from the stripped path, with leading backslashes trimmed so
                                    // only one separator follows the share path. A null
                                    // str_HandleID would throw at the Split above and end in the
                                    // catch block.
                                    if (!lstfinalPath.Contains(m_pNetAppShare[iCount].strNetAppShareFullPath + "\\" + strFilePath.Replace('/', '\\').TrimStart(new Char[] { '\\' })))
                                        lstfinalPath.Add(m_pNetAppShare[iCount].strNetAppShareFullPath + "\\" + strFilePath.Replace('/', '\\').TrimStart(new Char[] { '\\' }));
                                }
                            }
                        }
                        else
                        {
                            // When the candidate does not exist on disk, a handle-ID match is used
                            // for any event, CR included.
                            string[] str_HandleID_Array = str_HandleID.Split(';');
                            string str_FirstHandleID = str_HandleID_Array.First();
                            if (m_pNetAppShare[iCount].strNetAppShareHandleID == str_FirstHandleID)
                            {
                                if (!lstfinalPath.Contains(m_pNetAppShare[iCount].strNetAppShareFullPath + "\\" + strFilePath.Replace('/', '\\').TrimStart(new Char[] { '\\' })))
                                    lstfinalPath.Add(m_pNetAppShare[iCount].strNetAppShareFullPath + "\\" + strFilePath.Replace('/', '\\').TrimStart(new Char[] { '\\' }));
                            }
                        }
                    }
                    else
                    {
                        // Same steps as the file branch, with Directory.Exists as the existence
                        // check. The creation time is still read through FileInfo.
                        if (System.IO.Directory.Exists(str_ActualFullFilePath))
                        {
                            FileInfo Obj_FileInfo = new FileInfo(str_ActualFullFilePath);
                            if (str_DateTime == Obj_FileInfo.CreationTime.ToString())
                            {
                                if (lstfinalPath.Contains(str_ActualFullFilePath))
                                {
                                    break;
                                }
                                else
                                {
                                    lstfinalPath.Add(str_ActualFullFilePath);
                                    break;
                                }
                            }
                            if ((str_Event.Contains("CR")) == false)
                            {

                                string[] str_HandleID_Array = str_HandleID.Split(';');
                                string str_FirstHandleID = str_HandleID_Array.First();
                                if (m_pNetAppShare[iCount].strNetAppShareHandleID == str_FirstHandleID)
                                {
                                    if (!lstfinalPath.Contains(m_pNetAppShare[iCount].strNetAppShareFullPath + "\\" + strFilePath.Replace('/', '\\').TrimStart(new Char[] { '\\' })))
                                        lstfinalPath.Add(m_pNetAppShare[iCount].strNetAppShareFullPath + "\\" + strFilePath.Replace('/', '\\').TrimStart(new Char[] { '\\' }));
                                }
                            }
                        }
                        else
                        {
                            string[] str_HandleID_Array = str_HandleID.Split(';');
                            string str_FirstHandleID = str_HandleID_Array.First();
                            if (m_pNetAppShare[iCount].strNetAppShareHandleID == str_FirstHandleID)
                            {
                                if (!lstfinalPath.Contains(m_pNetAppShare[iCount].strNetAppShareFullPath + "\\" + strFilePath.Replace('/', '\\').TrimStart(new Char[] { '\\' })))
                                    lstfinalPath.Add(m_pNetAppShare[iCount].strNetAppShareFullPath + "\\" + strFilePath.Replace('/', '\\').TrimStart(new Char[] { '\\' }));
                            }

                        }
                    }
                }

                // List order decides the result: a handle-ID candidate from an earlier share wins
                // over a creation-time match found later.
                if (lstfinalPath.Count() == 0)
                {
                    return strFilePath;
                }
                else if (lstfinalPath.Count() >= 1)
                {
                    return lstfinalPath[0];
                }
            }

            catch (Exception ex)
            {
                m_ObjCommonTasks.WriteNetAppLog("Catch  GetFilePathForPerm" + ex.Message, m_FileServerInfo.FileServerIPOrName, OperatingSystem.NetApp,m_FileServerInfo.str_ErrorFilePath);
            }
            // Reached only after an exception, because the two branches above cover every list
            // count.
            return str_ActualFullFilePath;
        }

        /// <summary>
        /// Returns true once the file can be opened for read/write with FileShare.None, meaning no
        /// other handle holds it. A missing file returns false at once without retrying.
        /// </summary>
        public bool bIsNotFileUsing(string str_DestinationFilePath, int iRetryCount = 0)
        {
            bool bflag = false;
           
            try
            {
                if (File.Exists(str_DestinationFilePath) == true)
                {
                    // The open is only a probe. The using block releases the handle right away, so
                    // the caller can open the file itself afterwards.
                    using(FileStream fileStream = File.Open(str_DestinationFilePath, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                    {
                        fileStream.Close();
                    }
                    bflag= true;
                    return true;
                }
            }
            catch (Exception)
            {
                m_ObjCommonTasks.WriteNetAppLog("Catch bIsNotFileUsing", m_FileServerInfo.FileServerIPOrName, OperatingSystem.NetApp,m_FileServerInfo.str_ErrorFilePath);
                // An exception is treated as "in use": the method waits one second and calls
                // itself again. With iRetryCount starting at 0, that is up to 61 attempts and
                // about 60 seconds before false is returned.
                if (iRetryCount < 60)
                {
                System.Threading.Thread.Sleep(1000);
                bflag = bIsNotFileUsing(str_DestinationFilePath, iRetryCount + 1);
                }
            }
            // Holds the result of the nested retry, so a later successful attempt passes true back
            // up through every recursion level.
            return bflag;
            
        }

    }
}
