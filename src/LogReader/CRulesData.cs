/*
 * Models a tree of monitoring rules. CRulesData holds rules, each rule holds per-user policies,
 * and each policy holds named rule entries that combine directory, event, file name, file type,
 * process and time lists. Every filter list pairs a list name with a bExclude_Include flag and its
 * values, while time windows keep all their settings as strings.
 */
using System;

using System.IO;

using System.Net.Sockets;




using System.Runtime.Serialization.Formatters.Binary;


using System.Xml.Serialization;


using System.Collections.Generic;



namespace LogReader

{
    public class CRulesData

    {
        public List<CRule> pRule { get; set; }
    }

    /// <summary>
    /// User_Type and Policy_Type are free text, and nothing in these classes restricts their
    /// values.
    /// </summary>
    public class CRule
    {
        public string User_Type { get; set; }



        public string Policy_Type { get; set; }

        public List<CUser_Policy> User_Policy { get; set; }
    }

    public class CUser_Policy
    {
        public string Users { get; set; }



        public string Policy_Name { get; set; }

        public string Rule_Id { get; set; }

        public string User_Identity { get; set; }

        public List<CPolicy_Rule> Policy_Rule { get; set; }
    }

    /// <summary>
    /// Every property here is a collection, so one rule entry can carry several directory, event,
    /// name, type, process and time lists at once.
    /// </summary>
    public class CPolicy_Rule
    {
        public string Rule_Name { get; set; }

        public List<CDirectories> Directories { get; set; }

        public List<CEvents> Events { get; set; }

        public List<CFile_Name> File_Name { get; set; }

        public List<CFile_Type> File_Type { get; set; }

        public List<CProcesses> Processes { get; set; }
        

        public List<CMonitor_Time> Monitor_Time { get; set; }
    }

    public class CDirectories
    {
        public string List_Name { get; set; }
        /// <summary>
        /// One flag covers the whole Directory list, so a list either excludes or includes as a
        /// whole.
        /// </summary>
        public bool bExclude_Include { get; set; }
        public List<string> Directory { get; set; }
    }

    public class CEvents
    {
        public string List_Name { get; set; }
        public bool bExclude_Include { get; set; }
        /// <summary>
        /// File events and folder events sit in separate lists under one list name and one flag.
        /// </summary>
        public List<string> File_Event { get; set; }
        public List<string> Folder_Event { get; set; }
    }

    public class CFile_Name
    {
        public string List_Name { get; set; }
        public bool bExclude_Include { get; set; }
        public List<string> Name { get; set; }
    }

    public class CFile_Type
    {
        public string List_Name { get; set; }
        public bool bExclude_Include { get; set; }
        public List<string> Type { get; set; }
    }

    public class CProcesses
    {
        public string List_Name { get; set; }
        public bool bExclude_Include { get; set; }
        public List<string> ProcessNames { get; set; }
    }

    /// <summary>
    /// Time windows carry no include flag, and their start and end times, dates and month settings
    /// are strings with no format enforced here.
    /// </summary>
    public class CMonitor_Time
    {
        public string List_Name { get; set; }
        public string Monitor_Type { get; set; }
        public string Monitor_Start_Time { get; set; }
        public string Monitor_End_Time { get; set; }
        public string Monitor_Month_Week { get; set; }
        public string Monitor_Month_Type { get; set; }
        public string Monitor_Month_Day { get; set; }
        public string Monitor_Month_Set_Week { get; set; }
        public string Monitor_Date { get; set; }
    }
}
