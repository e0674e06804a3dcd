/*
 * Decides whether a file-system event passes a set of configured audit rules, and reports which
 * rule let it through. IsFilterPass walks the rules in order; CheckRule decides for each
 * user-policy entry whether the event's user is covered, drops common noise files for some policy
 * names, then hands the entry to CheckUserPolicy. CheckUserPolicy passes if any of the entry's
 * policy rules passes CheckPolicyRule, which requires the time, directory, file-name and event
 * checks all to pass. Each list check shares one rule: a list named "Default ... List" decides
 * from bExclude_Include alone, otherwise the result is whether "matched" equals bExclude_Include.
 * Every method catches its own exceptions, logs them through the one shared CommonTasks instance,
 * and falls back to false or an empty string.
 */
using System;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Net.Mail;
using System.Security;
using System.IO;
using LogReader;
using System.Xml.Serialization;
using System.Linq;



namespace LogReader
{
    /// <summary>
    /// Apart from the logging helper it keeps no state, so one instance can evaluate any number of
    /// events one after another.
    /// </summary>
    public class CFilterEvents
    {
        /// <summary>
        /// In the methods below it is used only in catch blocks, to write the error text through
        /// WriteNetAppLog.
        /// </summary>
        CommonTasks m_ObjCommonTasks = new CommonTasks();

        public CFilterEvents()
        {

        }

