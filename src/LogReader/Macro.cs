/*
 * Declares the shared constants and enums of the LogReader namespace: XML element names, day and
 * month names, separators, file and folder names, and several families of integer codes. There is
 * no logic; every member is a compile-time constant or an enum value. C# copies const values into
 * the code that uses them at compile time, so any assembly that uses a changed value must be
 * rebuilt to see it.
 */
namespace LogReader
{
  using System;
  using System.Collections.Generic;

  public static class Macro
  {
    /// <summary>
    /// The XML_* strings are element names, and XML names are case-sensitive. Code that looks up
    /// elements matches on these values, not on the constant names.
    /// </summary>
    public const string XML_ROOT = "Rules_Data";
    public const string XML_RULE = "Rule";
    public const string XML_USER_TYPE = "User_Type";
    public const string XML_POLICY_TYPE = "Policy_Type";
    public const string XML_USER_POLICY = "User_Policy";
    public const string XML_USER = "Users";
    public const string XML_POLICY_NAME = "Policy_Name";
    public const string XML_RULE_ID = "Rule_Id";
    public const string XML_USER_IDENTITY = "User_Identity";
    public const string XML_POLICY_RULE = "Policy_Rule";
    public const string XML_RULE_NAME = "Rule_Name";
    public const string XML_LIST_NAME = "List_Name";
    /// <summary>
    /// The name XML_STATUS and its value "Exclude_Include" differ. Only the value appears in the
    /// XML.
    /// </summary>
    public const string XML_STATUS = "Exclude_Include";
    public const string XML_MONITOR_TIME = "Monitor_Time";
    public const string XML_MONITOR_TYPE = "Monitor_Type";
    public const string XML_MONITOR_START_TIME = "Monitor_Start_Time";
    public const string XML_MONITOR_END_TIME = "Monitor_End_Time";
    public const string XML_MONITOR_MONTH_WEEK = "Monitor_Month_Week";
    public const string XML_MONITOR_MONTH_TYPE = "Monitor_Month_Type";
    public const string XML_MONITOR_MONTH_DAY = "Monitor_Month_Day";
    /// <summary>
    /// The value ends in "Set_Week" even though the constant name ends in "WEEK_DAY"; only the
    /// value appears in the XML.
    /// </summary>
    public const string XML_MONITOR_MONTH_SET_WEEK_DAY = "Monitor_Month_Set_Week";
    public const string XML_MONITOR_DATE = "Monitor_Date";
    public const string XML_FILE_NAME = "File_Name";
    public const string XML_NAME = "Name";
    public const string XML_FILE_TYPE = "File_Type";
    public const string XML_TYPE = "Type";
    public const string XML_PROCESSES = "Processes";
    public const string XML_PROCESS = "Process";
    public const string XML_DIRECTORIES = "Directories";
    public const string XML_DIRECTORY = "Directory";
    public const string XML_EVENTS = "Events";
    public const string XML_FILE_EVENT = "File_Event";
    public const string XML_FOLDER_EVENT = "Folder_Event";
    /// <summary>
    /// These strings equal the names of the System.DayOfWeek members.
    /// </summary>
    public const string SUNDAY = "Sunday";
    public const string MONDAY = "Monday";
    public const string TUESDAY = "Tuesday";
    public const string WEDNESDAY = "Wednesday";
    public const string THURSDAY = "Thursday";
    public const string FRIDAY = "Friday";
    public const string SATURDAY = "Saturday";
    public const string JANUARY = "January";
    public const string FEBRUARY = "February";
    public const string MARCH = "March";
    public const string APRIL = "April";
    public const string MAY = "May";
    public const string JUNE = "June";
    public const string JULY = "July";
    public const string AUGUST = "August";
    public const string SEPTEMBER = "September";
    public const string OCTOBER = "October";
    public const string NOVEMBER = "November";
    public const string DECEMBER = "December";
    /// <summary>
    /// Joining "10" and "30" with MACRO_TIME_SEP gives "10:30"; MACRO_DATE_SEP does the same with
    /// "-".
    /// </summary>
    public const string MACRO_DATE_SEP = "-";
    public const string MACRO_TIME_SEP = ":";
    public const int MAX_FILEPATH = 520;

