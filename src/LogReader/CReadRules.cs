/*
 * Loads a rules XML file into a CRulesData tree of CRule, CUser_Policy and CPolicy_Rule objects,
 * and offers two file checks alongside it. ReadRules walks the XML by element name. It copies each
 * element's text into string fields, turns Exclude_Include flags into booleans and gathers
 * repeated value elements into string lists. bIsNotFileUsing keeps retrying, for about a minute at
 * most, until the file can be opened exclusively. CheckRuleFileUpdate compares the file's last
 * write time with the value stored by its previous call, and it is the only method that keeps
 * state between calls. Failures are logged through one CommonTasks instance and are not rethrown.
 */
using System;
using System.IO;
using System.Xml;
using System.Collections.Generic;
using System.Threading;

namespace LogReader
{
    /// <summary>
    /// Both fields are set when the object is created, so a new CReadRules has no remembered write
    /// time and reports the rules file as updated on its first check.
    /// </summary>
    public class CReadRules
    {
        /// <summary>
        /// Logger used by all three catch blocks; each entry is the exception message prefixed with
        /// the method name.
        /// </summary>
        CommonTasks m_ObjCommonTasks = new CommonTasks();
        /// <summary>
        /// Last write time seen by CheckRuleFileUpdate. It starts at DateTime's default value,
        /// which a file's write time will normally differ from, so the first check of an existing
        /// file reports an update.
        /// </summary>
        DateTime dLastWriteTime = new DateTime();
        /// <summary>
        /// This Code will help To read rules
        /// </summary>
        public CRulesData ReadRules(string str_XMLFilePath)
        {
            string str_XML = "";
            // Created before the try so the method has an object to return even when reading or
            // parsing throws.
            CRulesData l_CRulesData = new CRulesData();
            // Holds the CRule objects in document order and is attached to the result only once
            // the last Rule has been read.
            List<CRule> l_CRules = new List<CRule>();
            try
            {
                // Reads the whole file in one call; a missing or locked file throws here and
                // control goes straight to the catch, with no rules stored.
                str_XML = File.ReadAllText(str_XMLFilePath);
                XmlDocument xmlDoc = new XmlDocument();
                // Clearing the resolver stops the document from fetching external DTDs or entities
                // that the file refers to while it loads.
                xmlDoc.XmlResolver = null;
                // Malformed XML throws an XmlException here and is handled the same way as a read
                // failure.
                xmlDoc.LoadXml(str_XML);
                // GetElementsByTagName matches Rule elements at any depth, not only children of
                // the root, and returns them in document order. Matching is on the exact name, so
                // Rule_Id and Rule_Name elements are not picked up.
                XmlNodeList xRuleList = xmlDoc.GetElementsByTagName("Rule");

                foreach (XmlNode xNodes in xRuleList)
                {
                    // Every Rule element yields one CRule even when it has no recognised children;
                    // properties with no matching element keep CRule's own defaults.
                    CRule l_CRule = new CRule();
                    // Collects one CUser_Policy per User_Policy element of this Rule, in the order
                    // they appear.
                    List<CUser_Policy> l_CUserPolicy = new List<CUser_Policy>();
                    // Children are matched by exact, case-sensitive element name. Comments,
                    // unknown elements and any other node types match no branch and are skipped.
                    foreach (XmlNode xFileEntryNode in xNodes.ChildNodes)
                    {
                        #region l_CRule Object
                        if (xFileEntryNode.Name == "User_Type")
                        {
                            if (xFileEntryNode.HasChildNodes)
                            {
                                // The value is the text of the element's first child node, so
                                // <User_Type>a</User_Type> gives "a". A CDATA section's content is
                                // taken the same way, but if the first child is an element, its
                                // Value is null and so is the field.
                                l_CRule.User_Type = xFileEntryNode.FirstChild.Value;
                            }
                            else
                            {
                                // An element with nothing inside, written either as <User_Type/>
                                // or as an empty start and end tag pair, stores an empty string
                                // and does not leave the field unset.
                                l_CRule.User_Type = "";
                            }
                        }
                        else if (xFileEntryNode.Name == "Policy_Type")
                        {
                            if (xFileEntryNode.HasChildNodes)
                            {
                                // A repeated Policy_Type element overwrites the earlier value, so
                                // the last one in the Rule wins; the same holds for User_Type.
                                l_CRule.Policy_Type = xFileEntryNode.FirstChild.Value;
                            }
                            else
                            {
                                l_CRule.Policy_Type = "";
                            }

                        }
                        #endregion
                        else if (xFileEntryNode.Name == "User_Policy")
                        {
                            // Each User_Policy element yields a new CUser_Policy, so several
                            // User_Policy elements in one Rule give several entries and are not
                            // merged.
                            CUser_Policy l_CUser_Policy = new CUser_Policy();
                            // Users, Policy_Name, Rule_Id and User_Identity are read as plain text
                            // with the same empty-element rule as above; a repeated element
                            // overwrites the earlier value.
                            foreach (XmlNode usrPolNode in xFileEntryNode.ChildNodes)
                            {

                                #region l_CUserPolicy Object
                                if (usrPolNode.Name == "Users")
                                {
                                    if (usrPolNode.HasChildNodes)
                                    {
                                        // Only the first child node's text is kept, so text broken
                                        // by a comment, as in <Users>a<!--x-->b</Users>, stores
                                        // just "a".
                                        l_CUser_Policy.Users = usrPolNode.FirstChild.Value;
                                    }
                                    else
                                    {
                                        l_CUser_Policy.Users = "";
                                    }
                                }
                                else if (usrPolNode.Name == "Policy_Name")
                                {
                                    if (usrPolNode.HasChildNodes)
                                    {
                                        l_CUser_Policy.Policy_Name = usrPolNode.FirstChild.Value;
                                    }
                                    else
                                    {
                                        l_CUser_Policy.Policy_Name = "";
                                    }
                                }
                                else if (usrPolNode.Name == "Rule_Id")
                                {
                                    if (usrPolNode.HasChildNodes)
                                    {
                                        // Rule_Id is stored as the text exactly as written. It is
                                        // not converted to a number or checked for uniqueness
                                        // across policies.
                                        l_CUser_Policy.Rule_Id = usrPolNode.FirstChild.Value;
                                    }
                                    else
                                    {
                                        l_CUser_Policy.Rule_Id = "";
                                    }
                                }
                                else if (usrPolNode.Name == "User_Identity")
                                {
                                    if (usrPolNode.HasChildNodes)
                                    {
                                        // Leading and trailing spaces in the element text are
                                        // kept, because the value is copied without trimming.
                                        l_CUser_Policy.User_Identity = usrPolNode.FirstChild.Value;
                                    }
                                    else
                                    {
                                        l_CUser_Policy.User_Identity = "";
                                    }
                                }
                                #endregion
                                else if (usrPolNode.Name == "Policy_Rule")
                                {
                                    // A fresh CPolicy_Rule is built for each Policy_Rule element.
                                    CPolicy_Rule l_CPolicy_Rule = new CPolicy_Rule();
                                    // Whatever list the user policy already holds from an earlier
                                    // Policy_Rule is extended, and a new list is made only when it
                                    // holds none. Two Policy_Rule elements under one User_Policy
                                    // therefore end up as two entries of one list.
                                    List<CPolicy_Rule> l_CPolicy_Rules = l_CUser_Policy.Policy_Rule ?? new List<CPolicy_Rule>();
                                    // Within a Policy_Rule, each section element (Directories,
                                    // Events, File_Name, File_Type, Processes, Monitor_Time)
                                    // becomes a one-item list on the rule. A second element of the
                                    // same section assigns a new list in its place, so only the
                                    // last one is kept.
                                    foreach (XmlNode polRuleNode in usrPolNode.ChildNodes)
                                    {
                                        #region l_CPolicy_Rule Object
                                        if (polRuleNode.Name == "Rule_Name")
                                        {
                                            if (polRuleNode.HasChildNodes)
                                            {
                                                // Rule_Name follows the same text rule as the scalar
                                                // fields above, and a repeated Rule_Name keeps the
                                                // last value.
                                                l_CPolicy_Rule.Rule_Name = polRuleNode.FirstChild.Value;
                                            }
                                            else
                                            {
                                                l_CPolicy_Rule.Rule_Name = "";
                                            }
                                        }
                                        #endregion
                                        else if (polRuleNode.Name == "Directories")
                                        {
                                            // Directories, Events, File_Name, File_Type and
                                            // Processes share one shape: a List_Name, an
                                            // Exclude_Include flag, and a repeatable value element
                                            // whose texts are gathered into a list of strings.
                                            List<CDirectories> l_CDirectoriesList = new List<CDirectories>();
                                            List<string> directoryNames = new List<string>();
                                            // One CDirectories per Directories element; its
                                            // properties fill in as the child elements are met, in
                                            // whatever order they appear.
                                            CDirectories l_CDirectories = new CDirectories();

                                            foreach (XmlNode directoryNode in polRuleNode.ChildNodes)
                                            {
                                                #region l_CDirectories Object
                                                if (directoryNode.Name == "List_Name")
                                                {
                                                    if (directoryNode.HasChildNodes)
                                                    {
                                                        l_CDirectories.List_Name = directoryNode.FirstChild.Value;
                                                    }
                                                    else
                                                    {
                                                        l_CDirectories.List_Name = "";
                                                    }
                                                }
                                                else if (directoryNode.Name == "Exclude_Include")
                                                {
                                                    if (directoryNode.HasChildNodes)
                                                    {
                                                        // Only the exact text "1" sets the flag. Values such
                                                        // as "0", "true" or " 1" with a space all give
                                                        // false, and so does an empty element.
                                                        if (directoryNode.FirstChild.Value == "1")
                                                        {
                                                            l_CDirectories.bExclude_Include = true;
                                                        }
                                                        else
                                                        {
                                                            l_CDirectories.bExclude_Include = false;
                                                        }

                                                    }
                                                    else
                                                    {
                                                        l_CDirectories.bExclude_Include = false;
                                                    }
                                                }
                                                else if (directoryNode.Name == "Directory")
                                                {
                                                    if (directoryNode.HasChildNodes)
                                                    {
                                                        // Every Directory element adds one entry, an empty
                                                        // string when it has no text, so the list keeps the
                                                        // count and order of the elements. For example,
                                                        // <Directory>a</Directory><Directory/> gives ["a",
                                                        // ""].
                                                        directoryNames.Add(directoryNode.FirstChild.Value);
                                                        // The property is pointed at the same collector list
                                                        // on every match, so it always refers to the list
                                                        // that later Directory elements keep filling.
                                                        l_CDirectories.Directory = directoryNames;
                                                    }
                                                    else
                                                    {
                                                        directoryNames.Add("");
                                                        l_CDirectories.Directory = directoryNames;
                                                    }
                                                }
                                                #endregion
                                            }
                                            // With no Directory element the property was never
                                            // assigned in the loop; setting the empty collector
                                            // here means callers get a list and not CDirectories'
                                            // default.
                                            if (l_CDirectories.Directory == null)
                                            {
                                                l_CDirectories.Directory = directoryNames;
                                            }
                                            // Wrapped in a new one-item list each time, so the
                                            // Directories property never holds more than one
                                            // CDirectories from this method.
                                            l_CDirectoriesList.Add(l_CDirectories);
                                            l_CPolicy_Rule.Directories = l_CDirectoriesList;
                                        }
                                        else if (polRuleNode.Name == "Events")
                                        {
                                            // An Events section carries two separate value lists,
                                            // one for File_Event and one for Folder_Event
                                            // elements, beside the usual List_Name and flag.
                                            CEvents l_CEvent = new CEvents();
                                            List<CEvents> l_CEvents = new List<CEvents>();
                                            // Separate collectors keep File_Event and Folder_Event
                                            // entries apart even when the two kinds of element are
                                            // interleaved.
                                            List<string> fileEventsNames = new List<string>();
                                            List<string> folderEventsNames = new List<string>();

                                            foreach (XmlNode eventsNode in polRuleNode.ChildNodes) //CEvents
                                            {
                                                #region CEvents - Object
                                                   
                                                if (eventsNode.Name == "List_Name")
                                                {
                                                    if (eventsNode.HasChildNodes)
                                                    {
                                                        l_CEvent.List_Name = eventsNode.FirstChild.Value;
                                                    }
                                                    else
                                                    {
                                                        l_CEvent.List_Name = "";
                                                    }
                                                }
                                                else if (eventsNode.Name == "Exclude_Include")
                                                {
                                                    if (eventsNode.HasChildNodes)
                                                    {
                                                        // The flag follows the same rule as for Directories:
                                                        // only the text "1" turns it on.
                                                        if (eventsNode.FirstChild.Value == "1")
                                                        {
                                                            l_CEvent.bExclude_Include = true;
                                                        }
                                                        else
                                                        {
                                                            l_CEvent.bExclude_Include = false;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        l_CEvent.bExclude_Include = false;
                                                    }
                                                }
                                                else if (eventsNode.Name == "File_Event")
                                                {
                                                    if (eventsNode.HasChildNodes)
                                                    {
                                                        // Every File_Event element adds one entry, an empty
                                                        // one when the element has no text, keeping count
                                                        // and order.
                                                        fileEventsNames.Add(eventsNode.FirstChild.Value);
                                                        l_CEvent.File_Event = fileEventsNames;
                                                    }
                                                    else
                                                    {
                                                        fileEventsNames.Add("");
                                                        l_CEvent.File_Event = fileEventsNames;
                                                    }
                                                }
                                                else if (eventsNode.Name == "Folder_Event")
                                                {
                                                    if (eventsNode.HasChildNodes)
                                                    {
                                                        // Folder_Event entries go into their own list in the
                                                        // same way.
                                                        folderEventsNames.Add(eventsNode.FirstChild.Value);
                                                        l_CEvent.Folder_Event = folderEventsNames;
                                                    }
                                                    else
                                                    {
                                                        folderEventsNames.Add("");
                                                        l_CEvent.Folder_Event = folderEventsNames;
                                                    }
                                                }
                                                #endregion
                                            }
                                            if (l_CEvent.File_Event == null)
                                            {
                                                l_CEvent.File_Event = new List<string>();
                                            }
                                            else if (l_CEvent.Folder_Event == null)
                                            {
                                                l_CEvent.Folder_Event = new List<string>();
                                            }
                                            // Added after the loop so the CEvents is complete
                                            // before it is attached to the rule.
                                            l_CEvents.Add(l_CEvent);
                                            l_CPolicy_Rule.Events = l_CEvents;
                                        }
                                        else if (polRuleNode.Name == "File_Name")
                                        {
                                            // File_Name sections are read like Directories, with
                                            // each Name element supplying one entry of the Name
                                            // list.
                                            List<CFile_Name> l_CFileNameList = new List<CFile_Name>();
                                            CFile_Name l_CFile_Name = new CFile_Name();
                                            List<string> fileNames = new List<string>();

                                            foreach (XmlNode fileNameNode in polRuleNode.ChildNodes)
                                            {
                                                #region l_CFile_Name Object
                                                if (fileNameNode.Name == "List_Name")
                                                {
                                                    if (fileNameNode.HasChildNodes)
                                                    {
                                                        l_CFile_Name.List_Name = fileNameNode.FirstChild.Value;
                                                    }
                                                    else
                                                    {
                                                        l_CFile_Name.List_Name = "";
                                                    }
                                                }
                                                else if (fileNameNode.Name == "Exclude_Include")
                                                {
                                                    if (fileNameNode.HasChildNodes)
                                                    {
                                                        // Again only "1" counts as true.
                                                        if (fileNameNode.FirstChild.Value == "1")
                                                        {
                                                            l_CFile_Name.bExclude_Include = true;
                                                        }
                                                        else
                                                        {
                                                            l_CFile_Name.bExclude_Include = false;
                                                        }

                                                    }
                                                    else
                                                    {
                                                        l_CFile_Name.bExclude_Include = false;
                                                    }
                                                }
                                                else if (fileNameNode.Name == "Name")
                                                {
                                                    if (fileNameNode.HasChildNodes)
                                                    {
                                                        // Each Name element adds one entry; for
                                                        // <Name>a</Name><Name>b</Name> the list becomes
                                                        // ["a", "b"].
                                                        fileNames.Add(fileNameNode.FirstChild.Value);
                                                        l_CFile_Name.Name = fileNames;
                                                    }
                                                    else
                                                    {
                                                        fileNames.Add("");
                                                        l_CFile_Name.Name = fileNames;
                                                    }
                                                }
                                                #endregion
                                            }
                                            // With no Name element a new empty list is set, so
                                            // after this point the Name property is never left
                                            // unassigned by this method.
                                            if (l_CFile_Name.Name == null)
                                            {
                                                l_CFile_Name.Name = new List<string>();
                                            }
                                            l_CFileNameList.Add(l_CFile_Name);
                                            l_CPolicy_Rule.File_Name = l_CFileNameList;
                                        }

                                        else if (polRuleNode.Name == "File_Type")
                                        {
                                            // File_Type sections have the same shape, with each
                                            // Type element supplying one entry of the Type list.
                                            CFile_Type l_CFile_Type = new CFile_Type();
                                            List<CFile_Type> l_CFile_Types = new List<CFile_Type>();
                                            List<string> l_FileTypes = new List<string>();

                                            foreach (XmlNode fileTypeNode in polRuleNode.ChildNodes)
                                            {
                                                #region l_CFile_Type Object
                                                if (fileTypeNode.Name == "List_Name")
                                                {
                                                    if (fileTypeNode.HasChildNodes)
                                                    {
                                                        l_CFile_Type.List_Name = fileTypeNode.FirstChild.Value;
                                                    }
                                                    else
                                                    {
                                                        l_CFile_Type.List_Name = "";
                                                    }
                                                }
                                                else if (fileTypeNode.Name == "Exclude_Include")
                                                {
                                                    if (fileTypeNode.HasChildNodes)
                                                    {
                                                        if (fileTypeNode.FirstChild.Value == "1")
                                                        {
                                                            l_CFile_Type.bExclude_Include = true;
                                                        }
                                                        else
                                                        {
                                                            l_CFile_Type.bExclude_Include = false;
                                                        }

                                                    }
                                                    else
                                                    {
                                                        l_CFile_Type.bExclude_Include = false;
                                                    }
                                                }
                                                else if (fileTypeNode.Name == "Type")
                                                {
                                                    if (fileTypeNode.HasChildNodes)
                                                    {
                                                        // Each Type element adds one entry in document
                                                        // order, including an empty one for an element with
                                                        // no text.
                                                        l_FileTypes.Add(fileTypeNode.FirstChild.Value);
                                                        l_CFile_Type.Type = l_FileTypes;
                                                    }
                                                    else
                                                    {
                                                        l_FileTypes.Add("");
                                                        l_CFile_Type.Type = l_FileTypes;
                                                    }
                                                }
                                                #endregion
                                            }
                                            // An empty list replaces an unassigned Type when the
                                            // section had no Type element.
                                            if (l_CFile_Type.Type == null)
                                            {
                                                l_CFile_Type.Type = new List<string>();
                                            }
                                            l_CFile_Types.Add(l_CFile_Type);
                                            l_CPolicy_Rule.File_Type = l_CFile_Types;
                                        }
                                        else if (polRuleNode.Name == "Processes")
                                        {
                                            // Process elements are gathered into ProcessNames,
                                            // following the same collect-then-default pattern as
                                            // the other list sections.
                                            CProcesses l_CProcess = new CProcesses();
                                            List<CProcesses> l_CProcesses = new List<CProcesses>();
                                            List<string> processNames = new List<string>();

                                            foreach (XmlNode processNode in polRuleNode.ChildNodes)
                                            {
                                                #region l_CProcess Object
                                                if (processNode.Name == "List_Name")
                                                {
                                                    if (processNode.HasChildNodes)
                                                    {
                                                        l_CProcess.List_Name = processNode.FirstChild.Value;
                                                    }
                                                    else
                                                    {
                                                        l_CProcess.List_Name = "";
                                                    }
                                                }
                                                else if (processNode.Name == "Exclude_Include")
                                                {
                                                    if (processNode.HasChildNodes)
                                                    {
                                                        if (processNode.FirstChild.Value == "1")
                                                        {
                                                            l_CProcess.bExclude_Include = true;
                                                        }
                                                        else
                                                        {
                                                            l_CProcess.bExclude_Include = false;
                                                        }

                                                    }
                                                    else
                                                    {
                                                        l_CProcess.bExclude_Include = false;
                                                    }
                                                }
                                                else if (processNode.Name == "Process")
                                                {
                                                    if (processNode.HasChildNodes)
                                                    {
                                                        // Each Process element adds one entry, even when it
                                                        // has no text.
                                                        processNames.Add(processNode.FirstChild.Value);
                                                        l_CProcess.ProcessNames = processNames;
                                                    }
                                                    else
                                                    {
                                                        processNames.Add("");
                                                        l_CProcess.ProcessNames = processNames;
                                                    }
                                                }
                                                #endregion
                                            }
                                            // Without any Process element, ProcessNames gets an
                                            // empty list.
                                            if (l_CProcess.ProcessNames == null)
                                            {
                                                l_CProcess.ProcessNames = new List<string>();
                                            }
                                            l_CProcesses.Add(l_CProcess);
                                            l_CPolicy_Rule.Processes = l_CProcesses;
                                        }

                                        else if (polRuleNode.Name == "Monitor_Time")
                                        {
                                            // Unlike the other sections, Monitor_Time has only
                                            // single text fields and no Exclude_Include flag.
                                            // Times, dates and month settings are stored as the
                                            // raw strings from the file, and no parsing or range
                                            // check happens here.
                                            CMonitor_Time l_CMonitor_Time = new CMonitor_Time();
                                            List<CMonitor_Time> l_CMonitor_Times = new List<CMonitor_Time>();

                                            foreach (XmlNode timeNode in polRuleNode.ChildNodes)
                                            {
                                                #region l_CMonitor_Time Object
                                                if (timeNode.Name == "List_Name")
                                                {
                                                    if (timeNode.HasChildNodes)
                                                    {
                                                        l_CMonitor_Time.List_Name = timeNode.FirstChild.Value;
                                                    }
                                                    else
                                                    {
                                                        l_CMonitor_Time.List_Name = "";
                                                    }

                                                }
                                                else if (timeNode.Name == "Monitor_Type")
                                                {
                                                    if (timeNode.HasChildNodes)
                                                    {
                                                        // Monitor_Type and the fields after it are copied as
                                                        // raw text, and each repeated element overwrites the
                                                        // previous value.
                                                        l_CMonitor_Time.Monitor_Type = timeNode.FirstChild.Value;
                                                    }
                                                    else
                                                    {
                                                        l_CMonitor_Time.Monitor_Type = "";
                                                    }

                                                }
                                                else if (timeNode.Name == "Monitor_Start_Time")
                                                {
                                                    if (timeNode.HasChildNodes)
                                                    {
                                                        // Start and end times are not compared here, so an
                                                        // end earlier than the start is stored as given.
                                                        l_CMonitor_Time.Monitor_Start_Time = timeNode.FirstChild.Value;
                                                    }
                                                    else
                                                    {
                                                        l_CMonitor_Time.Monitor_Start_Time = "";
                                                    }

                                                }
                                                else if (timeNode.Name == "Monitor_End_Time")
                                                {
                                                    if (timeNode.HasChildNodes)
                                                    {
                                                        l_CMonitor_Time.Monitor_End_Time = timeNode.FirstChild.Value;
                                                    }
                                                    else
                                                    {
                                                        l_CMonitor_Time.Monitor_End_Time = "";
                                                    }

                                                }
                                                else if (timeNode.Name == "Monitor_Month_Week")
                                                {
                                                    if (timeNode.HasChildNodes)
                                                    {
                                                        l_CMonitor_Time.Monitor_Month_Week = timeNode.FirstChild.Value;
                                                    }
                                                    else
                                                    {
                                                        l_CMonitor_Time.Monitor_Month_Week = "";
                                                    }

                                                }
                                                else if (timeNode.Name == "Monitor_Month_Type")
                                                {
                                                    if (timeNode.HasChildNodes)
                                                    {
                                                        l_CMonitor_Time.Monitor_Month_Type = timeNode.FirstChild.Value;
                                                    }
                                                    else
                                                    {
                                                        l_CMonitor_Time.Monitor_Month_Type = "";
                                                    }

                                                }
                                                else if (timeNode.Name == "Monitor_Month_Day")
                                                {
                                                    if (timeNode.HasChildNodes)
                                                    {
                                                        l_CMonitor_Time.Monitor_Month_Day = timeNode.FirstChild.Value;
                                                    }
                                                    else
                                                    {
                                                        l_CMonitor_Time.Monitor_Month_Day = "";
                                                    }

                                                }
                                                else if (timeNode.Name == "Monitor_Month_Set_Week")
                                                {
                                                    if (timeNode.HasChildNodes)
                                                    {
                                                        l_CMonitor_Time.Monitor_Month_Set_Week = timeNode.FirstChild.Value;
                                                    }
                                                    else
                                                    {
                                                        l_CMonitor_Time.Monitor_Month_Set_Week = "";
                                                    }

                                                }
                                                else if (timeNode.Name == "Monitor_Date")
                                                {
                                                    if (timeNode.HasChildNodes)
                                                    {
                                                        l_CMonitor_Time.Monitor_Date = timeNode.FirstChild.Value;
                                                    }
                                                    else
                                                    {
                                                        l_CMonitor_Time.Monitor_Date = "";
                                                    }

                                                }
                                                #endregion
                                            }
                                            // Fields whose element is absent are not given a value
                                            // here, unlike the list sections, so they keep
                                            // CMonitor_Time's own defaults.
                                            l_CMonitor_Times.Add(l_CMonitor_Time);
                                            l_CPolicy_Rule.Monitor_Time = l_CMonitor_Times;
                                        }
                                    }
                                    // Appended once all of this Policy_Rule's children are read.
                                    // The list is then put back on the user policy, so a list that
                                    // was newly created at the start of the element becomes
                                    // reachable from it.
                                    l_CPolicy_Rules.Add(l_CPolicy_Rule);
                                    l_CUser_Policy.Policy_Rule = l_CPolicy_Rules;
                                }
                            }
                            // Added after all of its children are read, so each CUser_Policy in
                            // the list is complete.
                            l_CUserPolicy.Add(l_CUser_Policy);
                        }
                    }
                    // Assigned even when the Rule had no User_Policy elements, giving an empty
                    // list and not leaving the property unset.
                    l_CRule.User_Policy = l_CUserPolicy;
                    l_CRules.Add(l_CRule);
                }
                // Set only after every Rule has been read. A file with no Rule elements gives an
                // empty list here, while any exception skips this line and leaves pRule as
                // CRulesData starts it.
                l_CRulesData.pRule = l_CRules;



            }
            catch (Exception ex)
            {
                // Every failure, such as a missing file, bad XML or an exception thrown by a
                // property setter, is logged by its message only and swallowed, and rules parsed
                // before the failure are dropped.
                m_ObjCommonTasks.WriteNetAppLog("catch  ReadRules  Error -> " + ex.Message, "", OperatingSystem.NetApp, "");
            }

            // Returns the object created at the start whether or not parsing succeeded, so callers
            // always get a CRulesData back.
            return l_CRulesData;
        }
        /// <summary>
        /// Reports whether the file exists and can be opened for read and write with no sharing,
        /// which fails while any other handle to it is open. On failure it waits one second and
        /// calls itself with iRetryCount + 1 until iRetryCount reaches 60. Starting from 0 that is
        /// at most 61 attempts and 60 sleeps, so the calling thread can be blocked for about a
        /// minute before false comes back.
        /// </summary>
        public bool bIsNotFileUsing(string str_DestinationFilePath, int iRetryCount = 0)
        {
            bool isFileReady = false;
            // A missing file throws nothing and is not retried, so the method returns false at
            // once. False therefore means either that the file is missing or that it was still
            // locked after every retry.
            try
            {
                // Check If destination file exists
                if (File.Exists(str_DestinationFilePath))
                {
                    // Open File to check
                    using (FileStream L_objSor = File.Open(
                                str_DestinationFilePath, FileMode.Open,
                                FileAccess.ReadWrite, FileShare.None))
                    {
                        // The handle is released before returning, so the check itself leaves no
                        // lock on the file.
                        L_objSor.Close();
                    }
                    isFileReady = true;
                    return true;
                }
            }
            catch (Exception ex)
            {
                // Each failed attempt is logged, so a file held open for the whole minute produces
                // 61 log entries.
                m_ObjCommonTasks.WriteNetAppLog("Catch bIsNotFileUsing Error -> " + ex.Message, "", OperatingSystem.NetApp, "");
                // iRetryCount counts the attempts already made, and callers normally leave it at
                // its default of 0. Passing 60 or more gives a single attempt with no retry.
                if (iRetryCount < 60)
                {
                    // Sleeps one second between attempts, on the calling thread.
                    Thread.Sleep(1000);
                    // Retries by recursion, not a loop, and the deepest call's result is passed
                    // back up unchanged. If the file is deleted between attempts, the next call
                    // finds it missing and the whole chain returns false.
                    isFileReady = bIsNotFileUsing(str_DestinationFilePath, iRetryCount + 1);
                }
            }
            return isFileReady;
        }
        /// <summary>
        /// Returns true when the file's last write time differs from the one stored on the previous
        /// call, then stores the new time, so each change is reported once per instance. Any
        /// difference counts, including a file replaced by an older copy. Example: the first call
        /// on an existing file returns true, a second call with no change returns false, and a call
        /// after a save returns true again.
        /// </summary>
        public bool CheckRuleFileUpdate(string str_FilePath)
        {
            bool bIsFileUpdated = false;
            try
            {
                // Check File Modified Time and Update If required
                FileInfo fileInfo = new FileInfo(str_FilePath);
                // A new FileInfo is built on each call, so the time is read fresh from the file
                // system. For a path that does not exist, FileInfo reports a fixed value and does
                // not throw, so the first call still returns true and later calls return false
                // until the file appears.
                if (dLastWriteTime != fileInfo.LastWriteTime)
                {
                    // The time is stored only when a change is found, so the next call compares
                    // against this value.
                    bIsFileUpdated = true;
                    // Update Last Modified Time
                    dLastWriteTime = fileInfo.LastWriteTime;
                }
            }
            catch (Exception ex)
            {
                // Errors such as an empty or invalid path are logged and reported as no update,
                // and the stored time is left unchanged.
                m_ObjCommonTasks.WriteNetAppLog("Catch CheckRuleFileUpdate Error -> " + ex.Message, "", OperatingSystem.NetApp, "");
            }
            // False means either that nothing changed or that the check failed.
            return bIsFileUpdated;
        }
    }

}
