/*
 * Plays the console for the tests. It listens on a free loopback port, accepts connections on a
 * background thread and gathers every line the collector's Receive reads from them, which WaitFor
 * then searches by prefix.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace LogReader.Tests
{
    /// <summary>
    /// The console's side on 127.0.0.1: receives the agent's messages with the collector's reader; writes the
    /// agent's CommSett.txt with its port
    /// </summary>
    sealed class Listener : IDisposable
    {
        /// <summary>
        /// Port 0 lets the system pick a free port, which is read back after Start.
        /// </summary>
        private readonly TcpListener m_Listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly List<string> m_Lines = new List<string>();

        public Listener(string strAgentFolder)
        {
            m_Listener.Start();
            int iPort = ((IPEndPoint)m_Listener.LocalEndpoint).Port;
            File.WriteAllText(Path.Combine(strAgentFolder, "CommSett.txt"), "<Rules_Data><NAME>localhost</NAME><IPCOUNT>1</IPCOUNT><IP0>127.0.0.1</IP0><PORT>" + iPort + "</PORT></Rules_Data>");
            new Thread(Accept) { IsBackground = true }.Start();
        }

        private void Accept()
        {
            // Dispose stops the listener, which makes AcceptTcpClient throw, and the empty catch
            // then ends the thread; a failed read ends it the same way.
            try
            {
                while (true)
                {
                    // Connections are handled one after another, and each is read to its end
                    // before the next is accepted.
                    using (TcpClient objClient = m_Listener.AcceptTcpClient())
                    {
                        List<string> pLines = Collector.Collector.Receive(objClient.GetStream());
                        lock (m_Lines)
                        {
                            m_Lines.AddRange(pLines);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The lines received that start with PREFIX, once there are COUNT of them or SECONDS have passed
        /// </summary>
        public List<string> WaitFor(string strPrefix, int iCount, int iSeconds)
        {
            DateTime dtEnd = DateTime.Now.AddSeconds(iSeconds);
            while (true)
            {
                List<string> pFound;
                lock (m_Lines)
                {
                    // Every line received so far counts, including lines from earlier waits in the
                    // same test; the lock is needed because Accept adds lines on its own thread.
                    pFound = m_Lines.FindAll(strLine => strLine.StartsWith(strPrefix));
                }
                if (pFound.Count >= iCount || DateTime.Now > dtEnd)
                {
                    return pFound;
                }
                Thread.Sleep(500);
            }
        }

        public void Dispose()
        {
            m_Listener.Stop();
        }
    }
}