    /// <summary>
    /// These three codes (0 to 2) use the same values as other code families in this class, so an
    /// int alone does not show which family it belongs to.
    /// </summary>
    public const int SELECT_INDIVIDUAL_POLICY = 0;
    public const int SELECT_GROUP_POLICY = 1;
    public const int SELECT_NEW_POLICY = 2;

    /// <summary>
    /// The monitoring-time codes run from 0 to 4 with no gaps; a value outside that range matches
    /// none of them.
    /// </summary>
    public const int MONITORING_TIME_ALWAYS = 0;
    public const int MONITORING_TIME_DAILY = 1;
    public const int MONITORING_TIME_WEEKLY = 2;
    public const int MONITORING_TIME_MONTHLY = 3;
    public const int MONITORING_TIME_ONE_TIME = 4;

    /// <summary>
    /// MONTH_DAY_TYPE and MONTH_WEEK_TYPE reuse 0 and 1, the same values as
    /// SELECT_INDIVIDUAL_POLICY and SELECT_GROUP_POLICY, and MODE_READ and MODE_WRITE.
    /// </summary>
    public const int MONTH_DAY_TYPE = 0;
    public const int MONTH_WEEK_TYPE = 1;

    public const int UPDATE_SETT_FILE = 100;
    public const int FILL_EVENTS_IN_DB = 200;

    /// Event Type
    public const int CREATED = 1;
    /// <summary>
    /// The event codes run from 1 (CREATED) to 18 (READUSER), each one distinct and with no gaps; 0
    /// is not an event code.
    /// </summary>
    public const int DELETED = 2;
    public const int MOVED = 3;
    public const int RENAMED = 4;
    public const int READ = 5;
    public const int MODIFIED = 6;
    public const int OPEN = 7;
    public const int MODIFIED_SECURITY = 8;
    public const int DACL_SECURITY = 9;
    public const int GROUP_SECURITY = 10;
    public const int OWNER_SECURITY = 11;
    public const int SACL_SECURITY = 12;
    public const int CREATED_SHARE = 13;
    public const int DELETED_SHARE = 14;
    public const int COPY = 15;
    public const int READBASIC = 16;
    public const int IGNORECOPY = 17;
    public const int READUSER = 18;

    //Objects
    public const int ALLOWED = 111;
    /// <summary>
    /// ALLOWED (111) and DENIED (112) lie above the event range 1 to 18, so they cannot collide
    /// with an event code.
    /// </summary>
    public const int DENIED = 112;

    #region NetApp
    public const int MODE_READ = 0;
    public const int MODE_WRITE = 1;
    #endregion
    //Monitor
    public const int SLEEPTIME = 50;

    public const string STR_DEFAULT_HOST_GROUP_LIST = @"Default File Server Group";
    public const string STR_DEFAULT_MONITORING_TIME_LIST = @"Default Monitoring Time List";
    public const string STR_DEFAULT_FILE_NAME_LIST = @"Default File Name List";
    public const string STR_DEFAULT_FILE_TYPE_LIST = @"Default File Type List";
    public const string STR_DEFAULT_PROCESS_LIST = @"Default Process List";
    public const string STR_DEFAULT_DRIVE_LIST = @"Default Drive List";
    public const string STR_DEFAULT_DIRECTORY_LIST = @"Default Directory List";
    public const string STR_DEFAULT_EVENT_LIST = @"Default Event List";
    public const string STR_DEFAULT_POLICY = @"Audit All";
    public const string STR_DEFAULT_USER_GROUP = @"Default User Group";

    /// <summary>
    /// MACRO_SYSAZO_AUDIT_OUTPUT_FILE ends with the same ".ini" that
    /// MACRO_SYSAZO_AUDIT_OUTPUT_FILE_EXT holds.
    /// </summary>
    public const string MACRO_SYSAZO_AUDIT_OUTPUT_FILE = "EventInfo.ini";
    public const string MACRO_RULE_FILE_NAME = "Sett.ndr";
    /// <summary>
    /// "|" and "#" are different characters, so text split on one still keeps the other intact.
    /// </summary>
    public const string MACRO_FILE_LINE_SEPERATOR = "|";
    public const string MACRO_FILE_DATA_SEPERATOR = "#";

