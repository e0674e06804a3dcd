/*
 * Pushes a payload, or a start/stop status, to a listener over TCP using a fixed framing. The
 * framing is: a 4-byte length, a 12-byte acknowledgement, three zero-padded 260-byte text fields
 * (file server, remote system, domain), the body, a second 12-byte acknowledgement and a one-byte
 * reply. SendLogToServer and SendMsgToServer follow the same steps: order the two names, read the
 * port from an optional settings file, then try a chain of endpoints until one connects. Both rely
 * on SendExact and ReadExact, which loop until the requested byte count has moved. Both log
 * failures and return false, so a caller only sees a bool.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Microsoft.Win32;
using System.Collections.Generic;

namespace LogReader
{
    /// <summary>
    /// CSocketCommunication Class Defines various attributes.
    /// </summary>
    public class CSocketCommunication
    {
        /// <summary>
        /// One helper instance serves both send methods, supplying the local IP, the settings-file
        /// reader and the log writer.
        /// </summary>
        CommonTasks ObjCommonTasks = new CommonTasks();
        /// <summary>
        /// SendLogToServer Method
        /// </summary>
        /// <param name="ObjFileServerInfo">File server details</param>
        /// <param name="nFileSize">Size of the data to send</param>
        /// <param name="byteArray">Data to send</param>
        /// <returns>True when the data was sent and acknowledged</returns>
        public bool SendLogToServer(FileServerInfo ObjFileServerInfo, int nFileSize, Byte[] byteArray)
        {
            // bRet becomes true only at the end of a complete exchange; every failure path returns
            // false directly.
            bool bRet = false;
            try
            {
                string strAddedFileServerName = "";
                string strRemoteSystem = "";
                string strDomain = "";

                IPAddress outIP;
                IPAddress.TryParse(ObjFileServerInfo.AddedFileServerName, out outIP);
                if (outIP == null)
                {
                    strAddedFileServerName = ObjFileServerInfo.AddedFileServerName;
                    strRemoteSystem = ObjFileServerInfo.FileServerIPOrName;
                }
                else
                {
                    strRemoteSystem = ObjFileServerInfo.AddedFileServerName;
                    strAddedFileServerName = ObjFileServerInfo.FileServerIPOrName;
                }

                strDomain = ObjFileServerInfo.DomainName;
                


                //---------changes based on comm setting file
                string strConnectionServer = "";
                string strOwnConnectionServer = "";
                int nPort = 3000;
                string strLocalIPAddress = ObjCommonTasks.GetEnableLocalIPAddress();

                // The settings file is read from DllCurrentPath\CommSett.txt. Here only its port
                // is used, and a value that fails to convert falls back to 3000.
                string CommSettFilePath = ObjFileServerInfo.DllCurrentPath + @"\CommSett.txt";
                if (File.Exists(CommSettFilePath))
                {
                    CCommSett ObjCommSett = ObjCommonTasks.ReadCommSettFile(CommSettFilePath);
                    try
                    {
                        nPort = Convert.ToInt32(ObjCommSett.str_PORT);
                    }
                    catch
                    {
                        nPort = 3000;// Agent List Port
                    }
                    // Both branches set the same targets, so in this method the own address is
                    // always the enabled local IP and the connection server is always "localhost".
                    strOwnConnectionServer = strLocalIPAddress;
                    strConnectionServer = "localhost";
                }
                else// If comm file not available then use local ip 
                {
                    strOwnConnectionServer = strLocalIPAddress;
                    strConnectionServer = "localhost";
                }


                Socket m_Socket = null;
                try
                {
                    m_Socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                    // A 60 000 ms receive timeout makes Receive throw on a silent peer, so
                    // ReadExact logs it and returns a short count instead of blocking.
                    m_Socket.ReceiveTimeout = 60000; //60 s
                    m_Socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveTimeout, 60000);
                }
                catch
                {
                    if (m_Socket != null)
                    {
                        m_Socket = null;
                    }
                    return false;
                }
                if (m_Socket == null)
                {
                    return false;
                }
                
                try
                { 
                    //First try connection with own ip
                    IPAddress remoteIPAddress = IPAddress.Parse(strOwnConnectionServer);
                    // Endpoints are tried in order: the own address, the first address resolved
                    // for "localhost", the first resolved address of the connection server, and
                    // finally the local IP. Each SocketException from Connect is swallowed so the
                    // next endpoint can be tried, and the Connected flag decides.
                    IPEndPoint remoteEndPoint = new IPEndPoint(remoteIPAddress, nPort);
                    try { m_Socket.Connect(remoteEndPoint); } catch (SocketException) { }
                    if (!m_Socket.Connected)
                    {
                        //Connection with localhost
                        IPHostEntry localhostInfo = System.Net.Dns.Resolve("localhost");
                        IPAddress localhostAddress = localhostInfo.AddressList[0];
                        IPEndPoint localhostEP = new IPEndPoint(localhostAddress, nPort);
                        try { m_Socket.Connect(localhostEP); } catch (SocketException) { }

                        if (!m_Socket.Connected)
                        {
                            //Connection with connection server
                            IPHostEntry hostInfo = System.Net.Dns.Resolve(strConnectionServer);
                            IPAddress address = hostInfo.AddressList[0];
                            IPEndPoint remoteEP = new IPEndPoint(address, nPort);
                            try { m_Socket.Connect(remoteEP); } catch (SocketException) { }

                            // This last try runs only when the own address differs from the local
                            // IP, which never holds in SendLogToServer. Its failure is not caught
                            // here and reaches the catch below.
                            if (!m_Socket.Connected && (strOwnConnectionServer != strLocalIPAddress))
                            {
                                //Connection with local ip
                                IPAddress localIPAddress = IPAddress.Parse(strLocalIPAddress);
                                IPEndPoint localEP = new IPEndPoint(localIPAddress, nPort);
                                m_Socket.Connect(localEP);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Reached by a malformed own address, a failed or empty DNS lookup, or the
                    // final Connect failing; the socket is closed and false returned.
                    ObjCommonTasks.WriteNetAppLog("Catch SendLogToServer Error -> " + ex.Message, "", OperatingSystem.NetApp,"");
                    m_Socket.Close();
                    m_Socket = null;
                    return false;
                }

                if (m_Socket.Connected)
                {
                    //Send total data size- 4 byte
                    byte[] fileSize = BitConverter.GetBytes(nFileSize);
                    //Sending file size
                    int rc = m_Socket.Send(fileSize, 4, SocketFlags.None);
                    // BitConverter writes the length in the machine's byte order. A send of fewer
                    // than 4 bytes aborts before any acknowledgement is awaited.
                    if (rc == 0 || rc == -1 || rc < 4)
                    {
                        m_Socket.Shutdown(SocketShutdown.Both);
                        m_Socket.Close();
                        m_Socket = null;
                        return false;
                    }

                    //Recive Acknowledgement for data size - 12 byte
                    string strData = "";
                    // The listener answers the length with 12 bytes. The exchange continues only
                    // if all of them arrived and contain "ACKNOW" somewhere.
                    int ret = ReadExact(m_Socket, ref strData, 12);
                    if (ret == 0 || ret == -1 || ret < 12)
                    {
                        m_Socket.Shutdown(SocketShutdown.Both);
                        m_Socket.Close();
                        m_Socket = null;
                        return false;
                    }

                    if (!strData.Contains("ACKNOW"))
                    {
                        m_Socket.Shutdown(SocketShutdown.Both);
                        m_Socket.Close();
                        return false;
                    }

                    //Send File Server - 260 byte
                    rc = SendExact(m_Socket, strAddedFileServerName, MAX_PATH);
                    // SendExact pads or cuts each text field to exactly 260 bytes (MAX_PATH), so a
                    // longer name is truncated and only a full 260-byte send counts as success.
                    if (rc == 0 || rc == -1 || rc != MAX_PATH)
                    {
                        m_Socket.Shutdown(SocketShutdown.Both);
                        m_Socket.Close();
                        m_Socket = null;
                        return false;
                    }

                    //Send Remote System - 260 byte
                    rc = SendExact(m_Socket, strRemoteSystem, MAX_PATH);
                    if (rc == 0 || rc == -1 || rc != MAX_PATH)
                    {
                        m_Socket.Shutdown(SocketShutdown.Both);
                        m_Socket.Close();
                        return false;
                    }

                    //Domain Name - 260 byte
                    rc = SendExact(m_Socket, strDomain, MAX_PATH);
                    if (rc == 0 || rc == -1 || rc != MAX_PATH)
                    {
                        m_Socket.Shutdown(SocketShutdown.Both);
                        m_Socket.Close();
                        m_Socket = null;
                        return false;
                    }

                    //Send data
                    string strEncryptedText = Encoding.GetEncoding(28591).GetString(byteArray);
                    // Latin-1 (code page 28591) maps each byte to one char and back. Converting
                    // byteArray to a string here and back to bytes in SendExact leaves the payload
                    // unchanged, so 0xE9 stays 0xE9. The payload is padded or cut to nFileSize.
                    rc = SendExact(m_Socket, strEncryptedText, nFileSize);
                    if (rc == 0 || rc == -1 || rc != nFileSize)
                    {
                        m_Socket.Shutdown(SocketShutdown.Both);
                        m_Socket.Close();
                        m_Socket = null;
                        return false;
                    }

                    //Endpoint recive acknowlegdement and send acknowlegdement.
                    strData = string.Empty;
                    // A second 12-byte reply containing "ACKNOW" confirms the listener received
                    // the body.
                    ret = ReadExact(m_Socket, ref strData, 12);
                    if (ret == 0 || ret == -1 || ret < 12)
                    {
                        m_Socket.Shutdown(SocketShutdown.Both);
                        m_Socket.Close();
                        m_Socket = null;
                        return false;
                    }

                    if (!strData.Contains("ACKNOW"))
                    {
                        m_Socket.Shutdown(SocketShutdown.Both);
                        m_Socket.Close();
                        m_Socket = null;
                        return false;
                    }

                    //Send acknowlegdement
                    rc = SendExact(m_Socket, "a", 1);
                    // The one-byte "a" reply's count is not checked; success is reported once the
                    // second acknowledgement has arrived.
                    m_Socket.Shutdown(SocketShutdown.Both);
                    m_Socket.Close();
                    m_Socket = null;
                    bRet = true;
                }
                else
                {
                    // Reached when every attempt failed quietly: all Connect errors were swallowed
                    // and the last local-IP attempt was skipped.
                    m_Socket = null;
                    return false;
                }
            }
            catch (Exception ex)
            {
                // Any other exception, such as one from Shutdown or a DNS lookup, is logged and
                // turns into false.
                ObjCommonTasks.WriteNetAppLog("Catch SendLogToServer Error -> " + ex.Message, "", OperatingSystem.NetApp, "");
                string strErrorMessage = ex.Message;
                return false;
            }
           
            return bRet;
        }
       
        /// <summary>
        /// Sends a start or stop notice through the same framing as SendLogToServer. The 260-byte
        /// body holds "STAT//AGNT" when bstatus is true and "STOP//AGNT" otherwise, padded with
        /// zeros. Returns true only after both acknowledgements arrive.
        /// </summary>
        public bool SendMsgToServer(FileServerInfo ObjFileServerInfo, bool bstatus)
        {
            string strStatusMessage = "";
            if (bstatus)
            {
                strStatusMessage = "STAT//AGNT";
            }
            else
            {
                strStatusMessage = "STOP//AGNT";
            }
            bool bRet = false;
            try
            {
                string strAddedFileServerName = "";
                string strRemoteSystem = "";
                string strDomain = "";

                IPAddress outIP;
                IPAddress.TryParse(ObjFileServerInfo.AddedFileServerName, out outIP);
                if (outIP == null)
                {
                    strAddedFileServerName = ObjFileServerInfo.AddedFileServerName;
                    strRemoteSystem = ObjFileServerInfo.FileServerIPOrName;
                }
                else
                {
                    strRemoteSystem = ObjFileServerInfo.AddedFileServerName;
                    strAddedFileServerName = ObjFileServerInfo.FileServerIPOrName;
                }

                strDomain = ObjFileServerInfo.DomainName;

                string strConnectionServer = "";
                string strOwnConnectionServer = "";
                int nPort = 3000;
                string strLocalIPAddress = ObjCommonTasks.GetEnableLocalIPAddress();

                string CommSettFilePath = ObjFileServerInfo.DllCurrentPath + @"\CommSett.txt";
                if (File.Exists(CommSettFilePath))
                {
                    CCommSett ObjCommSett = ObjCommonTasks.ReadCommSettFile(CommSettFilePath);
                    try
                    {
                        nPort = Convert.ToInt32(ObjCommSett.str_PORT);
                    }
                    catch
                    {
                        nPort = 3000;// Agent List Port
                    }
                    // Unlike SendLogToServer, the settings file here supplies the connection
                    // server name. When str_IPCOUNT is "1", the first listed IP becomes the own
                    // address; with any other count the local IP is used.
                    strConnectionServer = ObjCommSett.str_NAME;
                    if (ObjCommSett.str_IPCOUNT == "1")
                    {
                        strOwnConnectionServer = ObjCommSett.List_IP[0];
                    }
                    else
                    {
                        strOwnConnectionServer = strLocalIPAddress;
                    }
                }
                else// If comm file not available then use local ip 
                {
                    strOwnConnectionServer = strLocalIPAddress;
                    strConnectionServer = "localhost";
                }

                Socket m_Socket = null;
                try
                {
                    m_Socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                    m_Socket.ReceiveTimeout = 60000; //60 s
                    m_Socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveTimeout, 60000);
                }
                catch
                {
                    if (m_Socket != null)
                    {
                        m_Socket = null;
                    }
                    return false;
                }
                if (m_Socket == null)
                {
                    return false;
                }

                try
                {

                    //First try connection with own ip
                    IPAddress remoteIPAddress = IPAddress.Parse(strOwnConnectionServer);
                    IPEndPoint remoteEndPoint = new IPEndPoint(remoteIPAddress, nPort);
                    try { m_Socket.Connect(remoteEndPoint); } catch (SocketException) { }
                    if (!m_Socket.Connected)
                    {
                        //Connection with localhost
                        IPHostEntry localhostInfo = System.Net.Dns.Resolve("localhost");
                        IPAddress localhostAddress = localhostInfo.AddressList[0];
                        IPEndPoint localhostEP = new IPEndPoint(localhostAddress, nPort);
                        try { m_Socket.Connect(localhostEP); } catch (SocketException) { }

                        if (!m_Socket.Connected)
                        {
                            //Connection with connection server
                            IPHostEntry hostInfo = System.Net.Dns.Resolve(strConnectionServer);
                            IPAddress address = hostInfo.AddressList[0];
                            IPEndPoint remoteEP = new IPEndPoint(address, nPort);
                            try { m_Socket.Connect(remoteEP); } catch (SocketException) { }

                            if (!m_Socket.Connected && (strOwnConnectionServer != strLocalIPAddress))
                            {
                                //Connection with local ip
                                IPAddress localIPAddress = IPAddress.Parse(strLocalIPAddress);
                                IPEndPoint localEP = new IPEndPoint(localIPAddress, nPort);
                                m_Socket.Connect(localEP);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    ObjCommonTasks.WriteNetAppLog("Catch 1 SendLogToServer Error -> " + ex.Message, "", OperatingSystem.NetApp, "");
                    m_Socket.Close();
                    m_Socket = null;
                    return false;
                }

                if (m_Socket.Connected)
                {
                   
                    
                    // The status body is always sent as a fixed 260 bytes, so the length header
                    // carries 260 rather than the message length.
                    int nFileSize = -1;
                    nFileSize = MAX_PATH;

                    //Send total data size- 4 byte
                    byte[] bytefileSize = BitConverter.GetBytes(nFileSize);
                    //Sending file size
                    int rc = m_Socket.Send(bytefileSize, 4, SocketFlags.None);
                    if (rc == 0 || rc == -1 || rc < 4)
                    {
                        m_Socket.Shutdown(SocketShutdown.Both);
                        m_Socket.Close();
                        m_Socket = null;
                        return false;
                    }

                    //Recive Acknowledgement for data size - 12 byte
                    string strData = "";
                    int ret = ReadExact(m_Socket, ref strData, 12);
                    if (ret == 0 || ret == -1 || ret < 12)
                    {
                        m_Socket.Shutdown(SocketShutdown.Both);
                        m_Socket.Close();
                        m_Socket = null;
                        return false;
                    }

                    if (!strData.Contains("ACKNOW"))
                    {
                        m_Socket.Shutdown(SocketShutdown.Both);
                        m_Socket.Close();
                        return false;
                    }

                    //Send File Server - 260 byte
                    rc = SendExact(m_Socket, strAddedFileServerName, MAX_PATH);
                    if (rc == 0 || rc == -1 || rc != MAX_PATH)
                    {
                        m_Socket.Shutdown(SocketShutdown.Both);
                        m_Socket.Close();
                        m_Socket = null;
                        return false;
                    }

                    //Send Remote System - 260 byte
                    rc = SendExact(m_Socket, strRemoteSystem, MAX_PATH);
                    if (rc == 0 || rc == -1 || rc != MAX_PATH)
                    {
                        m_Socket.Shutdown(SocketShutdown.Both);
                        m_Socket.Close();
                        return false;
                    }

                    //Domain Name - 260 byte
                    rc = SendExact(m_Socket, strDomain, MAX_PATH);
                    if (rc == 0 || rc == -1 || rc != MAX_PATH)
                    {
                        m_Socket.Shutdown(SocketShutdown.Both);
                        m_Socket.Close();
                        m_Socket = null;
                        return false;
                    }

                    //Send data
                    rc = SendExact(m_Socket, strStatusMessage, nFileSize);
                    // The 10-character status text is padded with 250 zero bytes to reach 260.
                    if (rc == 0 || rc == -1 || rc != nFileSize)
                    {
                        m_Socket.Shutdown(SocketShutdown.Both);
                        m_Socket.Close();
                        m_Socket = null;
                        return false;
                    }

                    //Endpoint recive acknowlegdement and send acknowlegdement.
                    strData = string.Empty;
                    ret = ReadExact(m_Socket, ref strData, 12);
                    if (ret == 0 || ret == -1 || ret < 12)
                    {
                        m_Socket.Shutdown(SocketShutdown.Both);
                        m_Socket.Close();
                        m_Socket = null;
                        return false;
                    }

                    if (!strData.Contains("ACKNOW"))
                    {
                        m_Socket.Shutdown(SocketShutdown.Both);
                        m_Socket.Close();
                        m_Socket = null;
                        return false;
                    }

                    //Send acknowlegdement
                    rc = SendExact(m_Socket, "a", 1);
                    m_Socket.Shutdown(SocketShutdown.Both);
                    m_Socket.Close();
                    m_Socket = null;
                    bRet = true;
                }
                else
                {
                    m_Socket = null;
                    return false;
                }
            }
            catch (Exception ex)
            {
                // Failures in this method are logged with "Catch 1" and "Catch 3" prefixes but the
                // SendLogToServer label.
                ObjCommonTasks.WriteNetAppLog("Catch 3 SendLogToServer Error -> " + ex.Message, "", OperatingSystem.NetApp,"");
                string strErrorMessage = ex.Message;
                return false;
            }

            return bRet;
        }
        //Send data
        private int SendExact(Socket objSocket, string strData, long nDataLength)
        {
            // Returns the number of bytes sent. It returns 0 when a send fails with any error
            // other than the retried one, and the count so far when an exception is logged.
            // Callers treat anything but nDataLength as failure.
            int totalData = 0;
            try
            {
                long lpDataLength = nDataLength;
                long lSendLength;
                bool bFail = false;
                // Latin-1 gives one byte per char. Array.Resize then fills with zero bytes or
                // drops the tail, so "abc" with length 260 sends 3 bytes plus 257 zeros.
                byte[] bData = Encoding.GetEncoding(28591).GetBytes(strData);
                //pad or trim to the fixed length
                Array.Resize(ref bData, (int)lpDataLength);
                //Send the whole data
                while (totalData < nDataLength)
                {
                    lSendLength = 0;
                    // Each call hands the socket at most BUFFER_SIZE bytes from the start of
                    // bData, so a 100 000-byte body takes at least two sends: 65 536, then up to
                    // 34 464.
                    if (lpDataLength > BUFFER_SIZE)
                    {
                        lSendLength = objSocket.Send(bData, BUFFER_SIZE, SocketFlags.None);
                    }
                    else
                    {
                        lSendLength = objSocket.Send(bData, (int)lpDataLength, SocketFlags.None);
                    }

                    // A zero or negative count is mapped to -1 so it takes the error path below.
                    int nSize = (int)(lSendLength > 0 ? lSendLength : -1);

                    if (nSize == -1)
                    {
                        // Only the code 10055 leads to another try; any other code sets bFail so
                        // the method returns 0.
                        int Err = WSAGetLastError();
                        if (Err == 10055)
                        {
                            //Buffers are all in use
                            continue;
                        }
                        else
                        {
                            //Anything else is a real network error.
                            bFail = true;
                            break;
                        }

                    }

                    if (nSize != -1)
                    {
                        // Send always starts at index 0, so the sent bytes are cut off the front
                        // by copying the rest into a new array before the next pass.
                        var List = bData.ToList();
                        List.RemoveRange(0, nSize);
                        bData = List.ToArray();

                        totalData = totalData + nSize;
                        lpDataLength = lpDataLength - nSize;
                    }
                }

                if (bFail)
                {
                    return 0;
                }
            }
            catch (Exception ex)
            {

                ObjCommonTasks.WriteNetAppLog("Catch SendExact Error ->  " + ex.Message, "", OperatingSystem.NetApp,"");
            }
            return totalData;
        }

        //Read exact
        private int ReadExact(Socket objSocket, ref string strData, int nDataLength)
        {
            // Collects up to nDataLength bytes, appending decoded text to strData. Returns the
            // byte count read, 0 on a non-retried error, or the partial count when the peer closes
            // or an exception such as the receive timeout is logged.
            int totalData = 0;
            try
            {
                int lpDataLength = nDataLength;
                bool bFail = false;
                //Read the whole socket
                while (totalData < nDataLength)
                {
                    int state;
                    // A fresh buffer of the full requested length is decoded whole on every pass,
                    // so unfilled bytes are appended as zero characters; callers only search the
                    // result with Contains.
                    byte[] buffer = new byte[nDataLength];
                    if (lpDataLength > BUFFER_SIZE)
                    {
                        state = objSocket.Receive(buffer, BUFFER_SIZE, SocketFlags.None);
                    }
                    else
                    {
                        state = objSocket.Receive(buffer, lpDataLength, SocketFlags.None);
                    }
                    var chars = Encoding.Default.GetString(buffer);
                    strData = strData + chars;

                    // Return 0 if the connection is closed
                    if (state == 0)
                    {
                        break;
                    }
                    int nSize = state >= 0 ? state : -1;

                    // Return the number of bytes read if successful,
                    // otherwise return -1.
                    if (nSize == -1)
                    {
                        int Err = WSAGetLastError();
                        if (Err == 10055)
                        {
                            //Buffers are all in use
                            continue;
                        }
                        else
                        {
                            //Anything else is a real network error.
                            bFail = true;
                            break;
                        }

                    }

                    // Increment counters.
                    totalData = totalData + nSize;
                    // lpDataLength tracks what is still owed, so the next Receive asks for no more
                    // than the remainder.
                    lpDataLength = lpDataLength - nSize;
                    if (totalData == nDataLength)
                    {
                        break;
                    }
                }

                if (bFail)
                {
                    return 0;
                }
            }
            catch (Exception ex)
            {

                ObjCommonTasks.WriteNetAppLog("Catch ReadExact Error -> " + ex.Message, "", OperatingSystem.NetApp,"");
            }
            return totalData;
        }

        /// <summary>
        /// Largest chunk passed to a single Send or Receive call.
        /// </summary>
        private const int BUFFER_SIZE = 65536; // Buffer size for a transmission.
        /// <summary>
        /// Fixed byte width of every text field and of the status body; equals the Windows MAX_PATH
        /// value.
        /// </summary>
        private const int MAX_PATH = 260;
        /// <summary>
        /// Imported from the Winsock library to read the last socket error code after a send or
        /// receive yields no data.
        /// </summary>
        [DllImport("ws2_32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern int WSAGetLastError();

    }
}
