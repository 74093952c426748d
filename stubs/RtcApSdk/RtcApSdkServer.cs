// Stand-in for the outside server SDK (CALTETIX.Rtc.RtcApSdk): only the members that VideoManager
// calls. It talks to the group manager (GM) over one TCP connection in UTF-8 text lines:
// it sends "LOGIN <slapID> <groupID>" and "SEND <userIDs|-> <serverIDs|-> <commandID> <base64>";
// it takes "RECV <commandID> <base64>", "GM <commandID> <base64>", "LOGOUT <userID>" and "TERMINATE".
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using CALTETIX.Rtc.RtcLoggingNet;

namespace CALTETIX.Rtc.RtcApSdk
{
    public delegate void ServerBootEventHandler(object sender, EventArgs e);
    public delegate void ServerErrorEventHandler(object sender, ServerErrorEventArgs e);
    public delegate void ServerUserLogoutEventHandler(object sender, ServerUserInfoEventArgs e);
    public delegate void ServerTerminateEventHandler(object sender, EventArgs e);

    public class ServerErrorEventArgs : EventArgs
    {
    }

    public class ServerUserInfoEventArgs : EventArgs
    {
    }

    public class RtcApSdkServer : IDisposable
    {
        private readonly LoggingNet _loggingNet;
        private TcpClient _client;
        private StreamWriter _writer;

        public event ServerBootEventHandler Boot;
        public event ServerErrorEventHandler Error;
        public event ServerUserLogoutEventHandler UserLogout;
        public event ServerTerminateEventHandler Terminate;

        public int LogLevel { get; set; }
        public string LocalAddress { get; set; }
        public int LocalPortMin { get; set; }
        public int LocalPortMax { get; set; }
        public string ServerID { get; private set; }

        public RtcApSdkServer(string logFileName)
        {
            _loggingNet = new LoggingNet(logFileName);
            _loggingNet.SetfileName("RtcApSdkServer.cs");
        }

        /// <summary>
        /// Connects, logs in and reads the GM's lines on a background thread, which also sends.
        /// A failed connect raises Error, then Terminate; so does the GM closing the connection.
        /// </summary>
        public void Start(string gmAddress, int gmPort, string slapID, string groupID)
        {
            ServerID = slapID;
            new Thread(() => Run(gmAddress, gmPort, slapID, groupID)) { IsBackground = true }.Start();
        }

        private void Run(string gmAddress, int gmPort, string slapID, string groupID)
        {
            StreamReader reader;
            try
            {
                for (int port = LocalPortMin; _client == null; port++)
                {
                    try
                    {
                        _client = new TcpClient(new IPEndPoint(IPAddress.Parse(LocalAddress), port));
                    }
                    catch (SocketException) when (port < LocalPortMax)
                    {
                    }
                }
                _client.Connect(gmAddress, gmPort);
                reader = new StreamReader(_client.GetStream(), Encoding.UTF8);
                _writer = new StreamWriter(_client.GetStream(), new UTF8Encoding(false)) { AutoFlush = true, NewLine = "\n" };
                WriteLine("LOGIN " + slapID + " " + groupID);
            }
            catch (SocketException e)
            {
                _loggingNet.Information("Start failed: " + e.Message);
                Error?.Invoke(this, new ServerErrorEventArgs());
                Terminate?.Invoke(this, EventArgs.Empty);
                return;
            }
            Boot?.Invoke(this, EventArgs.Empty);

            string line;
            while ((line = ReadLine(reader)) != null && line != "TERMINATE")
            {
                string[] words = line.Split(' ');
                switch (words[0])
                {
                    case "RECV":
                        Receive(int.Parse(words[1]), Convert.FromBase64String(words[2]));
                        break;
                    case "GM":
                        GMReceive(int.Parse(words[1]), Convert.FromBase64String(words[2]));
                        break;
                    case "LOGOUT":
                        UserLogout?.Invoke(this, new ServerUserInfoEventArgs());
                        break;
                }
            }
            Terminate?.Invoke(this, EventArgs.Empty);
        }

        private string ReadLine(StreamReader reader)
        {
            try
            {
                string line = reader.ReadLine();
                if (LogLevel > 0 && line != null)
                {
                    _loggingNet.Debug("received: " + line);
                }
                return line;
            }
            catch (IOException)
            {
                return null;
            }
        }

        private void WriteLine(string line)
        {
            _writer.WriteLine(line);
            if (LogLevel > 0)
            {
                _loggingNet.Debug("sent: " + line);
            }
        }

        protected void Send(string[] userIDs, string[] serverIDs, int commandID, byte[] data)
        {
            WriteLine(string.Join(" ", "SEND", IDs(userIDs), IDs(serverIDs), commandID, Convert.ToBase64String(data)));
        }

        private static string IDs(string[] ids)
        {
            return ids == null ? "-" : string.Join(",", ids);
        }

        protected virtual void Receive(int commandID, byte[] receiveData)
        {
        }

        protected virtual void GMReceive(int commandID, byte[] receiveData)
        {
        }

        /// <summary>
        /// Closes the connection without waiting for the reader thread, which may be the caller.
        /// </summary>
        public void Dispose()
        {
            _client?.Close();
        }
    }
}