        /// <summary>
        /// Returns true as soon as one rule passes; strRuleID is set only by the CheckRule call
        /// that succeeds and is left unchanged otherwise. A null pRule gives false, and a null
        /// ObjCRulesData throws inside the try, is logged and also gives false.
        /// </summary>
        public bool IsFilterPass(CRulesData ObjCRulesData, CEventDetail ObjCEventDetail, ref string strRuleID, FileServerInfo ObjFileServerInfo)
        {
            bool bIsFilterPass = false;
            try
            {
                // Without this guard Count() on a null rule list would throw and be logged for
                // every event.
                if (ObjCRulesData.pRule != null)
                {
                    // Rules are tried in list order, so when two rules could both pass, the
                    // earlier one supplies strRuleID.
                    int iRule = (ObjCRulesData.pRule).Count();
                    for (int i = 0; i < iRule; i++)
                    {
                        // Only a true result stops the loop; a false from one rule simply moves on
                        // to the next.
                        bIsFilterPass = CheckRule(ObjCRulesData.pRule[i], ObjCEventDetail, ref strRuleID, ObjFileServerInfo);
                        if (bIsFilterPass == true)
                        {
                            return true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // This path always logs under OperatingSystem.NetApp with empty server fields,
                // unlike CheckProcess and the later checks, which log with the values from
                // ObjFileServerInfo.
                m_ObjCommonTasks.WriteNetAppLog("Catch IsFilterPass : Error -> " + ex.Message, "", OperatingSystem.NetApp, "");
            }
            // Reaching here means no rule returned true, or an exception ended the loop, so the
            // value is false.
            return bIsFilterPass;
        }

        /// <summary>
        /// For each user-policy entry in order it works out whether the event's user is covered,
        /// chooses the policy object to test, skips noise files for some policy names, and returns
        /// true with strRuleID on the first entry that passes. bIsRuleMatch is never set, so every
        /// other outcome, including a caught exception, returns false.
        /// </summary>
        private bool CheckRule(CRule ObjCRules, CEventDetail ObjCEventDetail, ref string strRuleID, FileServerInfo ObjFileServerInfo)
        {
            bool bIsRuleMatch = false;
            try
            {
                bool bIncludeUser = false;
                // Holds the first entry of User_Policy; later entries whose Policy_Rule is null
                // are evaluated with this entry instead.
                CUser_Policy ObjDefaultUsers = new CUser_Policy();
                int iDefaultItem = 0;
                // A null User_Policy makes Count() throw; the catch logs it and the rule fails.
                int iUser_Policy = (ObjCRules.User_Policy).Count();
                for (int j = 0; j < iUser_Policy; j++)
                {
                    CUser_Policy ObjCUserPolicy = ObjCRules.User_Policy[j];
                    string strPolicyUser = ObjCUserPolicy.Users;
                    // Keeps only the part after the last backslash, so "DOMAIN\alice" compares as
                    // "alice" and a bare "alice" is unchanged.
                    strPolicyUser = strPolicyUser.Split('\\').Last();
                    string strEventUser = ObjCEventDetail.UserName;
                    // Forward slashes are turned into backslashes first so both separators are
                    // stripped the same way: "corp/Alice" becomes "corp\Alice", then "Alice", then
                    // "alice".
                    if (strEventUser.Contains("/"))
                    {
                        strEventUser = strEventUser.Replace("/", @"\");
                    }
                    strEventUser = strEventUser.Split('\\').Last();
                    strPolicyUser = strPolicyUser.ToLower();
                    strEventUser = strEventUser.ToLower();
                    bIncludeUser = false;
                    // Identity "3" inverts the test: the user is covered only when no entry in the
                    // whole User_Policy list, this one included, names them. With entries "alice"
                    // and "bob", event user "carol" is covered and "alice" is not.
                    if (ObjCUserPolicy.User_Identity == "3")
                    {
                        int iMUser_Policy = (ObjCRules.User_Policy).Count();
                        for (int iDefaultUserPolicy = 0; iDefaultUserPolicy < iMUser_Policy; iDefaultUserPolicy++)
                        {
                            CUser_Policy ObjDefaultCUserPolicy = ObjCRules.User_Policy[iDefaultUserPolicy];
                            string strMPolicyUser = ObjDefaultCUserPolicy.Users;
                            strMPolicyUser = strMPolicyUser.Split('\\').Last();
                            // The entry names are compared case-insensitively after dropping any
                            // domain part, so "CORP\Alice" still blocks "alice".
                            if (strMPolicyUser.Equals(strEventUser, StringComparison.OrdinalIgnoreCase))
                            {
                                bIncludeUser = true;
                                break;
                            }
                        }
                        // Turns "found in the list" into "not covered" and the reverse, finishing
                        // the inverted test.
                        if (bIncludeUser)
                        {
                            bIncludeUser = false;
                        }
                        else
                        {
                            bIncludeUser = true;
                        }
                    }
                    else if (strPolicyUser.Equals(strEventUser, StringComparison.OrdinalIgnoreCase) || strPolicyUser.Equals("any live user", StringComparison.OrdinalIgnoreCase))
                    {
                        bIncludeUser = true;
                    }
                    else
                    {
                        bIncludeUser = false;
                    }

                    // iDefaultItem is 0 only on the first pass, so the fallback is always the
                    // first entry, whatever it contains.
                    if (iDefaultItem == 0)
                    {
                        ObjDefaultUsers = ObjCUserPolicy;
                    }
                    
                    // The whole object is swapped, so Policy_Name, the policy rules and the
                    // Rule_Id reported later all come from the first entry. If that first entry
                    // also has no Policy_Rule, CheckUserPolicy throws on Count(), logs it and
                    // returns false.
                    if (ObjCUserPolicy.Policy_Rule == null)
                    {
                        ObjCUserPolicy = ObjDefaultUsers;
                    }                                        
                    // The counter only feeds the first-pass test above; nothing else reads it.
                    iDefaultItem = iDefaultItem + 1;

                    // A user who is not covered moves straight to the next entry; no policy rule
                    // is tested for them.
                    if (bIncludeUser)
                    {
                        // Events whose bIsDir is "Z" skip the noise-file filter below and go
                        // straight to CheckUserPolicy.
                        if (ObjCEventDetail.bIsDir.Equals("Z", StringComparison.OrdinalIgnoreCase))
                        {
                        }
                        else
                        {
                            // Only these three policy names apply the filter; entries with any
                            // other Policy_Name go straight to CheckUserPolicy.
                            if (ObjCUserPolicy.Policy_Name.Equals("Audit All", StringComparison.OrdinalIgnoreCase) || ObjCUserPolicy.Policy_Name.Equals("Audit Shares Only", StringComparison.OrdinalIgnoreCase) || ObjCUserPolicy.Policy_Name.Equals("Audit all but Shares", StringComparison.OrdinalIgnoreCase))
                            {
                                // An entry named "Audit all but Shares" never reaches
                                // CheckUserPolicy here unless bIsDir is "Z"; the loop moves to the
                                // next entry.
                                if(ObjCUserPolicy.Policy_Name.Equals("Audit all but Shares", StringComparison.OrdinalIgnoreCase))
                                {
                                    continue;
                                }
                                // Building a FileInfo from an empty or malformed path throws; the
                                // catch then ends the whole rule with false, and later entries are
                                // not tried.
                                FileInfo fi = new FileInfo(ObjCEventDetail.NewPath);
                                string fileExtension = "";
                                string fileName = "";
                                fileName = fi.Name.ToLower();
                                fileExtension = fi.Extension.ToLower();
                                // The name tests are substring tests, so "~" anywhere drops the
                                // event ("~$report.docx" and "report~1.doc" alike), while ".tmp"
                                // and ".lnk" must be the exact extension.
                                if (fileName.Contains("desktop.ini") || fileName.Contains("~") || fileExtension.Equals(".tmp") || fileExtension.Equals(".lnk") || fileName.Contains("thumbs.db"))
                                {
                                    continue;
                                }
                                // For a rename the old name is checked too, so renaming a temp
                                // file to a real name, or the other way round, is still dropped.
                                if (ObjCEventDetail.What.Equals("rename", StringComparison.OrdinalIgnoreCase))
                                {
                                    FileInfo fi2 = new FileInfo(ObjCEventDetail.OldPath);
                                    string fileExtension1 = "";
                                    string fileName1 = "";
                                    fileName1 = fi2.Name.ToLower();
                                    fileExtension1 = fi2.Extension.ToLower();
                                    if (fileName1.Contains("desktop.ini") || fileName1.Contains("~") || fileExtension1.Equals(".tmp") || fileExtension1.Equals(".lnk") || fileName1.Contains("thumbs.db"))
                                    {
                                        continue;
                                    }
                                }
                            }
                        }

                        // bIncludeUser is always true at this point, so CheckUserPolicy's own gate
                        // on it always passes here.
                        if (CheckUserPolicy(ObjCUserPolicy, ObjCEventDetail, bIncludeUser , ObjFileServerInfo))
                        {
                            // The reported ID comes from the object actually tested, which after
                            // the fallback at the null-Policy_Rule step is the first entry's
                            // Rule_Id.
                            strRuleID = ObjCUserPolicy.Rule_Id; 
                            return true;
						}
					}
                }
            }
            catch (Exception ex)
            {
                m_ObjCommonTasks.WriteNetAppLog("Catch CheckRule : Error -> " + ex.Message, "", OperatingSystem.NetApp, "");
            }
            return bIsRuleMatch;
        }

        /// <summary>
        /// Passes when any one policy rule passes CheckPolicyRule and bIncludeUser is true; rules
        /// are tried in order and the first pass returns at once. A null Policy_Rule throws on
        /// Count(), is logged, and gives false.
        /// </summary>
        private bool CheckUserPolicy(CUser_Policy pUserPolicy, CEventDetail ObjCEventDetail, bool bIncludeUser, FileServerInfo ObjFileServerInfo)
        {
            try
            {
                // An empty list skips the loop and returns false, so an entry with no rules never
                // passes.
                int iPolicy_Rule = (pUserPolicy.Policy_Rule).Count();
                for (int i = 0; i < iPolicy_Rule; i++)
                {
                    CPolicy_Rule ObjCPolicy_Rule = pUserPolicy.Policy_Rule[i];
                    if (CheckPolicyRule(ObjCPolicy_Rule, ObjCEventDetail, ObjFileServerInfo))
                    {
                        if (bIncludeUser)
                        {
                            return true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                m_ObjCommonTasks.WriteNetAppLog("Catch CheckUserPolicy : Error -> " + ex.Message, "", OperatingSystem.NetApp, "");
            }
            return false;
        }

        /// <summary>
        /// Uses only element [0] of each of its four lists. The &amp;&amp; chain runs in order
        /// time, directory, file name, events and stops at the first false, so later checks do not
        /// run and cannot log. An empty or null list throws, is logged, and the rule fails.
        /// </summary>
        private bool CheckPolicyRule(CPolicy_Rule ObjCPolicy_Rule, CEventDetail ObjCEventDetail, FileServerInfo ObjFileServerInfo)
        {
            try
            {
                if (CheckMonitoringTime(ObjCPolicy_Rule.Monitor_Time[0], ObjCEventDetail.dateTime, ObjFileServerInfo)&&
						CheckDirectory(ObjCPolicy_Rule.Directories[0], ObjCEventDetail, ObjFileServerInfo) &&
						CheckFileName(ObjCPolicy_Rule.File_Name[0], ObjCEventDetail, ObjFileServerInfo) && 
						CheckEvents(ObjCPolicy_Rule.Events[0], ObjCEventDetail, ObjFileServerInfo))
					{
						return true;
					}
			
            }
            catch (Exception ex)
            {
                m_ObjCommonTasks.WriteNetAppLog("Catch CheckUserPolicy : Error -> " + ex.Message, "", OperatingSystem.NetApp, "");
            }
            return false;
        }
				
		/// <summary>
		/// With the default list the event kind is ignored and bExclude_Include alone decides.
		/// Otherwise the event's What is looked up in Folder_Event for folder events and in
		/// File_Event for all others, and the result is true exactly when "found" equals
		/// bExclude_Include.
		/// </summary>
		public bool CheckEvents(CEvents ObjCEvents, CEventDetail ObjCEventDetail, FileServerInfo ObjFileServerInfo)
        {
            try
            {
                // The name comparison ignores case here, unlike the same test in CheckDirectory,
                // CheckProcess and CheckFileName, which use a case-sensitive Equals.
                if (ObjCEvents.List_Name.Equals("Default Event List", StringComparison.OrdinalIgnoreCase))
                {
                    if (ObjCEvents.bExclude_Include)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }

                bool bIsEvent = false;
                int iFile_Event = 0;
                // Both "Z" and "Folder" select the folder list; "File", an empty value and
                // anything else use the file list.
                if (ObjCEventDetail.bIsDir == "Z" || ObjCEventDetail.bIsDir == "Folder")
                {
                    iFile_Event = (ObjCEvents.Folder_Event).Count();
                    for (int i = 0; i < iFile_Event; i++)
                    {
                        // string.Equals without a comparison option is ordinal and case-sensitive,
                        // so "Rename" does not match a list entry "rename". A null What throws and
                        // the check fails.
                        if (ObjCEventDetail.What.Equals(ObjCEvents.Folder_Event[i]))
                        {
                            bIsEvent = true;
                            break;
                        }
                    }
                }
                else
                {
                    iFile_Event = (ObjCEvents.File_Event).Count();
                    for (int i = 0; i < iFile_Event; i++)
                    {
                        if (ObjCEventDetail.What.Equals(ObjCEvents.File_Event[i]))
                        {
                            bIsEvent = true;
                            break;
                        }
                    }
                }

                // Worked table: found with include gives true, found with exclude gives false, not
                // found with include gives false, not found with exclude gives true.
                if (bIsEvent)
                {
                    if (ObjCEvents.bExclude_Include)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    if (ObjCEvents.bExclude_Include)
                    {
                        return false;
                    }
                    return true;
                }
            }
            catch (Exception ex)
            {
                m_ObjCommonTasks.WriteNetAppLog("Catch CheckEvents : Error -> " + ex.Message, "", OperatingSystem.NetApp, "");
            }
            return false;
        }

        /// <summary>
        /// Sets a flag when any directory entry matches NewPath in one of three ways: equal after
        /// trimming trailing backslashes, a case-insensitive prefix, or, for UNC paths, a
        /// comparison after the server name is removed. The flag is never cleared inside the loop,
        /// so one matching entry is enough, and the result follows the same include/exclude table
        /// as CheckEvents.
        /// </summary>
        private bool CheckDirectory(CDirectories ObjCDirectories, CEventDetail ObjCEventDetail, FileServerInfo ObjFileServerInfo)
		{
			try
			{
				// This Equals is case-sensitive, so only the exact text "Default Directory List"
				// takes the shortcut.
				if (ObjCDirectories.List_Name.Equals("Default Directory List"))
				{
					if(ObjCDirectories.bExclude_Include)
					{
						return true;
					}
                    else
					{
						return false;
					}
				}

				bool bIsDirectory = false;
				int iDirectory = 0;
				// A null Directory list throws on Count(); the catch logs it and the check returns
				// false.
				iDirectory = (ObjCDirectories.Directory).Count();
				for (int i = 0; i < iDirectory; i++)
				{
					// Example: NewPath "C:\Data\" and entry "c:\data" both become "c:\data" and
					// match.
					string strNewPathLower = ObjCEventDetail.NewPath.ToLower().TrimEnd('\\');
                    if (strNewPathLower == ObjCDirectories.Directory[i].ToLower().TrimEnd('\\'))
                    {
                        bIsDirectory = true;
                    }
                    // This prefix test adds no separator, so entry "C:\Data" also matches
                    // "C:\Database\x.txt".
                    if (ObjCEventDetail.NewPath.ToLower().StartsWith(ObjCDirectories.Directory[i].ToLower()))
					{
						bIsDirectory = true;
					}
                    // For "\\srv\share\dir\a.txt" the split gives "", "", "srv", "share", "dir",
                    // "a.txt", so element [2] is the server name.
                    if (ObjCEventDetail.NewPath.StartsWith(@"\\"))
                    {
                        string[] strNewPathParts = ObjCEventDetail.NewPath.Split('\\');
                        string strRemove = @"\\" + strNewPathParts[2];
                        // The text "\\srv" is used as a regular expression, where the doubled
                        // backslash matches one backslash, so every "\srv" is removed and
                        // "\\share\dir\a.txt" is left with a leading double backslash.
                        string strFilePath = System.Text.RegularExpressions.Regex.Replace(ObjCEventDetail.NewPath, strRemove, "");
                        // This trim removes that leftover leading pair, giving "share\dir\a.txt".
                        if (strFilePath.StartsWith(@"\\"))
                        {
                            strFilePath = strFilePath.TrimStart('\\');
                        }
                        // The path is brought to exactly one trailing backslash so prefix tests
                        // stop on a folder boundary: "share\dir\a.txt" becomes "share\dir\a.txt\",
                        // and entry "\share\dir\" becomes "share\dir\".
                        strFilePath = strFilePath.TrimEnd('\\');
                        strFilePath = strFilePath + @"\";
                        string strDirectory = ObjCDirectories.Directory[i].Trim('\\') + @"\";
                        // The branches are tried in order and only the first that applies runs. An
                        // entry made only of backslashes matches every UNC path. A "File" event
                        // whose trimmed path equals or ends with the entry falls into an empty
                        // branch, so this block does not set the flag for it, though the tests
                        // above may already have.
                        if (strDirectory == @"\")
                        {
                            bIsDirectory = true;
                        }
                        else if (strFilePath.ToLower() == strDirectory.ToLower() && ObjCEventDetail.bIsDir == "File")
                        {
                        }
                        else if (strFilePath.ToLower().StartsWith(strDirectory.ToLower()))
                        {
                            // Example: entry "share\dir" against "share\dir\a.txt\" matches here.
                            bIsDirectory = true;
                        }
                        else if (strFilePath.ToLower().EndsWith(strDirectory.ToLower()) && ObjCEventDetail.bIsDir == "File")
                        {
                        }
                        else if (("\\" + strFilePath.ToLower()).Contains("\\" + strDirectory.ToLower()))
                        {
                            // Prefixing both sides with a backslash lets the entry match any run
                            // of whole folders in the path: entry "dir" matches "share\dir\a.txt\"
                            // through "\dir\".
                            bIsDirectory = true;
                        }
                    }
                }
				// Same table as CheckEvents: the check passes exactly when "matched" equals
				// bExclude_Include.
				if (bIsDirectory)
				{
					if (ObjCDirectories.bExclude_Include)
					{
						return true;
					}
					else
					{
						return false;
					}
				}
				else
				{
					if (ObjCDirectories.bExclude_Include)
					{
						return false;
                    }
                    return true;
				}

			}
			catch (Exception ex)
			{
				m_ObjCommonTasks.WriteNetAppLog("Catch CheckEvents : Error -> " , "", OperatingSystem.NetApp, "");
			}
			return false;
		}
				
		/// <summary>
		/// Compares the event's ProcessName with each name in ProcessNames, ignoring case and with
		/// no early exit, then applies the same include/exclude table. The default list decides
		/// from bExclude_Include alone, and a null ProcessName or list throws, is logged with the
		/// server's name and system, and fails the check.
		/// </summary>
		private bool CheckProcess(CProcesses ObjCProcesses, CEventDetail ObjCEventDetail, FileServerInfo ObjFileServerInfo)
        {
            try
            {
                if (ObjCProcesses.List_Name.Equals("Default Process List"))
                {
                    if (ObjCProcesses.bExclude_Include)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }

                bool bIsProcess = false;
                int iProcess = 0;
                iProcess = (ObjCProcesses.ProcessNames).Count();
                for (int i = 0; i < iProcess; i++)
                {
                    if (ObjCEventDetail.ProcessName.Equals(ObjCProcesses.ProcessNames[i], StringComparison.OrdinalIgnoreCase))
                    {
                        bIsProcess = true;
                    }
                }
                if (bIsProcess)
                {
                    if (ObjCProcesses.bExclude_Include)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    if (ObjCProcesses.bExclude_Include)
                    {
                        return false;
                    }

                    return true;
                }

            }
            catch (Exception ex)
            {
                m_ObjCommonTasks.WriteNetAppLog("Catch CheckProcess : Error -> " + ex.Message, ObjFileServerInfo.FileServerIPOrName, ObjFileServerInfo.ServerOperatingSystem, "");
            }
            return false;
        }

        /// <summary>
        /// Default list: include passes everything, exclude passes only "Folder" events. Otherwise
        /// only events with bIsDir "File" are tested against the names; any other kind stays
        /// unmatched and so passes only when bExclude_Include is false. bIsMatch is never reset
        /// inside the loop, so once one entry matches, the final result is a match.
        /// </summary>
        private bool CheckFileName(CFile_Name ObjCFile_Name, CEventDetail ObjCEventDetail, FileServerInfo ObjFileServerInfo)
        {
            try
            {
                if (ObjCFile_Name.List_Name.Equals("Default File Name List"))
                {
                    if (ObjCFile_Name.bExclude_Include)
                    {
                        return true;
                    }
                    // With an exclude default list a "Folder" event still passes, while "File",
                    // "Z" and empty values fail.
                    if (ObjCEventDetail.bIsDir == "Folder")
                    {
                        return true;
                    }
                    return false;
                }

                bool bIsMatch = false;
                if (ObjCEventDetail.bIsDir == "File")
                {
                    string strOldFile = ObjCEventDetail.OldPath;
                    strOldFile = strOldFile.ToLower();
                    string strNewFile = ObjCEventDetail.NewPath;
                    strNewFile = strNewFile.ToLower();
                    int iListName = (ObjCFile_Name.Name).Count();
                    for (int i = 0; i < iListName; i++)
                    {
                        string strListName = ObjCFile_Name.Name[i];                        
                        // Both paths are lowered again for every entry because the non-UNC branch
                        // below cuts them down to bare file names; without this, the next entry
                        // would be compared against names instead of full paths.
                        strOldFile = ObjCEventDetail.OldPath.ToLower();
                        strNewFile = ObjCEventDetail.NewPath.ToLower();
                        // Entries starting with a double backslash are treated as full UNC paths
                        // and compared against the whole old and new paths; all other entries are
                        // compared against the bare file name.
                        if (strListName.StartsWith(@"\\"))
                        {
                            // An exact match with either path counts; the continue skips the
                            // fallback tests, and because the flag is never reset, later entries
                            // cannot undo the match.
                            if (strListName.Equals(strOldFile, StringComparison.OrdinalIgnoreCase))
                            {
                                bIsMatch = true;
                                continue;
                            }
                            else if (strListName.Equals(strNewFile, StringComparison.OrdinalIgnoreCase))
                            {
                                bIsMatch = true;
                                continue;
                            }
                            else
                            {
                                // The entry appearing anywhere inside either path, ignoring case,
                                // also counts as a match.
                                int indexoldpath = strOldFile.IndexOf(strListName, StringComparison.OrdinalIgnoreCase);
                                int indexnewpath = strNewFile.IndexOf(strListName, StringComparison.OrdinalIgnoreCase);
                                if ((indexoldpath >= 0) || (indexnewpath >= 0))
                                {
                                    bIsMatch = true;
                                }
                                if (bIsMatch)
                                {
                                    continue;
                                }
                                else if (strListName.EndsWith("*"))
                                {
                                    string strListNamePrefix = strListName.Split('*').First();
                                    if (strOldFile.StartsWith(strListNamePrefix, StringComparison.OrdinalIgnoreCase) || strNewFile.StartsWith(strListNamePrefix, StringComparison.OrdinalIgnoreCase))
                                    {
                                        bIsMatch = true;
                                        break;
                                    }
                                }
                                else if (strListName.Contains("Thumbs.db"))
                                {
                                    if ((strOldFile.Contains("Thumbs.db")) || (strNewFile.Contains("Thumbs.db")))
                                    {
                                        bIsMatch = true;
                                        break;
                                    }
                                }
                                else if (strListName.Contains("desktop.ini"))
                                {
                                    if ((strOldFile.Contains("desktop.ini")) || (strNewFile.Contains("desktop.ini")))
                                    {
                                        bIsMatch = true;
                                        break;
                                    }
                                }
                                else if (strListName.EndsWith(".lnk", StringComparison.OrdinalIgnoreCase))
                                {
                                    if ((strOldFile.EndsWith(".lnk", StringComparison.OrdinalIgnoreCase)) || (strNewFile.EndsWith(".lnk", StringComparison.OrdinalIgnoreCase)))
                                    {
                                        bIsMatch =true;
                                        break;
                                    }
                                }
                                else if (strListName.EndsWith(".tmp", StringComparison.OrdinalIgnoreCase))
                                {
                                    if ((strOldFile.EndsWith(".tmp", StringComparison.OrdinalIgnoreCase)) || (strNewFile.EndsWith(".tmp", StringComparison.OrdinalIgnoreCase)))
                                    {
                                        bIsMatch = true;
                                        break;
                                    }
                                }
                                else if (strListName.Contains("."))
                                {
                                    if ((strOldFile.EndsWith(strListName, StringComparison.OrdinalIgnoreCase)) || (strNewFile.EndsWith(strListName, StringComparison.OrdinalIgnoreCase)))
                                    {
                                        bIsMatch = true;
                                        break;
                                    }
                                }
                                else
                                {
                                    if ((strListName.Equals(strOldFile, StringComparison.OrdinalIgnoreCase)) || (strListName.Equals(strNewFile, StringComparison.OrdinalIgnoreCase)))
                                    {
                                        bIsMatch = true;
                                        break;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // The separator is chosen once for both paths: if either contains '/',
                            // both are split on '/', otherwise on '\'. "C:\Docs\Report.docx"
                            // becomes "report.docx".
                            if (strOldFile.Contains('/') || strNewFile.Contains('/'))
                            {
                                strOldFile = strOldFile.Split('/').Last();
                                strNewFile = strNewFile.Split('/').Last();
                            }
                            else
                            {
                                strOldFile = strOldFile.Split('\\').Last();
                                strNewFile = strNewFile.Split('\\').Last();
                            }
                            // The Wildcard pattern is built from the entry with case ignored and
                            // tried on the old name, then on the new name, with plain
                            // case-insensitive equality tested between the two.
                            Wildcard ObjWildcard = new Wildcard(strListName, RegexOptions.IgnoreCase);
                            if (ObjWildcard.IsMatch(strOldFile))
                            {
                                bIsMatch = true;
                                break;
                            }
                            else if (strListName.Equals(strOldFile, StringComparison.OrdinalIgnoreCase))
                            {
                                bIsMatch = true;
                                break;
                            }
                            else if (ObjWildcard.IsMatch(strNewFile))
                            {
                                bIsMatch = true;
                                break;
                            }
                            else if (strListName.Equals(strNewFile, StringComparison.OrdinalIgnoreCase))
                            {
                                bIsMatch = true;
                                break;
                            }
                        }
                        // Fallback when the entry has not matched yet. For a UNC entry it works on
                        // the full paths, otherwise on the bare names. Each branch ends in break
                        // or continue, so at most one of them runs per entry, and a substring hit
                        // is tried before any pattern shape.
                        if (!bIsMatch)
                        {
                            int indexoldpath1 = strOldFile.IndexOf(strListName, StringComparison.OrdinalIgnoreCase);
                            int indexnewpath1 = strNewFile.IndexOf(strListName, StringComparison.OrdinalIgnoreCase);
                            if ((indexoldpath1 >= 0) || (indexnewpath1 >= 0))
                            {
                                bIsMatch = true;                                    
                            }
                            if (bIsMatch)
                            {
                                continue;
                            }
                            else if (strListName.StartsWith("*"))
                            {
                                string strListNameSuffix = strListName.Split('*').Last();
                                if (strOldFile.EndsWith(strListNameSuffix, StringComparison.OrdinalIgnoreCase) || strNewFile.EndsWith(strListNameSuffix, StringComparison.OrdinalIgnoreCase))
                                {
                                    bIsMatch = true;
                                    break;
                                }
                                else
                                {
                                    continue;
                                }
                            }
                            else if (strListName.EndsWith("*"))
                            {
                                // A trailing "*" makes the text before the first "*" a prefix:
                                // "draft*" gives "draft", which matches "draft2.docx".
                                string strListNamePrefix = strListName.Split('*').First();
                                if (strOldFile.StartsWith(strListNamePrefix, StringComparison.OrdinalIgnoreCase) || strNewFile.StartsWith(strListNamePrefix, StringComparison.OrdinalIgnoreCase))
                                {
                                    bIsMatch = true;
                                    break;
                                }
                                else
                                {
                                    continue;
                                }
                            }
                            else if (strListName.StartsWith("~"))
                            {
                                if (strOldFile.StartsWith("~") || strNewFile.StartsWith("~"))
                                {
                                    bIsMatch = true;
                                    break;
                                }
                                else
                                {
                                    continue;
                                }
                            }
                            else if (strListName.StartsWith("~$"))
                            {
                                if ((strOldFile.StartsWith("~$")) || (strNewFile.StartsWith("~$")))
                                {
                                    bIsMatch = true;
                                    break;
                                }
                                else
                                {
                                    continue;
                                }
                            }
                            else if (strListName.Contains("Thumbs.db"))
                            {
                                if ((strOldFile.Contains("Thumbs.db")) || (strNewFile.Contains("Thumbs.db")))
                                {
                                    bIsMatch = true;
                                    break;
                                }
                                else
                                {
                                    continue;
                                }
                            }
                            else if (strListName.Contains("desktop.ini"))
                            {
                                if ((strOldFile.Contains("desktop.ini")) || (strNewFile.Contains("desktop.ini")))
                                {
                                    bIsMatch = true;
                                    break;
                                }
                                else
                                {
                                    continue;
                                }

                            }
                            else if (strListName.EndsWith(".lnk", StringComparison.OrdinalIgnoreCase))
                            {
                                if ((strOldFile.EndsWith(".lnk", StringComparison.OrdinalIgnoreCase)) || (strNewFile.EndsWith(".lnk", StringComparison.OrdinalIgnoreCase)))
                                {
                                    bIsMatch =true;
                                    break;
                                }
                                else
                                {
                                    continue;
                                }
                            }
                            else if (strListName.EndsWith(".tmp", StringComparison.OrdinalIgnoreCase))
                            {
                                if ((strOldFile.EndsWith(".tmp", StringComparison.OrdinalIgnoreCase)) || (strNewFile.EndsWith(".tmp", StringComparison.OrdinalIgnoreCase)))
                                {
                                    bIsMatch = true;
                                    break;
                                }
                                else
                                {
                                    continue;
                                }
                            }
                            else if (strListName.Contains("."))
                            {
                                if ((strOldFile.EndsWith(strListName, StringComparison.OrdinalIgnoreCase)) || (strNewFile.EndsWith(strListName, StringComparison.OrdinalIgnoreCase)))
                                {
                                    bIsMatch = true;
                                    break;
                                }
                                else
                                {
                                    continue;
                                }
                            }
                            else
                            {
                                if ((strListName.Equals(strOldFile, StringComparison.OrdinalIgnoreCase)) || (strListName.Equals(strNewFile, StringComparison.OrdinalIgnoreCase)))
                                {
                                    bIsMatch = true;
                                    break;
                                }
                                else
                                {
                                    continue;
                                }
                            }
                        }
                    }
                }
                // Same table as the other checks: the check passes exactly when "matched" equals
                // bExclude_Include.
                if (bIsMatch)
                {
                    if (ObjCFile_Name.bExclude_Include)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    if (ObjCFile_Name.bExclude_Include)
                    {
                        return false;
                    }

                    return true;
                }

            }
            catch (Exception ex)
            {
                m_ObjCommonTasks.WriteNetAppLog("Catch CheckFileName : Error -> " + ex.Message, ObjFileServerInfo.FileServerIPOrName, ObjFileServerInfo.ServerOperatingSystem, "");
            }
            return false;
        }

        /// <summary>
        /// A default list decides from bExclude_Include alone, and a non-default exclude list
        /// always passes. For an include list only the first type entry is used: an event with a
        /// non-empty bIsDir passes at once, and one with an empty bIsDir passes only if its
        /// extension equals that entry. An empty type list fails.
        /// </summary>
        private bool CheckFileType(CFile_Type ObjCFile_Type, CEventDetail ObjCEventDetail, FileServerInfo ObjFileServerInfo)
        {
            try
            {
                if (ObjCFile_Type.List_Name.Equals("Default File Type List"))
                {
                    if (ObjCFile_Type.bExclude_Include)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }

                int iTypeItem = 0;
                if (ObjCFile_Type.bExclude_Include)
                {
                    iTypeItem = (ObjCFile_Type.Type).Count();
                    for (int i = 0; i < iTypeItem; i++)
                    {
                        if (ObjCEventDetail.bIsDir == "")
                        {
                            string strExten = ObjCFile_Type.Type[i];
                            // The old path is preferred when present, so for a rename the
                            // extension comes from the old name.
                            if (ObjCEventDetail.OldPath == "")
                            {
                                string strFolder = ObjCEventDetail.NewPath;
                                // The extension is the text after the last '.', compared
                                // case-sensitively: "C:\a\b.PDF" gives "PDF", which does not equal
                                // "pdf". A path without a dot is compared whole.
                                string Fileext = strFolder.Split('.').Last();
                                if (Fileext.Equals(strExten))
                                {
                                    return true;
                                }
                            }
                            else
                            {
                                string strFolder = ObjCEventDetail.OldPath;
                                string Fileext = strFolder.Split('.').Last();
                                if (Fileext.Equals(strExten))
                                {
                                    return true;
                                }
                            }
                        }
                        else
                        {
                            return true;
                        }
                    }
                }
                else
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                m_ObjCommonTasks.WriteNetAppLog("Catch CheckFileType : Error -> " + ex.Message, ObjFileServerInfo.FileServerIPOrName, ObjFileServerInfo.ServerOperatingSystem, "");
            }
            return false;
        }

        /// <summary>
        /// Monitor_Type selects the kind of window: "0" and the default list always pass, "1" is a
        /// start/end range, "2" a set of weekdays, "3" a set of months with a day rule, and "4" a
        /// single date with times. Any other type falls through to false. Bounds are inclusive, and
        /// a value DateTime.Parse cannot read throws and is logged.
        /// </summary>
        private bool CheckMonitoringTime(CMonitor_Time ObjCMonitor_Time, string strEventDateTime, FileServerInfo ObjFileServerInfo)
        {
            try
            {
                if (ObjCMonitor_Time.List_Name.Equals("Default Monitoring Time List"))
                {
                    return true;
                }
                else if (ObjCMonitor_Time.Monitor_Type == "0")
                {
                    return true;
                }
                else if (ObjCMonitor_Time.Monitor_Type == "1")
                {
                    // If these strings hold only a time of day, DateTime.Parse fills in the
                    // current date, so the range is anchored to the day the check runs, not to the
                    // event's day.
                    string strStartDate = ObjCMonitor_Time.Monitor_Start_Time;
                    string strEndDate = ObjCMonitor_Time.Monitor_End_Time;
                    DateTime dtStartTime = DateTime.Parse(strStartDate);
                    DateTime dtEndTime = DateTime.Parse(strEndDate);
                    DateTime dtEventTime = DateTime.Parse(strEventDateTime);
                    TimeSpan diffEventTime = dtEventTime - dtStartTime;
                    TimeSpan diffEndTime = dtEndTime - dtEventTime;
                    // Both differences being zero or more means start <= event <= end; an event
                    // exactly at either end passes.
                    if(diffEventTime.TotalMilliseconds >= 0 && diffEndTime.TotalMilliseconds >= 0)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else if (ObjCMonitor_Time.Monitor_Type == "2")
                {
                    string strMonitorDays = ObjCMonitor_Time.Monitor_Month_Week;
                    List<string> strMonitorDaysList = new List<string>();
                    // The weekday list is comma separated and empty items are dropped, so
                    // "Monday,Wednesday," gives two names.
                    foreach (string strItem in strMonitorDays.Split(','))
                    {
                        if (strItem != "")
                        {
                            strMonitorDaysList.Add(strItem);
                        }
                    }
                    string strStartDate = ObjCMonitor_Time.Monitor_Start_Time;
                    string strEndDate = ObjCMonitor_Time.Monitor_End_Time;
                    DateTime dtStartTime = DateTime.Parse(strStartDate);
                    DateTime dtEndTime = DateTime.Parse(strEndDate);
                    DateTime dtEventTime = DateTime.Parse(strEventDateTime);
                    string strGetDayOfWeek = "";
                    // DayOfWeek.ToString() gives English names such as "Monday", and the lookup
                    // below compares them case-sensitively, so "monday" in the list never matches.
                    strGetDayOfWeek = "" + dtEventTime.DayOfWeek;
                    if (strGetDayOfWeek == "")
                    {
                        return false;
                    }
                    else
                    {
                        for (int i = 0; i < (strMonitorDaysList).Count(); i++)
                        {
                            // The first weekday that matches decides the result through the time
                            // range; a day not in the list fails.
                            if (strGetDayOfWeek.Equals(strMonitorDaysList.ElementAt(i)))
                            {
                                TimeSpan diffEventTime = dtEventTime - dtStartTime;
                                TimeSpan diffEndTime = dtEndTime - dtEventTime;
                                if (diffEventTime.TotalMilliseconds >= 0 && diffEndTime.TotalMilliseconds >= 0)
                                {
                                    return true;
                                }
                                else
                                {
                                    return false;
                                }
                            }
                        }
                        return false;
                    }
                }
                else if (ObjCMonitor_Time.Monitor_Type == "3")
                {
                    string strMonitorMonths = ObjCMonitor_Time.Monitor_Month_Week;
                    List<string> strMonitorMonthsList = new List<string>();
                    foreach (string strItem in strMonitorMonths.Split(','))
                    {
                        if (strItem != "")
                        {
                            strMonitorMonthsList.Add(strItem);
                        }
                    }
                    string strStartDate = ObjCMonitor_Time.Monitor_Start_Time;
                    string strEndDate = ObjCMonitor_Time.Monitor_End_Time;
                    DateTime dtStartTime = DateTime.Parse(strStartDate);
                    DateTime dtEndTime = DateTime.Parse(strEndDate);
                    DateTime dtEventTime = DateTime.Parse(strEventDateTime);
                    string strGetMonth = "";
                    // Month is 1 to 12 and becomes "1" to "12" with no leading zero, which is the
                    // form GetMonthString expects.
                    strGetMonth = "" + dtEventTime.Month;
                    strGetMonth = GetMonthString(strGetMonth, ObjFileServerInfo);

                    for (int i = 0; i < (strMonitorMonthsList).Count(); i++)
                    {
                        // A list entry only has to be a case-insensitive prefix of the month name,
                        // so "Jan" matches "January". The first matching entry decides the result;
                        // no other entry is tried.
                        if (strGetMonth.StartsWith(strMonitorMonthsList.ElementAt(i), StringComparison.OrdinalIgnoreCase))
                        {
                            // Month_Type "0" requires an exact day number; since Day gives "5"
                            // rather than "05", Monitor_Month_Day must be written without a
                            // leading zero.
                            if (ObjCMonitor_Time.Monitor_Month_Type == "0")
                            {
                                string strGetDayInMonth = "";
                                strGetDayInMonth = "" + dtEventTime.Day;
                                if (strGetDayInMonth == ObjCMonitor_Time.Monitor_Month_Day)
                                {
                                    TimeSpan diffEventTime = dtEventTime - dtStartTime;
                                    TimeSpan diffEndTime = dtEndTime - dtEventTime;
                                    if (diffEventTime.TotalMilliseconds >= 0 && diffEndTime.TotalMilliseconds >= 0)
                                    {
                                        return true;
                                    }
                                    else
                                    {
                                        return false;
                                    }
                                }
                                else
                                {
                                    return false;
                                }
                            }
                            else if (ObjCMonitor_Time.Monitor_Month_Type == "1")
                            {
                                // The setting is split on '-' and the first two non-empty pieces
                                // become occurrence and weekday: "Second-Tuesday" gives "Second"
                                // and "Tuesday"; any further pieces are ignored.
                                string strMonthOfWeek = ObjCMonitor_Time.Monitor_Month_Set_Week;
                                string[] strWeekInfo = strMonthOfWeek.Split('-');
                                string strOccurence = "";
                                string strDayOfWeek = "";
                                int iInfo = 0;
                                for (int j = 0; j < (strWeekInfo).Count(); j++)
                                {
                                    if (strWeekInfo[j] != "")
                                    {
                                        if (iInfo == 0)
                                        {
                                            strOccurence = strWeekInfo[j];
                                            iInfo = iInfo + 1;
                                        }
                                        else if (iInfo == 1)
                                        {
                                            strDayOfWeek = strWeekInfo[j];
                                            iInfo = iInfo + 1;
                                        }
                                    }
                                }

                                int iWeekOfMonth = 0;
                                // This only copies the day of the month; the parse cannot fail for
                                // a Day value.
                                int.TryParse("" + dtEventTime.Day, out iWeekOfMonth);

                                string sWeek = "";
                                // Days are grouped in fixed blocks of seven from day 1: 1 to 7
                                // First, 8 to 14 Second, 15 to 21 Third, 22 to 28 Fourth, 29
                                // onward Last.
                                if (iWeekOfMonth >= 1 && iWeekOfMonth <= 7)
                                {
                                    sWeek = "First";
                                }
                                else if (iWeekOfMonth >= 8 && iWeekOfMonth <= 14)
                                {
                                    sWeek = "Second";
                                }
                                else if (iWeekOfMonth >= 15 && iWeekOfMonth <= 21)
                                {
                                    sWeek = "Third";
                                }
                                else if (iWeekOfMonth >= 22 && iWeekOfMonth <= 28)
                                {
                                    sWeek = "Fourth";
                                }
                                else
                                {
                                    sWeek = "Last";
                                }
                                // "Last" also accepts any day in the final seven days of the
                                // month: in a 30-day month day 24 qualifies because 24 + 7 = 31 >
                                // 30, though its block is Fourth.
                                if (sWeek == strOccurence || (strOccurence == "Last" && dtEventTime.Day + 7 > DateTime.DaysInMonth(dtEventTime.Year, dtEventTime.Month)))
                                {
                                    string strWeekDay = ((dtEventTime.DayOfWeek)).ToString();
                                    // The weekday must equal the English DayOfWeek name exactly,
                                    // case included, before the time range is checked.
                                    if(strWeekDay == strDayOfWeek)
                                    {
                                        TimeSpan diffEventTime = dtEventTime - dtStartTime;
                                        TimeSpan diffEndTime = dtEndTime - dtEventTime;
                                        if (diffEventTime.TotalMilliseconds >= 0 && diffEndTime.TotalMilliseconds >= 0)
                                        {
                                            return true;
                                        }
                                        else
                                        {
                                            return false;
                                        }
                                    }
                                    else
                                    {
                                        return false;
                                    }
                                }
                                else
                                {
                                    return false;
                                }
                            }
                            // A Month_Type other than "0" or "1" fails once a month entry has
                            // matched.
                            return false;
                        }
                    }
                    return false;
                }
                else if (ObjCMonitor_Time.Monitor_Type == "4")
                {
                    // The single date and the two times are joined with a space before parsing, so
                    // the window can be any start and end on that one date.
                    string strStartDateTime = ObjCMonitor_Time.Monitor_Date + " " + ObjCMonitor_Time.Monitor_Start_Time;
                    string strEndDateTime = ObjCMonitor_Time.Monitor_Date + " " + ObjCMonitor_Time.Monitor_End_Time;
                    DateTime dtStartDateTime = DateTime.Parse(strStartDateTime);
                    DateTime dtEndDateTime = DateTime.Parse(strEndDateTime);
                    DateTime dtEventTime = DateTime.Parse(strEventDateTime);
                    if (dtStartDateTime <= dtEventTime && dtEndDateTime >= dtEventTime)
                    {
                        TimeSpan diffEventTime = dtEventTime - dtStartDateTime;
                        TimeSpan diffEndDateTime = dtEndDateTime - dtEventTime;
                        if (diffEventTime.TotalMilliseconds >= 0 && diffEndDateTime.TotalMilliseconds >= 0)
                        {
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }


            }
            catch (Exception ex)
            {
                m_ObjCommonTasks.WriteNetAppLog("Catch CheckMonitoringTime : Error -> " + ex.Message, ObjFileServerInfo.FileServerIPOrName, ObjFileServerInfo.ServerOperatingSystem, "");
            }
            return false;
        }

        /// <summary>
        /// Maps "0" to "6" onto Monday through Sunday, so "0" is Monday here, whereas DayOfWeek
        /// numbers Sunday as 0. Any other input yields an empty string.
        /// </summary>
        private string GetWeekDayString(string iWeekOfDay, FileServerInfo ObjFileServerInfo)
        {
            string strWeekDayString = "";
            try
            {
                if (iWeekOfDay == "0")
                {
                    strWeekDayString = "Monday";
                }
                else if (iWeekOfDay == "1")
                {
                    strWeekDayString = "Tuesday";
                }
                else if (iWeekOfDay == "2")
                {
                    strWeekDayString = "Wednesday";
                }
                else if (iWeekOfDay == "3")
                {
                    strWeekDayString = "Thursday";
                }
                else if (iWeekOfDay == "4")
                {
                    strWeekDayString = "Friday";
                }
                else if (iWeekOfDay == "5")
                {
                    strWeekDayString = "Saturday";
                }
                else if (iWeekOfDay == "6")
                {
                    strWeekDayString = "Sunday";
                }

            }
            catch (Exception ex)
            {
                m_ObjCommonTasks.WriteNetAppLog("Catch GetWeekDayString : Error -> " + ex.Message, ObjFileServerInfo.FileServerIPOrName , ObjFileServerInfo.ServerOperatingSystem, "");
            }
            return strWeekDayString;
        }

        /// <summary>
        /// Maps "1" to "12" onto English month names; any other text, including "01", yields an
        /// empty string.
        /// </summary>
        private string GetMonthString(string strMonth, FileServerInfo ObjFileServerInfo)
        {
            string strMonthString = "";
            try
            {
                if (strMonth == "1")
                {
                    strMonthString = "January";
                }
                else if (strMonth == "2")
                {
                    strMonthString = "February";
                }
                else if (strMonth == "3")
                {
                    strMonthString = "March";
                }
                else if (strMonth == "4")
                {
                    strMonthString = "April";
                }
                else if (strMonth == "5")
                {
                    strMonthString = "May";
                }
                else if (strMonth == "6")
                {
                    strMonthString = "June";
                }
                else if (strMonth == "7")
                {
                    strMonthString = "July";
                }
                else if (strMonth == "8")
                {
                    strMonthString = "August";
                }
                else if (strMonth == "9")
                {
                    strMonthString = "September";
                }
                else if (strMonth == "10")
                {
                    strMonthString = "October";
                }
                else if (strMonth == "11")
                {
                    strMonthString = "November";
                }
                else if (strMonth == "12")
                {
                    strMonthString = "December";
                }
            }
            catch (Exception ex)
            {
                m_ObjCommonTasks.WriteNetAppLog("Catch GetMonthString : Error -> " + ex.Message, ObjFileServerInfo.FileServerIPOrName , ObjFileServerInfo.ServerOperatingSystem, "");
            }
            return strMonthString;
        }
    }
}
