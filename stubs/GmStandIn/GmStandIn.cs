// Stand-in for the group manager server (GM): "mono GmStandIn.exe <port>" listens on
// 127.0.0.1:<port>, accepts one server, prints each line it receives, sends each line typed on
// standard input, and exits when the server closes the connection.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

static class GmStandIn
{
    static void Main(string[] args)
    {
        TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
        listener.Start();
        NetworkStream stream = listener.AcceptTcpClient().GetStream();
        listener.Stop();
        StreamWriter writer = new StreamWriter(stream, new UTF8Encoding(false)) { AutoFlush = true, NewLine = "\n" };
        new Thread(() =>
        {
            string typed;
            while ((typed = Console.ReadLine()) != null)
            {
                writer.WriteLine(typed);
            }
        }) { IsBackground = true }.Start();

        StreamReader reader = new StreamReader(stream, Encoding.UTF8);
        string received;
        while ((received = reader.ReadLine()) != null)
        {
            Console.WriteLine(received);
        }
    }
}
