/*
 * Turns raw Linux audit record text into lists of field/value pairs, and turns one grouped event
 * built from such lists into a CEventDetail that records a file's old and new path, permission
 * bits, owner and group. GetFieldValuePairFromSysCall, GetFieldValuePairFromCWD and
 * GetFieldValuePairFromPATH each split one record's text on spaces into FieldValuePair entries.
 * ConvertRawEventToEventDetail reads pairs of that shape from the SysCall, Cwd and pPath parts of
 * a CLinuxEventDetail. It keeps only events run by /usr/sbin/smbd or using a chmod, chown or
 * xattr-setting syscall, and for setxattr it also reads a per-event .acl file. It shares
 * m_ObjCommonTasks for octal conversion and logging, and m_FileServerInfo for the error log
 * target. Most methods here catch exceptions and hand back a partial or empty result instead of
 * throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;


namespace LogReader
{
    public partial class LinuxParser : IDisposable
    {

        /// <summary>
        /// Builds a CEventDetail from one grouped audit event, or returns null. It first reads the
        /// syscall pairs, then decides whether the event is kept, then fills old and new values
        /// from the syscall arguments and the PATH records, then falls back to old values where new
        /// ones are missing. Rejected events set bSkipLocalEvent to true. Nothing here ever sets
        /// the flag back to false, so the caller's initial value stands for kept events and
        /// failures. Any exception is logged and gives null.
        /// </summary>
        private CEventDetail ConvertRawEventToEventDetail(CLinuxEventDetail objCLinuxEventDetail, ref bool bSkipLocalEvent, string str_LinuxLogFilepath)
        {
            CEventDetail objEventDetail_out = null;

            try
            {
                // EventID is used only to name the .acl side file that the setxattr branch reads.
                string EventID = objCLinuxEventDetail.EventID;

                // Replace removes every ".log" in the path, not only a trailing one. For example
                // "D:\audit\srv1.log" becomes "D:\audit\srv1".
                string filepath = str_LinuxLogFilepath.Replace(".log","");

                // Continuing the example, an EventID of "77" gives "D:\audit\srv1\77.acl". The
                // file is only opened later if the syscall is setxattr and the file exists.
                string strFilepath = filepath.TrimEnd('\\') + "\\" + EventID + ".acl";

                // All working values start as empty strings, so any field the records lack is
                // written out empty rather than null.
                string strSysCallValue = "";
                string strProcessNameValue = "";
                string strUserNameValue = "";
                string strStatusValue = "";
                string strA1Value = "";
                string strA2Value = "";
                string strA3Value = "";
                string strCWD = "";
                // strWhere is never reassigned below, so the output's Where is always an empty
                // string.
                string strWhere = "";
                string strOldSec = "";
                string strNewSec = "";
                int items = 0;
                string strVal = "";


                // When the same field name appears more than once, the later pair overwrites the
                // earlier one. UserName takes the euid value exactly as it appears in the record
                // text.
                foreach (var item in objCLinuxEventDetail.SysCall.pFieldValuePair)
                {
                    strVal = item.strFieldName;
                    switch (strVal)
                    {
                        case "syscall":
                            strSysCallValue = item.strValue;
                            break;
                        case "euid":
                            strUserNameValue = item.strValue;
                            break;
                        case "exe":
                            strProcessNameValue = item.strValue;
                            break;
                        case "exit":
                            string strExitVal = item.strValue;
                            break;
                        case "success":
                            strStatusValue = item.strValue;
                            break;
                        case "a1":
                            strA1Value = item.strValue;
                            break;
                        case "a2":
                            strA2Value = item.strValue;
                            break;
                        case "a3":
                            strA3Value = item.strValue;
                            break;
                        case "items":
                            string strItems = item.strValue;
                            int.TryParse(strItems, out items);
                            break;
                        default:
                            break;
                    }
                }
                // The comparisons use syscall names, so the SysCall pairs must carry names rather
                // than numbers for any syscall here to match. Events from /usr/sbin/smbd pass
                // whatever their syscall is. Every other event is skipped in the else branch
                // below.
                if (strProcessNameValue == "/usr/sbin/smbd" || strSysCallValue == "chmod" || strSysCallValue == "fchmod" || strSysCallValue == "chown" ||
             strSysCallValue == "fchown" || strSysCallValue == "lchown" || strSysCallValue == "setxattr" || strSysCallValue == "lsetxattr" || strSysCallValue == "fsetxattr" ||
             strSysCallValue == "fchownat" || strSysCallValue == "fchmodat")
                {

                    objEventDetail_out = new CEventDetail();


                    // List.Find returns null when no pair is named cwd, and reading strValue then
                    // throws. The catch below logs it and the method returns null.
                    strCWD = objCLinuxEventDetail.Cwd.pFieldValuePair.Find(currWorkingDir => currWorkingDir.strFieldName == "cwd").strValue;

                    // bIsDir is a string flag: "Z" marks a directory and an empty string marks
                    // anything else.
                    string bIsDir = "", strOldOwner = "", strOldGroup = "", strOldPath = "", strOldSecurity = "", strNewOwner = "";

                    string strNewGroup = "", strNewPath = "", strNewSecurity = "";

                    // "open" is not in the filter above, so this rewrite to "read" can only happen
                    // for smbd events, and only when a1 is literally the text O_RDONLY.
                    if (strSysCallValue == "open" && strA1Value == "O_RDONLY")
                    {
                        strSysCallValue = "read";
                    }

                    // For chown(path, owner, group) and its f/l variants, the new owner and group
                    // are the second and third syscall arguments, a1 and a2.
                    if (strSysCallValue == "chown" || strSysCallValue == "fchown" || strSysCallValue == "lchown")
                    {
                        strNewOwner = strA1Value; strNewGroup = strA2Value;
                    }
                    // For chmod(path, mode) the mode is a1. A value shorter than four characters
                    // or starting with 0x is treated as hex and converted. A longer value is
                    // converted only if it contains a character that cannot be an octal digit.
                    if (strSysCallValue == "chmod" || strSysCallValue == "fchmod")
                    {
                        if (strA1Value.Count() < 4 || strA1Value.StartsWith("0x"))
                        {
                            strA1Value = m_ObjCommonTasks.HexaDecimalToOctal(strA1Value);
                        }
                        else
                        {
                            // The commas inside the brackets are members of the character class
                            // too, so a comma also counts as a match. For example "0755" has no
                            // match and is kept as is, while "41ed" matches on 'e' and is
                            // converted.
                            var regex = new System.Text.RegularExpressions.Regex("[8,9,a,b,c,d,e,f,A,B,C,D,E,F]");

                            if (regex.IsMatch(strA1Value))
                            {
                                strA1Value = m_ObjCommonTasks.HexaDecimalToOctal(strA1Value);
                            }
                        }

                        // Keeps the last three characters as the permission bits, so "0755" gives
                        // "755". A value shorter than three characters makes Substring throw,
                        // which sends the whole event to the catch and null.
                        strNewSecurity = strA1Value.Substring(strA1Value.Length - 3);
                    }

                    // fchownat(dirfd, path, owner, group, flags) has the directory descriptor
                    // first, so owner and group are shifted one argument later, to a2 and a3.
                    if (strSysCallValue == "fchownat")
                    {
                        strNewOwner = strA2Value; strNewGroup = strA3Value;
                    }

                    // fchmodat(dirfd, path, mode) carries the mode in a2. It gets the same
                    // hex-or-octal decision and last-three-characters rule as chmod above.
                    if (strSysCallValue == "fchmodat")
                    {
                        if (strA2Value.Count() < 4 || strA2Value.StartsWith("0x"))
                        {
                            strA2Value = m_ObjCommonTasks.HexaDecimalToOctal(strA2Value);
                        }
                        else
                        {
                            var regex = new System.Text.RegularExpressions.Regex("[8,9,a,b,c,d,e,f,A,B,C,D,E,F]");

                            if (regex.IsMatch(strA2Value))
                            {
                                strA2Value = m_ObjCommonTasks.HexaDecimalToOctal(strA2Value);
                            }
                        }

                        strNewSecurity = strA2Value.Substring(strA2Value.Length - 3);
                    }



                    // Each PATH record is read into its own locals, and its item number then
                    // decides which old or new fields it fills. Records are handled in list order,
                    // so a later record can overwrite what an earlier one set.
                    foreach (var item in objCLinuxEventDetail.pPath)
                    {
                        string strItem = "";
                        string strNameType = "";
                        // item_out stays -1 when the record has no item field or its value does
                        // not parse, and such a record then falls into the ignored default case.
                        int item_out = -1;
                        string strName = "";
                        string strGroup = "";
                        string strOwner = "";
                        string strMode = "";

                        foreach (var item1 in item.pFieldValuePair)
                        {
                            strVal = item1.strFieldName;
                            switch (strVal)
                            {
                                case "item":
                                    strItem = item1.strValue;
                                    int.TryParse(strItem, out item_out);
                                    break;
                                case "nametype":
                                    strNameType = item1.strValue;
                                    break;
                                case "name":
                                    strName = item1.strValue;
                                    break;
                                case "ogid":
                                    strGroup = item1.strValue;
                                    break;
                                case "ouid":
                                    strOwner = item1.strValue;
                                    break;
                                case "mode":
                                    strMode = item1.strValue;
                                    break;
                                case "inode":
                                    string strInode = item1.strValue;
                                    break;
                                default:
                                    break;
                            }
                        }
                        // Item 0 NORMAL supplies the old path, made absolute with cwd when
                        // relative. For example cwd "/srv/share" and name "docs/a.txt" give
                        // "/srv/share/docs/a.txt". It also supplies the old owner, group and the
                        // last three characters of mode, so "0100644" gives "644".
                        switch (item_out)
                        {
                            case 0:
                                if (strNameType == "NORMAL")
                                {
                                    strOldPath = strName;
                                    if(strOldPath.StartsWith("/") == false)
                                    {
                                        strOldPath = strCWD.TrimEnd('/') + "/" + strOldPath;
                                    }
                                    strOldGroup = strGroup;
                                    strOldOwner = strOwner;
                                    // A mode shorter than three characters makes Substring throw
                                    // here, and the event ends in the catch with null.
                                    strOldSecurity = strMode.Substring(strMode.Length - 3);
                                    if (strMode.StartsWith("dir"))
                                    {
                                        bIsDir = "Z";
                                    }
                                    else
                                    {
                                        bIsDir = "";
                                    }
                                }
                                else if (strNameType == "PARENT")
                                {
                                    if (strName.StartsWith("/"))
                                    {
                                        string value = strName.TrimEnd('/');
                                        strOldPath = value + "/" + strOldPath.TrimStart('/');
                                    }
                                    else
                                    {
                                        string value = strCWD.TrimEnd('/');
                                        strOldPath = value + "/" + strOldPath.TrimStart('/');
                                    }
                                }
                                else
                                {
                                    // Any other nametype at item 0 joins the name and the nametype
                                    // text directly, so name "/x" with nametype "UNKNOWN" gives
                                    // "/xUNKNOWN".
                                    strOldPath = strName + strNameType;
                                }
                                break;
                            // Item 1 CREATE or DELETE fills the old fields. A file being created
                            // renames the operation to "create". A mode starting with neither dir
                            // nor file leaves bIsDir as it was.
                            case 1:
                                if (strNameType == "CREATE" || strNameType == "DELETE")
                                {
                                    strOldPath = strName;
                                    strOldGroup = strGroup;
                                    strOldOwner = strOwner;
                                    strOldSecurity = strMode.Substring(strMode.Length - 3);
                                    if (strMode.StartsWith("dir"))
                                    {
                                        bIsDir = "Z";
                                    }
                                    else if (strMode.StartsWith("file"))
                                    {
                                        if (strNameType == "CREATE")
                                        {
                                            strSysCallValue = "create";
                                        }
                                        bIsDir = "";
                                    }
                                }
                                else if (strNameType == "PARENT")
                                {
                                    if (strName.StartsWith("/"))
                                    {
                                        string value = strName.TrimEnd('/');
                                        strNewPath = value + "/" + strNewPath.TrimStart('/');
                                    }
                                    else
                                    {
                                        string value = strCWD.TrimEnd('/');
                                        strNewPath = value + "/" + strNewPath.TrimStart('/');
                                    }
                                }
                                break;
                            // Item 2 DELETE fills the old fields the same way item 0 NORMAL does,
                            // but uses the name exactly as given. A relative name is completed
                            // only by the cwd check further down.
                            case 2:
                                if (strNameType == "DELETE")
                                {
                                    strOldPath = strName;
                                    strOldGroup = strGroup;
                                    strOldOwner = strOwner;
                                    strOldSecurity = strMode.Substring(strMode.Length - 3);
                                    if (strMode.StartsWith("dir"))
                                    {
                                        bIsDir = "Z";
                                    }
                                    else
                                    {
                                        bIsDir = "";
                                    }
                                }
                                break;
                            // Items 3 and 4 CREATE fill the new path, owner, group and permission
                            // bits. When both are present, the one handled later wins.
                            case 3:
                                if (strNameType == "CREATE")
                                {
                                    strNewPath = strName;
                                    strNewGroup = strGroup;
                                    strNewOwner = strOwner;
                                    strNewSecurity = strMode.Substring(strMode.Length - 3);
                                }
                                break;
                            case 4:
                                if (strNameType == "CREATE")
                                {
                                    strNewPath = strName;
                                    strNewGroup = strGroup;
                                    strNewOwner = strOwner;
                                    strNewSecurity = strMode.Substring(strMode.Length - 3);
                                }
                                break;
                            default:
                                break;
                        }
                    }
                    // Only setxattr reads the .acl file. lsetxattr and fsetxattr pass the filter
                    // above but keep the values gathered so far. If the file does not exist,
                    // nothing changes.
                    if (strSysCallValue == "setxattr")
                    {
                        CLinuxACLInfo objClinuxACLInfo = new CLinuxACLInfo();
                        if (System.IO.File.Exists(strFilepath))
                        {
                            objClinuxACLInfo = GetACLSecurityDetail(strFilepath);
                            // On success the new owner, group and basic permissions come from the
                            // ACL details, with the permission text converted by
                            // GetSecurityStringToNumber.
                            if (objClinuxACLInfo.bISsuccess)
                            {
                                strNewGroup = objClinuxACLInfo.str_BasicGroup;
                                strNewOwner = objClinuxACLInfo.str_BasicOwner;
                                strNewSecurity = GetSecurityStringToNumber(objClinuxACLInfo.str_BasicSecurity);
                            }
                            else if (objClinuxACLInfo.bIsExtendedSecurity == false && string.IsNullOrEmpty(objClinuxACLInfo.str_BasicGroup) && string.IsNullOrEmpty(objClinuxACLInfo.str_BasicOwner)
                                && string.IsNullOrEmpty(objClinuxACLInfo.str_BasicSecurity))
                            {
                                strNewGroup = objClinuxACLInfo.str_BasicGroup;
                                strNewOwner = objClinuxACLInfo.str_BasicOwner;
                                strNewSecurity = GetSecurityStringToNumber(objClinuxACLInfo.str_BasicSecurity);
                            }
                        }
                    }

                    // Missing new permission bits mean the event did not change them, so the old
                    // bits are copied to keep the old and new strings comparable.
                    if(string.IsNullOrEmpty(strNewSecurity))
                    {
                        strNewSecurity = strOldSecurity;
                    }

                    // An empty, "unset" or 0xffff-prefixed new group falls back to the old group,
                    // and the owner check below does the same for the owner.
                    if (string.IsNullOrEmpty(strNewGroup) || strNewGroup == "unset" || strNewGroup.StartsWith("0xffff"))
                    {
                        strNewGroup = strOldGroup;
                    }

                    if (string.IsNullOrEmpty(strNewOwner) || strNewOwner == "unset" || strNewOwner.StartsWith("0xffff"))
                    {
                        strNewOwner = strOldOwner;
                    }

                    // Security strings join permission bits, owner and group with "-X-". For
                    // example bits "644", owner "1000" and group "100" give "644-X-1000-X-100".
                    strOldSec = strOldSecurity + "-X-" + strOldOwner + "-X-" + strOldGroup;
                    strNewSec = strNewSecurity + "-X-" + strNewOwner + "-X-" + strNewGroup;

                    // A bare name with no slash is completed with cwd, so "a.txt" under cwd
                    // "/srv/share" becomes "/srv/share/a.txt". An empty cwd makes StartsWith true,
                    // so the name then stays relative.
                    if(strOldPath.StartsWith(strCWD) == false && strOldPath.Contains("/") == false)
                    {
                        string value = strCWD.TrimEnd('/');
                        strOldPath = value + "/" + strOldPath.TrimStart('/');
                    }
                    // Trailing slashes are trimmed from both paths. A path of just "/" becomes an
                    // empty string.
                    if (strOldPath.EndsWith("/"))
                    {
                        string value = strOldPath;
                        strOldPath = value.TrimEnd('/');
                    }
                    if (strNewPath.EndsWith("/"))
                    {
                        string value = strNewPath;
                        strNewPath = value.TrimEnd('/');
                    }

                    // What carries the syscall name, which may have been renamed above to "read"
                    // or "create".
                    objEventDetail_out.bIsDir = bIsDir;
                    objEventDetail_out.dateTime = objCLinuxEventDetail.EventDateTime;
                    objEventDetail_out.NewPath = strNewPath;
                    objEventDetail_out.NewSecurity = strNewSec;
                    objEventDetail_out.OldPath = strOldPath;
                    objEventDetail_out.OldSecurity = strOldSec;
                    objEventDetail_out.ProcessName = strProcessNameValue;
                    objEventDetail_out.Status = strStatusValue;
                    objEventDetail_out.UserName = strUserNameValue;
                    objEventDetail_out.What = strSysCallValue;
                    objEventDetail_out.Where = strWhere;
                }
                else
                {

                    // Events outside the filter are marked for skipping and produce no detail.
                    bSkipLocalEvent = true;
                    objEventDetail_out = null;
                }
            }
            catch (Exception ObjEx)
            {
                // The error is logged with the file server's name, the Linux OS tag and its error
                // file path. bSkipLocalEvent is left as it was, so the caller sees null without
                // the skip mark.
                m_ObjCommonTasks.WriteNetAppLog("ConvertRawEventToEventDetail Error : " + ObjEx.Message, m_FileServerInfo.FileServerIPOrName, OperatingSystem.Linux, m_FileServerInfo.str_ErrorFilePath);
                objEventDetail_out = null;
            }

            // This sits outside the try, so a full garbage collection runs on every call: kept,
            // skipped and failed events alike.
            GC.Collect();
            return objEventDetail_out;
        }
        /// <summary>
        /// Splits the text of one syscall record into named pairs for a fixed set of keys. Tokens
        /// that match no listed key are treated as more words of the previous value, which lets
        /// values containing spaces survive the split on single spaces.
        /// </summary>
        private List<FieldValuePair> GetFieldValuePairFromSysCall(string strSysCallValue)
        {
            List<FieldValuePair> lstFieldValuePair_out = new List<FieldValuePair>();
            try
            {
                // Splitting on a single space turns runs of spaces into empty tokens. The final
                // branch of the loop skips them.
                string[] splitarr = System.Text.RegularExpressions.Regex.Split(strSysCallValue, " ");

                // value persists across iterations because the continuation branch rebuilds the
                // last pair's value from it.
                string value = "";
                FieldValuePair objFieldValuePair = new FieldValuePair();
                for (int index = 0; index < splitarr.Count(); index++)
                {

                    if (splitarr[index].StartsWith("arch="))
                    {
                        value = "";
                        objFieldValuePair = new FieldValuePair();
                        // Splitting on the key and taking the last part leaves the text after the
                        // key, so "a1=1ed" gives "1ed". The keys contain no regex metacharacters,
                        // so they match literally.
                        value = System.Text.RegularExpressions.Regex.Split(splitarr[index], "arch=").Last();
                        objFieldValuePair.strFieldName = "arch";
                        objFieldValuePair.strValue = value;
                        lstFieldValuePair_out.Add(objFieldValuePair);
                    }

                    else if (splitarr[index].StartsWith("syscall="))
                    {
                        value = "";
                        objFieldValuePair = new FieldValuePair();
                        value = System.Text.RegularExpressions.Regex.Split(splitarr[index], "syscall=").Last();
                        objFieldValuePair.strFieldName = "syscall";
                        objFieldValuePair.strValue = value;
                        lstFieldValuePair_out.Add(objFieldValuePair);
                    }

                    else if (splitarr[index].StartsWith("success="))
                    {
                        value = "";
                        value = System.Text.RegularExpressions.Regex.Split(splitarr[index], "success=").Last();
                        objFieldValuePair = new FieldValuePair();
                        objFieldValuePair.strFieldName = "success";
                        objFieldValuePair.strValue = value;
                        lstFieldValuePair_out.Add(objFieldValuePair);
                    }

                    else if (splitarr[index].StartsWith("exit="))
                    {
                        value = "";
                        value = System.Text.RegularExpressions.Regex.Split(splitarr[index], "exit=").Last();
                        objFieldValuePair = new FieldValuePair();
                        objFieldValuePair.strFieldName = "exit";
                        objFieldValuePair.strValue = value;
                        lstFieldValuePair_out.Add(objFieldValuePair);
                    }

                    else if (splitarr[index].StartsWith("a0="))
                    {
                        value = "";
                        value = System.Text.RegularExpressions.Regex.Split(splitarr[index], "a0=").Last();
                        objFieldValuePair = new FieldValuePair();
                        objFieldValuePair.strFieldName = "a0";
                        objFieldValuePair.strValue = value;
                        lstFieldValuePair_out.Add(objFieldValuePair);
                    }

                    else if (splitarr[index].StartsWith("a1="))
                    {
                        value = "";
                        value = System.Text.RegularExpressions.Regex.Split(splitarr[index], "a1=").Last();
                        objFieldValuePair = new FieldValuePair();
                        objFieldValuePair.strFieldName = "a1";
                        objFieldValuePair.strValue = value;
                        lstFieldValuePair_out.Add(objFieldValuePair);
                    }

                    else if (splitarr[index].StartsWith("a2="))
                    {
                        value = "";
                        value = System.Text.RegularExpressions.Regex.Split(splitarr[index], "a2=").Last();
                        objFieldValuePair = new FieldValuePair();
                        objFieldValuePair.strFieldName = "a2";
                        objFieldValuePair.strValue = value;
                        lstFieldValuePair_out.Add(objFieldValuePair);
                    }

                    else if (splitarr[index].StartsWith("a3="))
                    {
                        value = "";
                        value = System.Text.RegularExpressions.Regex.Split(splitarr[index], "a3=").Last();
                        objFieldValuePair = new FieldValuePair();
                        objFieldValuePair.strFieldName = "a3";
                        objFieldValuePair.strValue = value;
                        lstFieldValuePair_out.Add(objFieldValuePair);
                    }
                    else if (splitarr[index].StartsWith("items="))
                    {
                        value = System.Text.RegularExpressions.Regex.Split(splitarr[index], "items=").Last();
                        objFieldValuePair = new FieldValuePair();
                        objFieldValuePair.strFieldName = "items";
                        objFieldValuePair.strValue = value;
                        lstFieldValuePair_out.Add(objFieldValuePair);
                    }

                    else if (splitarr[index].StartsWith("ppid="))
                    {
                        value = System.Text.RegularExpressions.Regex.Split(splitarr[index], "ppid=").Last();
                        objFieldValuePair = new FieldValuePair();
                        objFieldValuePair.strFieldName = "ppid";
                        objFieldValuePair.strValue = value;
                        lstFieldValuePair_out.Add(objFieldValuePair);
                    }

                    else if (splitarr[index].StartsWith("pid="))
                    {
                        value = System.Text.RegularExpressions.Regex.Split(splitarr[index], "pid=").Last();
                        objFieldValuePair = new FieldValuePair();
                        objFieldValuePair.strFieldName = "pid";
                        objFieldValuePair.strValue = value;
                        lstFieldValuePair_out.Add(objFieldValuePair);
                    }

                    else if (splitarr[index].StartsWith("auid="))
                    {
                        value = System.Text.RegularExpressions.Regex.Split(splitarr[index], "auid=").Last();
                        objFieldValuePair = new FieldValuePair();
                        objFieldValuePair.strFieldName = "auid";
                        objFieldValuePair.strValue = value;
                        lstFieldValuePair_out.Add(objFieldValuePair);
                    }

                    else if (splitarr[index].StartsWith("uid="))
                    {
                        value = System.Text.RegularExpressions.Regex.Split(splitarr[index], "uid=").Last();
                        objFieldValuePair = new FieldValuePair();
                        objFieldValuePair.strFieldName = "uid";
                        objFieldValuePair.strValue = value;
                        lstFieldValuePair_out.Add(objFieldValuePair);
                    }

                    else if (splitarr[index].StartsWith("gid="))
                    {
                        value = System.Text.RegularExpressions.Regex.Split(splitarr[index], "gid=").Last();
                        objFieldValuePair = new FieldValuePair();
                        objFieldValuePair.strFieldName = "gid";
                        objFieldValuePair.strValue = value;
                        lstFieldValuePair_out.Add(objFieldValuePair);
                    }

                    else if (splitarr[index].StartsWith("euid="))
                    {
                        value = System.Text.RegularExpressions.Regex.Split(splitarr[index], "euid=").Last();
                        objFieldValuePair = new FieldValuePair();
                        objFieldValuePair.strFieldName = "euid";
                        objFieldValuePair.strValue = value;
                        lstFieldValuePair_out.Add(objFieldValuePair);
                    }

                    else if (splitarr[index].StartsWith("suid="))
                    {
                        value = System.Text.RegularExpressions.Regex.Split(splitarr[index], "suid=").Last();
                        objFieldValuePair = new FieldValuePair();
                        objFieldValuePair.strFieldName = "suid";
                        objFieldValuePair.strValue = value;
                        lstFieldValuePair_out.Add(objFieldValuePair);
                    }

                    else if (splitarr[index].StartsWith("fsuid="))
                    {
                        value = System.Text.RegularExpressions.Regex.Split(splitarr[index], "fsuid=").Last();
                        objFieldValuePair = new FieldValuePair();
                        objFieldValuePair.strFieldName = "fsuid";
                        objFieldValuePair.strValue = value;
                        lstFieldValuePair_out.Add(objFieldValuePair);
                    }

                    else if (splitarr[index].StartsWith("egid="))
                    {
                        value = System.Text.RegularExpressions.Regex.Split(splitarr[index], "egid=").Last();
                        objFieldValuePair = new FieldValuePair();
                        objFieldValuePair.strFieldName = "egid";
                        objFieldValuePair.strValue = value;
                        lstFieldValuePair_out.Add(objFieldValuePair);
                    }

                    else if (splitarr[index].StartsWith("sgid="))
                    {
                        value = System.Text.RegularExpressions.Regex.Split(splitarr[index], "sgid=").Last();
                        objFieldValuePair = new FieldValuePair();
                        objFieldValuePair.strFieldName = "sgid";
                        objFieldValuePair.strValue = value;
                        lstFieldValuePair_out.Add(objFieldValuePair);
                    }

                    else if (splitarr[index].StartsWith("fsgid="))
                    {
                        value = System.Text.RegularExpressions.Regex.Split(splitarr[index], "fsgid=").Last();
                        objFieldValuePair = new FieldValuePair();
                        objFieldValuePair.strFieldName = "fsgid";
                        objFieldValuePair.strValue = value;
                        lstFieldValuePair_out.Add(objFieldValuePair);
                    }

                    else if (splitarr[index].StartsWith("tty="))
                    {
                        value = System.Text.RegularExpressions.Regex.Split(splitarr[index], "tty=").Last();
                        objFieldValuePair = new FieldValuePair();
                        objFieldValuePair.strFieldName = "tty";
                        objFieldValuePair.strValue = value;
                        lstFieldValuePair_out.Add(objFieldValuePair);
                    }

                    else if (splitarr[index].StartsWith("ses="))
                    {
                        value = System.Text.RegularExpressions.Regex.Split(splitarr[index], "ses=").Last();
                        objFieldValuePair = new FieldValuePair();
                        objFieldValuePair.strFieldName = "ses";
                        objFieldValuePair.strValue = value;
                        lstFieldValuePair_out.Add(objFieldValuePair);
                    }

                    else if (splitarr[index].StartsWith("comm="))
                    {
                        value = System.Text.RegularExpressions.Regex.Split(splitarr[index], "comm=").Last();
                        objFieldValuePair = new FieldValuePair();
                        objFieldValuePair.strFieldName = "comm";
                        objFieldValuePair.strValue = value;
                        lstFieldValuePair_out.Add(objFieldValuePair);
                    }

                    else if (splitarr[index].StartsWith("exe="))
                    {
                        value = System.Text.RegularExpressions.Regex.Split(splitarr[index], "exe=").Last();
                        objFieldValuePair = new FieldValuePair();
                        objFieldValuePair.strFieldName = "exe";
                        objFieldValuePair.strValue = value;
                        lstFieldValuePair_out.Add(objFieldValuePair);
                    }

                    else if (splitarr[index].StartsWith("key="))
                    {
                        value = System.Text.RegularExpressions.Regex.Split(splitarr[index], "key=").Last();
                        objFieldValuePair = new FieldValuePair();
                        objFieldValuePair.strFieldName = "key";
                        objFieldValuePair.strValue = value;
                        lstFieldValuePair_out.Add(objFieldValuePair);
                    }

                    else if (splitarr[index].StartsWith("subj="))
                    {
                        value = System.Text.RegularExpressions.Regex.Split(splitarr[index], "subj=").Last();
                        objFieldValuePair = new FieldValuePair();
                        objFieldValuePair.strFieldName = "subj";
                        objFieldValuePair.strValue = value;
                        lstFieldValuePair_out.Add(objFieldValuePair);
                    }

                    else if (splitarr[index] != "")
                    {
                        value = value + " " + splitarr[index];
                        lstFieldValuePair_out[lstFieldValuePair_out.Count() - 1].strValue = value;
                    }
                }
            }
            catch (Exception ObjEx)
            {

            }

            // The empty catch means any exception ends parsing and returns the pairs gathered so
            // far, possibly none. A full collection runs before returning.
            GC.Collect();
            return lstFieldValuePair_out;
        }
        /// <summary>
        /// Collects only cwd= tokens from one record. There is no continuation branch, so a
        /// directory containing spaces keeps only the text up to its first space. Several cwd=
        /// tokens give several pairs, and ConvertRawEventToEventDetail uses the first.
        /// </summary>
        private List<FieldValuePair> GetFieldValuePairFromCWD(string strCWDValue)
        {
            // The split runs before the try, so a null argument throws out of this method instead
            // of being swallowed.
            string[] splitarr = System.Text.RegularExpressions.Regex.Split(strCWDValue, " ");
            string value = "";
            FieldValuePair objFieldValuePair = new FieldValuePair();
            List<FieldValuePair> objLstFieldValuePair = new List<FieldValuePair>();

            try
            {
                for (int index = 0; index < splitarr.Count(); index++)
                {
                    if (splitarr[index].StartsWith("cwd="))
                    {
                        value = "";
                        objFieldValuePair = new FieldValuePair();
                        value = System.Text.RegularExpressions.Regex.Split(splitarr[index], "cwd=").Last();
                        objFieldValuePair.strFieldName = "cwd";
                        objFieldValuePair.strValue = value;
                        objLstFieldValuePair.Add(objFieldValuePair);
                    }
                }
            }
            catch (Exception ObjEx)
            {

            }

            GC.Collect();
            return objLstFieldValuePair;
        }
        /// <summary>
        /// Parses one PATH record in two phases. First it cuts the name= value out by position, so
        /// a name containing spaces stays whole. Then it rebuilds the text as the first token plus
        /// everything from " inode=" on, and splits that into pairs. The name pair is always first
        /// in the list when the first phase succeeds.
        /// </summary>
        private List<FieldValuePair> GetFieldValuePairFromPATH(string strPathValue)
        {
            List<FieldValuePair> objLstFieldValuePair = new List<FieldValuePair>();
            try
            {
                string value = "";
                FieldValuePair objFieldValuePair = new FieldValuePair();

                try
                {
                    // StringBuilder.Remove returns the same builder, so objSB, objSB1 and objSB2
                    // all refer to one buffer that each step edits in turn.
                    objFieldValuePair.strFieldName = "name";
                    System.Text.StringBuilder objSB = new System.Text.StringBuilder();
                    objSB.Append(strPathValue);
                    // Removes as many characters as the index of name=, starting at item=. For
                    // "item=0 name=/a b inode=5 mode=0100644" that is Remove(0, 7), which leaves
                    // "name=/a b inode=5 mode=0100644". The count equals the item=N prefix only
                    // when item= opens the string.
                    System.Text.StringBuilder objSB1 = objSB.Remove(strPathValue.IndexOf("item="), strPathValue.IndexOf("name="));
                    string sVal = objSB1.ToString();
                    string[] strFull = System.Text.RegularExpressions.Regex.Split(strPathValue, " ");

                    // strCWD is just the first space-separated token of the original text,
                    // "item=0" in the example. It is kept so the rebuilt text still starts with
                    // it.
                    string strCWD = strFull.First();
                    // Cuts the builder at the last " inode=", leaving "name=/a b", and keeps the
                    // cut tail " inode=5 mode=0100644" for the second phase. A missing inode= or
                    // name= gives index -1, and Remove or Substring throws.
                    System.Text.StringBuilder objSB2 = objSB.Remove(sVal.LastIndexOf(" inode="), sVal.Length - sVal.LastIndexOf(" inode="));
                    string strBackupIFEX = sVal.Substring(sVal.LastIndexOf(" inode="));
                    sVal = objSB2.ToString();
                    string str = "";
                    if (sVal.Contains("name="))
                    {
                        // Only the first "name=" is removed, so the example stores the name pair
                        // "/a b".
                        str = sVal.Remove(sVal.IndexOf("name="), "name=".Length);
                    }
                    else
                    {
                        str = sVal;
                    }
                    objFieldValuePair.strValue = str;
                    objLstFieldValuePair.Add(objFieldValuePair);

                    // The rebuilt text, "item=0 inode=5 mode=0100644" in the example, no longer
                    // holds the name. If the first phase threw, this is skipped, no name pair
                    // exists, and the original text is parsed unchanged.
                    strPathValue = strCWD + strBackupIFEX;
                }
                catch (Exception ObjEx)
                {

                }

                string[] splitarr = System.Text.RegularExpressions.Regex.Split(strPathValue, " ");

                for (int index = 0; index < splitarr.Count(); index++)
                {
                    if (splitarr[index].StartsWith("item="))
                    {
                        value = "";
                        objFieldValuePair = new FieldValuePair();
                        value = System.Text.RegularExpressions.Regex.Split(splitarr[index], "item=").Last();
                        objFieldValuePair.strFieldName = "item";
                        objFieldValuePair.strValue = value;
                        objLstFieldValuePair.Add(objFieldValuePair);
                    }
                    else if (splitarr[index].StartsWith("name="))
                    {
                    }
                    else if (splitarr[index].StartsWith("inode="))
                    {
                        value = "";
                        objFieldValuePair = new FieldValuePair();
                        value = System.Text.RegularExpressions.Regex.Split(splitarr[index], "inode=").Last();
                        objFieldValuePair.strFieldName = "inode";
                        objFieldValuePair.strValue = value;
                        objLstFieldValuePair.Add(objFieldValuePair);
                    }
                    else if (splitarr[index].StartsWith("dev="))
                    {
                        value = "";
                        objFieldValuePair = new FieldValuePair();
                        value = System.Text.RegularExpressions.Regex.Split(splitarr[index], "dev=").Last();
                        objFieldValuePair.strFieldName = "dev";
                        objFieldValuePair.strValue = value;
                        objLstFieldValuePair.Add(objFieldValuePair);
                    }
                    else if (splitarr[index].StartsWith("mode="))
                    {
                        value = "";
                        objFieldValuePair = new FieldValuePair();
                        value = System.Text.RegularExpressions.Regex.Split(splitarr[index], "mode=").Last();
                        objFieldValuePair.strFieldName = "mode";
                        objFieldValuePair.strValue = value;
                        objLstFieldValuePair.Add(objFieldValuePair);
                    }
                    else if (splitarr[index].StartsWith("ouid="))
                    {
                        value = "";
                        objFieldValuePair = new FieldValuePair();
                        value = System.Text.RegularExpressions.Regex.Split(splitarr[index], "ouid=").Last();
                        objFieldValuePair.strFieldName = "ouid";
                        objFieldValuePair.strValue = value;
                        objLstFieldValuePair.Add(objFieldValuePair);
                    }
                    else if (splitarr[index].StartsWith("ogid="))
                    {
                        value = "";
                        objFieldValuePair = new FieldValuePair();
                        value = System.Text.RegularExpressions.Regex.Split(splitarr[index], "ogid=").Last();
                        objFieldValuePair.strFieldName = "ogid";
                        objFieldValuePair.strValue = value;
                        objLstFieldValuePair.Add(objFieldValuePair);
                    }

                    else if (splitarr[index].StartsWith("rdev="))
                    {
                        value = "";
                        objFieldValuePair = new FieldValuePair();
                        value = System.Text.RegularExpressions.Regex.Split(splitarr[index], "rdev=").Last();
                        objFieldValuePair.strFieldName = "rdev";
                        objFieldValuePair.strValue = value;
                        objLstFieldValuePair.Add(objFieldValuePair);
                    }

                    else if (splitarr[index].StartsWith("nametype="))
                    {
                        value = "";
                        objFieldValuePair = new FieldValuePair();
                        value = System.Text.RegularExpressions.Regex.Split(splitarr[index], "nametype=").Last();
                        objFieldValuePair.strFieldName = "nametype";
                        objFieldValuePair.strValue = value;
                        objLstFieldValuePair.Add(objFieldValuePair);
                    }

                    else if (splitarr[index].StartsWith("objtype="))
                    {
                        value = "";
                        objFieldValuePair = new FieldValuePair();
                        value = System.Text.RegularExpressions.Regex.Split(splitarr[index], "objtype=").Last();
                        objFieldValuePair.strFieldName = "nametype";
                        objFieldValuePair.strValue = value;
                        objLstFieldValuePair.Add(objFieldValuePair);
                    }

                    else if (splitarr[index].StartsWith("obj="))
                    {
                        value = "";
                        objFieldValuePair = new FieldValuePair();
                        value = System.Text.RegularExpressions.Regex.Split(splitarr[index], "obj=").Last();
                        objFieldValuePair.strFieldName = "obj";
                        objFieldValuePair.strValue = value;
                        objLstFieldValuePair.Add(objFieldValuePair);
                    }

                    else if (splitarr[index].StartsWith("arch="))
                    {
                        value = "";
                        objFieldValuePair = new FieldValuePair();
                        value = System.Text.RegularExpressions.Regex.Split(splitarr[index], "arch=").Last();
                        objFieldValuePair.strFieldName = "arch";
                        objFieldValuePair.strValue = value;
                        objLstFieldValuePair.Add(objFieldValuePair);
                    }

                    else if (splitarr[index] != "")
                    {
                        value = value + " " + splitarr[index];
                        objLstFieldValuePair[objLstFieldValuePair.Count() - 1].strValue = value;
                    }
                }
            }
            catch (Exception ObjEx)
            {

            }


            // Exceptions in either phase are swallowed, so callers can get a list without name,
            // item or mode pairs. ConvertRawEventToEventDetail then treats those fields as empty
            // or -1.
            GC.Collect();
            return objLstFieldValuePair;
        }
        private void GetFieldValuePairFromUNKNOWN(string strUnKnownValue)
        {

        }
        /// <summary>
        /// Takes the raw text before the first occurrence of EventID, picks its second line, and
        /// returns what follows the last "-&gt;" on it. For example "A\nB-&gt;C\nD 77" with EventID
        /// "77" gives "A\nB-&gt;C\nD ", then lines "A", "B-&gt;C" and "D ", and returns "C". A line
        /// without "-&gt;" is returned whole.
        /// </summary>
        private string GetCorrectDateTime(string strRawData, string EventID)
        {
            string dt_out = "";
            try
            {
                System.Text.StringBuilder objStringBuilder = new System.Text.StringBuilder();
                objStringBuilder.Append(strRawData);
                // If EventID is absent, IndexOf gives -1 and Remove throws. Fewer than two lines
                // makes splitarr[1] throw. Either way the empty catch leaves the result as an
                // empty string.
                System.Text.StringBuilder objStringBuilder1 = objStringBuilder.Remove(strRawData.IndexOf(EventID), strRawData.Length - strRawData.IndexOf(EventID));
                string strVal = objStringBuilder1.ToString();
                string[] splitarr = System.Text.RegularExpressions.Regex.Split(strVal, "\n");
                string[] splitarr1 = System.Text.RegularExpressions.Regex.Split(splitarr[1], "->");
                dt_out = splitarr1.Last();
            }
            catch (Exception objEX)
            {

            }
            return dt_out;
        }
        /// <summary>
        /// Exposes the m_ObjErrorDetail field to callers.
        /// </summary>
        public ErrorDetail GetErrorDetail()
        {
            return m_ObjErrorDetail;
        }

    }
}