    public const string MACRO_SYSAZO_AUDIT_OUTPUT_FILE_EXT = ".ini";
    public const string LOGS_DUMPDATA = "DumpData";
    public const string LOGS_FOLDER_NAME_FIRST = "LogF";
    public const string LOGS_FOLDER_NAME_SEC = "LogS";
    public const string LOGS_FOLDER_NAME_TEMP = "TempLogS";
    public const string LOGS_FOLDER_NAME = "Logs";

    public const string MACRO_SYSFILEINFONAME = "SysInfo.dat";
    public const string MACRO_COMMSETTFILENAME = "CommSett.txt";
    public const string MACRO_SERVERCOMIP = "ServerCommIP.txt";
    public const string MACRO_FETCHEDSECURITYSHAREPATH = "ShareName.txt";
    public const string MACRO_ENABLEAUDITING = "EnableAuditing.txt";

    /// <summary>
    /// NEWLINEANDTAB is a CR LF pair followed by four tabs, so it equals "\r\n" + TAB.
    /// </summary>
    public const string NEWLINEANDTAB = "\r\n\t\t\t\t";
    public const string TAB = "\t\t\t\t";

    public const string SHAREINFO = "ShareInfo.txt";

    public const int LOOPCOUNT = 30;
    public const int DDCInfoList = 10000;
    /// <summary>
    /// DDCInfoRemove is exactly half of DDCInfoList.
    /// </summary>
    public const int DDCInfoRemove = 5000;

    /// <summary>
    /// The token "&lt;#LEPSEP#&gt;" contains "#", the character in MACRO_FILE_DATA_SEPERATOR.
    /// Splitting text on "#" before splitting on this token would break the token apart.
    /// </summary>
    public const string SEPRATOR = "<#LEPSEP#>";
    public const int CONNECT_TEMPORARY = 4;

    public const string MS = "MS";//Monitorig Status
    public const string MD = "MD";//Monitorig Details
    public const string OS = "OS";//Operating System
    public const string RE = "RE";//Riskind Events
    public const string DE = "DE";//Dormanr Events
    public const string CR = "CR";//Closed Records
    public const string RU = "RU";//Redundant user
    public const string RD = "RD";//Redundant User Directory
  }

  /// <summary>
  /// Numbering starts at 1, so default(NetAppVserion) is 0, which matches no member. The rest count
  /// up from there, for example N9_5 = 13 and NHigher = 14. Adding a member in the middle shifts
  /// every value after it and breaks any stored number or ordered comparison.
  /// </summary>
  public enum NetAppVserion
  {
    N8_2 = 1,
    N8_2_1,
    N8_2_2P1,
    N8_2_3,
    N8_3,
    N8_3_1,
    N8_3_2,
    N9_0,
    N9_1,
    N9_2,
    N9_3,
    N9_4,
    N9_5,
    NHigher,
  };

  /// <summary>
  /// The values are implicit: EnableAuditingWrite is 0 and EnableAudittingRead is 1.
  /// </summary>
  public enum NetAppRuleAction
  {
    EnableAuditingWrite,
    EnableAudittingRead,
  }

  /// <summary>
  /// The values are implicit, 0 to 2, so default(Enum_Config_Mode) is ManualSett.
  /// </summary>
  public enum Enum_Config_Mode
  {
    ManualSett,
    Automatic,
    AutoDetect,
  }

  /// <summary>
  /// Inside namespace LogReader this type hides System.OperatingSystem, even with "using System;"
  /// in place. Code here that needs the framework type must write System.OperatingSystem. Windows =
  /// 0 is the default value.
  /// </summary>
  public enum OperatingSystem
  {
    Windows = 0,
    NetApp = 1,
    EMCFiler = 2,
    Linux = 3,
    AgentSys = 4,
    CommonFiler = 5,
  }
}
