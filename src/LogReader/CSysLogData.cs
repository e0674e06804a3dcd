/*
 * Returns the lines of a text file one per call and splits a pipe-separated line into a
 * CSysLogData holding a CEventDetail. ReadLine stores, for each full path, how many lines it has
 * already returned in a static dictionary under one static lock. All callers in the process
 * therefore share one position per file, and reads of different files also run one at a time.
 * ParseCommand reports a malformed line through its ref message and returns null.
 */
using System.Collections.Generic;
using System.IO;

namespace LogReader
{
    /// <summary>
    /// One event read from a computer's command file (Logs\COMPUTER.ndr)
    /// </summary>
    public class CSysLogData
    {
        public CEventDetail ObjEventDetail { get; set; }
    }

    /// <summary>
    /// Reads the command files line by line, under a lock
    /// </summary>
    public static class file_lock
    {
        private static readonly object m_Lock = new object();
        /// <summary>
        /// Key is the path built in ReadLine, value the count of lines already returned, which is
        /// also the index of the next line; entries are never removed.
        /// </summary>
        private static readonly Dictionary<string, int> m_LinesRead = new Dictionary<string, int>();

        /// <summary>
        /// The next line of the file, null when there is none
        /// </summary>
        public static string ReadLine(string strFolderPath, string strFileName)
        {
            lock (m_Lock)
            {
                // Trailing backslashes are trimmed, so folder C:\Logs\ or C:\Logs with a.ndr both
                // give the key C:\Logs\a.ndr.
                string strFilePath = strFolderPath.TrimEnd('\\') + "\\" + strFileName;
                if (!File.Exists(strFilePath))
                {
                    return null;
                }
                string[] arrLines = File.ReadAllLines(strFilePath);
                int iLine = 0;
                m_LinesRead.TryGetValue(strFilePath, out iLine);
                if (iLine >= arrLines.Length)
                {
                    return null;
                }
                m_LinesRead[strFilePath] = iLine + 1;
                return arrLines[iLine];
            }
        }
    }

    public partial class CLogReader
    {
        /// <summary>
        /// Parses a line DATE|USER|OPERATION|PATH|OLDPATH|PROCESS into an event of the computer
        /// </summary>
        public CSysLogData ParseCommand(string strCommand, FileServerInfo ObjFileServerInfo, ref string str_ErrorMessage, ErrorDetail ObjErrorDetail, bool bIsNetApp, string strComputer, int iPort)
        {
            // Fields are positional: "t|u|op|p|o|proc" fills date, user, operation, new path, old
            // path and process, and fields after the sixth are ignored.
            string[] arrField = strCommand.Split('|');
            if (arrField.Length < 6)
            {
                str_ErrorMessage = "Invalid command from " + strComputer + ":" + iPort + " : " + strCommand;
                return null;
            }
            CSysLogData ObjCSysLogData = new CSysLogData();
            ObjCSysLogData.ObjEventDetail = new CEventDetail();
            ObjCSysLogData.ObjEventDetail.dateTime = arrField[0];
            ObjCSysLogData.ObjEventDetail.UserName = arrField[1];
            ObjCSysLogData.ObjEventDetail.What = arrField[2];
            ObjCSysLogData.ObjEventDetail.NewPath = arrField[3];
            ObjCSysLogData.ObjEventDetail.OldPath = arrField[4];
            ObjCSysLogData.ObjEventDetail.ProcessName = arrField[5];
            ObjCSysLogData.ObjEventDetail.strComputer = strComputer;
            return ObjCSysLogData;
        }
    }
}
