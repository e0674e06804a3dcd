//**********************************************
//Source File Name :CLogReader
//File Description :@Log Parser @History 
//**********************************************
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using ManageOntap;


namespace LogReader
{
    public partial class CLogReader : IDisposable
    {

        /// <summary>
        /// Reads audit event XML whose root is an Events element holding Event elements, repairing
        /// damaged text until it parses and then passing it to ReadNetAppXMLFileContent; the class
        /// also imports a native GetSensitiveInfo function and can ping a host. ReadXMLFileFirst
        /// reads a whole file, while ReadXMLFileSec takes a text fragment. Each one rebuilds the
        /// root element as needed, strips apostrophes and tries to parse. On failure they fall back
        /// to ReadXMLContent, which relies on ReplaceInvalidXMLRow to drop the offending lines.
        /// They share a lazily created synchronized queue, m_pEventDetail, and m_FileServerInfo,
        /// which ReadXMLFileFirst assigns and which the catch-block logging in ReadXMLContent and
        /// CheckNetAvailability dereferences.
        /// </summary>
        [DllImport("MetaInfoDDC.dll", EntryPoint = "GetSensitiveInfo", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public static extern string GetSensitiveInfo(IntPtr strFileName, int nClassificationType, out int nRiskLevel, out int nMonVal);


        //110530 13A>
        private SqlConnection m_SecuritySqlConnection;
        private int m_iFolder;
        private int m_iWriteSecrityEvents;
        public bool bIsMultiShareMapped;
        private bool disposed = false;

        //120416
        private int iTotalProcessEventCount;
        public int m_iNetAppVersion;
        private int m_iThreadCount;




        ~CLogReader()
        {
            // Do not re-create Dispose clean-up code here.
            // Calling Dispose(false) is optimal in terms of
            // readability and maintainability.
            Dispose(false);
        }

        /// <summary>
        /// Replaced only when ReadXMLFileFirst receives a non-null argument, so a null argument
        /// keeps the previous server settings.
        /// </summary>
        private FileServerInfo m_FileServerInfo { get; set; }

        /// <summary>
        /// Each reading method creates this as a synchronized wrapper if it is still null, so
        /// whichever method runs first allocates it.
        /// </summary>
        private Queue m_pEventDetail { get; set; }
        /// <summary>
        /// Takes the host from a UNC or rooted path and pings it with a 5000 ms timeout. It returns
        /// true only on an IPStatus.Success reply.
        /// </summary>
        public bool CheckNetAvailability(string str_SystemPath)
        {
            bool isServer = false;
            try
            {
                string strSystem = "";

                // For "\\\\srv\\share", splitting on '\\' gives "", "", "srv", "share", so index 2
                // is the host. For "\\srv\\share", index 1 is the host.
                if (str_SystemPath.StartsWith("\\\\"))
                {
                    strSystem = str_SystemPath.Split('\\')[2];

                }
                else if (str_SystemPath.StartsWith("\\"))
                {
                    strSystem = str_SystemPath.Split('\\')[1];
                }
                else if (!str_SystemPath.StartsWith("\\"))
                {
                    // Any path without a leading backslash is pinged exactly as given, so a bare
                    // host name or IP works.
                    strSystem = str_SystemPath;
                }
                Ping ping = new Ping();
                PingReply pingReply = ping.Send(strSystem, 5000);

                if (pingReply.Status == IPStatus.Success)
                {
                    isServer = true;
                }
            }
            catch (Exception e)
            {
                // A null path, an unknown host or a ping failure lands here and the method returns
                // false. Logging needs m_FileServerInfo to be set.
                m_ObjCommonTasks.WriteNetAppLog("Catch  CheckNetAvailability   " + e.Message, m_FileServerInfo.FileServerIPOrName, OperatingSystem.NetApp, m_FileServerInfo.str_ErrorFilePath);
            }

            return isServer;
        }

        /// <summary>
        /// On an XmlException it deletes the line the exception reports, using index LineNumber-1
        /// because LineNumber is 1-based, and then recurses. It returns the first text that parses.
        /// Empty text stops the recursion, so removing every line yields "".
        /// </summary>
        private string ReplaceInvalidXMLRow(string strFileContent)
        {
            try
            {
                if (strFileContent == "")
                {
                    return strFileContent;
                }
                XmlDocument firstDoc = new XmlDocument();
                firstDoc.LoadXml(strFileContent);
            }
            catch (XmlException exas)
            {
                string[] strArray = strFileContent.Split('\n');
                strFileContent = "";
                for (int i = 0; i < strArray.Count(); i++)
                {
                    if (i != exas.LineNumber - 1)
                    {
                        // Every kept line is re-joined with a trailing "\n", including the last
                        // one, so each pass adds one more newline at the end.
                        strFileContent += strArray[i] + "\n";
                    }
                }
                strFileContent = ReplaceInvalidXMLRow(strFileContent);
            }

            return strFileContent;
        }

        //120529 3B>
        private bool ReadXMLContent(string strFileContent)
        {
            bool bIsSuccess = true;
            if (m_pEventDetail == null)
                m_pEventDetail = Queue.Synchronized(new Queue());
            try
            {
                // Closes the root when the text was cut off after its last event, for example
                // after ReadXMLFileFirst truncated it.
                if (!strFileContent.Trim().EndsWith("</Events>"))
                {
                    strFileContent += "</Events>";
                }

                string strPatternTerm = @"'";
                // Every apostrophe anywhere in the text is removed before parsing, in attribute
                // values and content alike.
                strFileContent = Regex.Replace(strFileContent, strPatternTerm, string.Empty, RegexOptions.Compiled);

                XmlDocument doc = new XmlDocument();
                XmlNodeList nodeListEvents = null;

                try
                {
                    doc.LoadXml(strFileContent);
                    nodeListEvents = doc.GetElementsByTagName("Event");
                }
                catch (XmlException exas)
                {
                    // Stops the line-dropping retries once almost nothing is left, returning false
                    // instead of recursing on a fragment.
                    if (strFileContent.Length < 20)
                    {
                        return false;
                    }

                    strFileContent = ReplaceInvalidXMLRow(strFileContent);

                    // Retries the whole method on the reduced text, so the closing tag check and
                    // apostrophe removal run again.
                    return ReadXMLContent(strFileContent);
                }

                if (nodeListEvents == null)
                    return false;

                ReadNetAppXMLFileContent(strFileContent);

            }
            catch (Exception ex)
            {
                // Exceptions thrown by ReadNetAppXMLFileContent also end up here and turn the
                // result into false.
                bIsSuccess = false;
                m_ObjCommonTasks.WriteNetAppLog("Catch  ReadXMLContent   " + ex.Message, m_FileServerInfo.FileServerIPOrName, OperatingSystem.NetApp, m_FileServerInfo.str_ErrorFilePath);

            }
            // Forces a collection after the large string and DOM copies. The early false return at
            // the short-text check skips it.
            GC.Collect();
            return bIsSuccess;
        }


        //03Sep15

        public bool ReadXMLFileFirst(SqlConnection SecuritySqlConnection, string str_XMLFilePath, FileServerInfo ObjFileServerInfo)
        {
            // Stays true when the file is empty or parses on the first attempt. The outer catch
            // leaves it unchanged.
            bool bIsSuccess = true;

            try
            {
                if (ObjFileServerInfo != null)
                {
                    this.m_FileServerInfo = ObjFileServerInfo;
                }
                m_SecuritySqlConnection = SecuritySqlConnection;
                string strFileContent = "";
                if (m_pEventDetail == null)
                    m_pEventDetail = Queue.Synchronized(new Queue());

                try
                {
                    // Sets the SecurityDetail.ini path under the DLL folder before any parsing, so
                    // this needs m_FileServerInfo to be non-null.
                    this.m_str_SecurityDetailFilePath = m_FileServerInfo.DllCurrentPath + "\\EventDetail\\SecurityDetail.ini";
                    strFileContent = File.ReadAllText(str_XMLFilePath); // because of reading whole file, in catch, if fail, we need to re-read file
                    strFileContent = strFileContent.Trim();
                    // An empty or whitespace-only file counts as success with nothing processed.
                    if (strFileContent == "")
                    {
                        return true;
                    }

                    ReadNetAppXMLFileContent(strFileContent);
                }
                catch (Exception ex)
                {
                    m_ObjCommonTasks.WriteNetAppLog("Catch  ReadXMLFile   ", "", OperatingSystem.NetApp, "");

                    // Salvages a partly written file by keeping text up to and including the last
                    // complete "</Event>", whose length is 8. ReadXMLContent then appends the
                    // missing "</Events>".
                    int iErrorIndex = strFileContent.LastIndexOf("</Event>");

                    // An index of -1 means no complete event, for example when the read itself
                    // failed and the content is still "". That gives false.
                    if (iErrorIndex > 0)
                    {
                        strFileContent = strFileContent.Remove(iErrorIndex + 8);

                        bIsSuccess = this.ReadXMLContent(strFileContent);
                    }
                    else
                    {
                        bIsSuccess = false;
                    }

                }
                GC.Collect();
            }
            catch (Exception ex1)
            {
                m_ObjCommonTasks.WriteNetAppLog(ex1.Message, "", OperatingSystem.NetApp, "");
            }

            return bIsSuccess;
        }

        /// <summary>
        /// Handles a fragment that may start or end in the middle of an event. It trims the
        /// fragment to whole events and wraps them in an Events root before parsing.
        /// </summary>
        public bool ReadXMLFileSec(string strFileContent)
        {
            bool bIsSuccess = true;

            if (m_pEventDetail == null)
                m_pEventDetail = Queue.Synchronized(new Queue());



            try
            {
                if (strFileContent == "")
                {
                    return true;
                }

                if (!strFileContent.StartsWith("<Events"))
                {
                    // Matches only the literal "<Event>" with no attributes. If none is found, the
                    // text is left unchanged.
                    int iindexOfFirstEvent = strFileContent.IndexOf("<Event>");
                    if (iindexOfFirstEvent >= 0)
                    {
                        strFileContent = strFileContent.Remove(0, iindexOfFirstEvent);

                        // The prepended root declares the AuditLog namespace, so the events parse
                        // in that namespace.
                        string strXMLString = "<Events xmlns=\"http://www.netapp.com/schemas/ONTAP/2007/AuditLog\">\n\r\n";
                        strFileContent = strXMLString + strFileContent;
                    }
                }


                if (!strFileContent.EndsWith("</Events>"))
                {
                    // Cuts anything after the last "</Event>", then closes the root. For example,
                    // "...</Event><Event><Na" becomes "...</Event></Events>".
                    int iLast = strFileContent.LastIndexOf("</Event>");
                    if (iLast > 0)
                    {

                        if (strFileContent.Length != iLast + 8)
                        {
                            strFileContent = strFileContent.Remove(iLast + 8);
                        }
                        strFileContent += "</Events>";
                    }
                }
                string strPatternTerm = @"'";
                strFileContent = Regex.Replace(strFileContent, strPatternTerm, string.Empty, RegexOptions.Compiled);

                XmlDocument doc = new XmlDocument();
                XmlNodeList nodeListEvents = null;
                try
                {
                    doc.LoadXml(strFileContent);
                    nodeListEvents = doc.GetElementsByTagName("Event");
                }
                catch (XmlException exas)
                {
                    // Unlike ReadXMLContent, there is no minimum-length check here before dropping
                    // lines.
                    strFileContent = ReplaceInvalidXMLRow(strFileContent);

                    return ReadXMLContent(strFileContent);
                }

                if (nodeListEvents == null)
                    return false;

                ReadNetAppXMLFileContent(strFileContent);

            }
            catch (Exception ex)
            {
                m_ObjCommonTasks.WriteNetAppLog("Catch  ReadXMLFile   ", "", OperatingSystem.NetApp, "");

                // A second salvage attempt on the already repaired text, reached when downstream
                // processing throws something other than a parse error.
                int iErrorIndex = strFileContent.LastIndexOf("</Event>");

                if (iErrorIndex > 0)
                {
                    strFileContent = strFileContent.Remove(iErrorIndex + 8);

                    bIsSuccess = this.ReadXMLContent(strFileContent);
                }
                else
                {
                    bIsSuccess = false;
                }

            }
            GC.Collect();
            return bIsSuccess;
        }



        /// <summary>
        /// Deletes a stray '&lt;' or '&gt;' at the position the XmlException reports, re-joins the
        /// lines with Environment.NewLine and reparses. It recurses on each new XmlException while
        /// characters are still being removed. It returns the parsed text, or "" when no such
        /// character is found.
        /// </summary>
        private string TryReplaceInvaludTag(string strFileContent, XmlException exas)
        {
            string strReturnContent = "";
            bool bIsRemoved = false;
            try
            {
                string[] arrfile = System.Text.RegularExpressions.Regex.Split(strFileContent, "\n");

                if (exas.LineNumber == 0)
                {
                    if (arrfile[0][exas.LinePosition] == '<' || arrfile[0][exas.LinePosition] == '>')
                    {
                        arrfile[0] = arrfile[0].Remove(exas.LinePosition, 1);
                        bIsRemoved = true;

                    }
                }
                else
                {
                    // For a 1-based line and column, index LinePosition-2 is the character just
                    // before the reported column. An out-of-range index throws an exception that
                    // is not caught here.
                    char c = arrfile[exas.LineNumber - 1][exas.LinePosition - 2];

                    if (c == '<' || c == '>')
                    {
                        arrfile[exas.LineNumber - 1] = arrfile[exas.LineNumber - 1].Remove(exas.LinePosition - 2, 1);
                        bIsRemoved = true;
                    }
                }

                strFileContent = string.Empty;

                foreach (var strtemp in arrfile)
                {
                    // Each line, including the last, gets Environment.NewLine appended.
                    strFileContent += strtemp + Environment.NewLine;
                }


                XmlDocument doc = new XmlDocument();
                doc.LoadXml(strFileContent);

                strReturnContent = strFileContent;

            }
            catch (XmlException exa1)
            {
                if (bIsRemoved == false)
                {
                    // Nothing was removed on this pass, so retrying would loop forever. The method
                    // returns "" instead.
                    return strReturnContent;
                }
                string strResult = TryReplaceInvaludTag(strFileContent, exa1);
                return strResult;
            }
            return strReturnContent;
        }


        /// <summary>
        /// Encodes the string as UTF-8 in a new stream positioned at 0, and null becomes an empty
        /// stream. The caller owns the stream and should dispose it.
        /// </summary>
        public MemoryStream GenerateStreamFromString(string value)
        {
            return new MemoryStream(Encoding.UTF8.GetBytes(value ?? ""));
        }
    }
}
