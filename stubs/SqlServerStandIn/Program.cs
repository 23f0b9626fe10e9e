// A stand-in for SQL Server, which can't be had here: it listens on localhost:1433 and speaks only
// the TDS that SqlClient needs for this sample. It keeps in memory the databases that CREATE
// DATABASE made since it started (master is always there) and answers any other batch with an error.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace SqlServerStandIn
{
    public static class Program
    {
        public static readonly HashSet<string> Databases = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "master" };

        public static void Main()
        {
            Start().Join();
        }

        public static Thread Start()
        {
            var listener = new TcpListener(IPAddress.Loopback, 1433);
            listener.Start();
            Console.WriteLine("SQL Server stand-in listening on localhost:1433");
            var thread = new Thread(() =>
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }) { IsBackground = true };
            thread.Start();
            return thread;
        }

        // Answers each message, made of the bodies of packets up to the one marked end of message.
        static void Serve(TcpClient client)
        {
            using (client)
            {
                try
                {
                    Stream stream = client.GetStream();
                    var header = new byte[8];
                    var message = new MemoryStream();
                    while (true)
                    {
                        Fill(stream, header);
                        var body = new byte[(header[2] << 8 | header[3]) - 8];
                        Fill(stream, body);
                        message.Write(body, 0, body.Length);
                        if ((header[1] & 1) == 0) continue;
                        var reply = new BinaryWriter(new MemoryStream());
                        if (header[0] == 0x12) reply.Write(new byte[] { 0, 0, 11, 0, 6, 1, 0, 17, 0, 1, 0xFF, 10, 50, 0, 0, 0, 0, 2 }); // PRELOGIN: version 10.50, encryption not supported
                        else if (header[0] == 0x10) Login(message.ToArray(), reply);
                        else Batch(message.ToArray(), reply);
                        message.SetLength(0);
                        body = ((MemoryStream)reply.BaseStream).ToArray();
                        stream.Write(new byte[] { 4, 1, (byte)((body.Length + 8) >> 8), (byte)(body.Length + 8), 0, 0, 1, 0 }, 0, 8);
                        stream.Write(body, 0, body.Length);
                    }
                }
                catch (Exception) { } // the client closed, or sent what this stand-in can't read
            }
        }

        static void Fill(Stream stream, byte[] buffer)
        {
            for (int read = 0, n; read < buffer.Length; read += n)
            {
                if ((n = stream.Read(buffer, read, buffer.Length - read)) == 0) throw new EndOfStreamException();
            }
        }

        // LOGIN7: the database's offset and length in characters stand at bytes 68 and 70.
        static void Login(byte[] login, BinaryWriter reply)
        {
            string database = Encoding.Unicode.GetString(login, BitConverter.ToUInt16(login, 68), BitConverter.ToUInt16(login, 70) * 2);
            if (database == "") database = "master";
            lock (Databases)
            {
                if (!Databases.Contains(database))
                {
                    Error(reply, 4060, "Cannot open database \"" + database + "\" requested by the login. The login failed.");
                    return;
                }
            }
            byte[] name = Encoding.Unicode.GetBytes("SQL Server stand-in");
            reply.Write((byte)0xAD); // LOGINACK: T-SQL, TDS 7.4, program name and version
            reply.Write((ushort)(10 + name.Length));
            reply.Write(new byte[] { 1, 0x74, 0, 0, 4, (byte)(name.Length / 2) });
            reply.Write(name);
            reply.Write(new byte[] { 10, 50, 0, 0 });
            Done(reply, 0);
        }

        // SQL batch: the length of its headers comes first, then the text in UTF-16.
        static void Batch(byte[] batch, BinaryWriter reply)
        {
            int headers = BitConverter.ToInt32(batch, 0);
            Match create = Regex.Match(Encoding.Unicode.GetString(batch, headers, batch.Length - headers), @"^\s*CREATE\s+DATABASE\s+\[?(\w+)\]?\s*;?\s*$", RegexOptions.IgnoreCase);
            if (!create.Success)
            {
                Error(reply, 50000, "The SQL Server stand-in runs only CREATE DATABASE.");
                return;
            }
            lock (Databases) Databases.Add(create.Groups[1].Value);
            Done(reply, 0);
        }

        static void Error(BinaryWriter reply, int number, string text)
        {
            byte[] message = Encoding.Unicode.GetBytes(text);
            reply.Write((byte)0xAA); // ERROR: number, state, class 16, text, no server or procedure name, line 1
            reply.Write((ushort)(14 + message.Length));
            reply.Write(number);
            reply.Write(new byte[] { 1, 16 });
            reply.Write((ushort)text.Length);
            reply.Write(message);
            reply.Write(new byte[] { 0, 0, 1, 0, 0, 0 });
            Done(reply, 2);
        }

        static void Done(BinaryWriter reply, ushort status)
        {
            reply.Write((byte)0xFD); // DONE: status, command, row count
            reply.Write(status);
            reply.Write((ushort)0);
            reply.Write(0L);
        }
    }
}
