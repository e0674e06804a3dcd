using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LogReader.Tests
{
    /// <summary>
    /// Files the tests write: Sett.ndr rules, filer folders
    /// </summary>
    static class TestFiles
    {
        /// <summary>
        /// One rule: USER's File_Event list (included), in the directory list DIRECTORY (or the default list when null), rule id 7
        /// </summary>
        public static string Rules(string strUser, string strDirectory, params string[] strEvents)
        {
            string strDirectories = strDirectory == null
                ? "<List_Name>Default Directory List</List_Name><Exclude_Include>1</Exclude_Include>"
                : "<List_Name>Finance</List_Name><Exclude_Include>1</Exclude_Include><Directory>" + strDirectory + "</Directory>";
            string strEventList = "";
            foreach (string strEvent in strEvents)
            {
                strEventList += "<File_Event>" + strEvent + "</File_Event><Folder_Event>" + strEvent + "</Folder_Event>";
            }
            return "<Rules_Data><Rule><User_Type>0</User_Type><Policy_Type>0</Policy_Type><User_Policy>" +
                "<Users>CORP\\" + strUser + "</Users><Policy_Name>Finance watch</Policy_Name><Rule_Id>7</Rule_Id><User_Identity>1</User_Identity>" +
                "<Policy_Rule><Rule_Name>Finance</Rule_Name>" +
                "<Monitor_Time><List_Name>Default Monitoring Time List</List_Name></Monitor_Time>" +
                "<Directories>" + strDirectories + "</Directories>" +
                "<File_Name><List_Name>Default File Name List</List_Name><Exclude_Include>1</Exclude_Include></File_Name>" +
                "<Events><List_Name>Finance events</List_Name><Exclude_Include>1</Exclude_Include>" + strEventList + "</Events>" +
                "</Policy_Rule></User_Policy></Rule></Rules_Data>";
        }

        /// <summary>
        /// A new empty folder
        /// </summary>
        public static string NewFolder(string strPath)
        {
            if (Directory.Exists(strPath))
            {
                Directory.Delete(strPath, true);
            }
            Directory.CreateDirectory(strPath);
            return strPath;
        }

        /// <summary>
        /// The filer stand-in's description file
        /// </summary>
        public static void Filer(string strAddress, string strVersion, string strBody)
        {
            NewFolder("/" + strAddress);
            File.WriteAllText("/" + strAddress + "/ontap.xml", "<filer version=\"" + strVersion + "\" user=\"vsadmin\" password=\"secret\">" + strBody + "</filer>");
        }
    }
}
