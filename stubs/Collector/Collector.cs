// Stand-in for the console that receives the agent's data, a server that can't be had here. It listens on
// 127.0.0.1 at the port given on its command line and speaks the framing of LogReader's CSocketCommunication:
// int32 size, "ACKNOW" (12 bytes), three 260-byte fields (file server, remote system, domain), the payload,
// "ACKNOW", one byte. It prints each message: the three fields, then each record of a log payload
// (int32 character count, UTF-16LE text), or the STAT//AGNT, STOP//AGNT status.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Collector
{
    public static class Collector
    {
        public static void Main(string[] args)
        {
            int port = int.Parse(args[0]);
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("Collector listening on 127.0.0.1:" + port);
            while (true)
            {
                using (TcpClient client = listener.AcceptTcpClient())
                {
                    try
                    {
                        foreach (string line in Receive(client.GetStream()))
                        {
                            Console.WriteLine(line);
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("Message not received: " + ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Receives one message and returns its lines: "File server: ...", "Remote system: ...", "Domain: ...",
        /// then "Status: ..." or one "Record: ..." per record.
        /// </summary>
        public static List<string> Receive(Stream stream)
        {
            List<string> lines = new List<string>();
            int size = BitConverter.ToInt32(ReadExact(stream, 4), 0);
            Acknowledge(stream);
            foreach (string name in new[] { "File server", "Remote system", "Domain" })
            {
                lines.Add(name + ": " + Field(ReadExact(stream, 260)));
            }
            byte[] payload = ReadExact(stream, size);
            Acknowledge(stream);
            ReadExact(stream, 1);

            string status = Field(payload);
            if (status == "STAT//AGNT" || status == "STOP//AGNT")
            {
                lines.Add("Status: " + status);
                return lines;
            }
            for (int offset = 0; offset + 4 <= payload.Length;)
            {
                int count = BitConverter.ToInt32(payload, offset);
                offset += 4;
                if (count < 0 || offset + count * 2 > payload.Length)
                {
                    throw new InvalidDataException("record of " + count + " characters past the end of the payload");
                }
                lines.Add("Record: " + Encoding.Unicode.GetString(payload, offset, count * 2));
                offset += count * 2;
            }
            return lines;
        }

        private static void Acknowledge(Stream stream)
        {
            byte[] ack = new byte[12];
            Encoding.ASCII.GetBytes("ACKNOW").CopyTo(ack, 0);
            stream.Write(ack, 0, ack.Length);
        }

        private static string Field(byte[] data)
        {
            int end = Array.IndexOf(data, (byte)0);
            return Encoding.UTF8.GetString(data, 0, end < 0 ? data.Length : end);
        }

        private static byte[] ReadExact(Stream stream, int count)
        {
            byte[] data = new byte[count];
            for (int read = 0; read < count;)
            {
                int n = stream.Read(data, read, count - read);
                if (n == 0)
                {
                    throw new EndOfStreamException("connection closed after " + read + " of " + count + " bytes");
                }
                read += n;
            }
            return data;
        }
    }
}
