/*
 * Drives the video manager end to end against a loopback TcpListener that plays the GM, speaking
 * the SDK's text-line protocol. Each test gets a fresh temporary log folder and a listener on a
 * free port, and Dispose removes both. RunProgram parses Arguments and runs VideoManagerForm on
 * its own STA thread. AcceptLogin must come next, because it takes the connection and checks the
 * LOGIN line before any other line is exchanged. WaitForLog polls the log file, because lines are
 * written there from other threads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using CALTETIX.Softphone.DataMeeting.Common;
using CALTETIX.Softphone.DataMeeting.Video;
using Xunit;

// The listener here plays the GM.
public class VideoManagerTests : IDisposable
{
    private readonly string _logPath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
    /// <summary>
    /// Port 0 lets the OS pick a free port, which Arguments and the direct Start call read back
    /// from LocalEndpoint.
    /// </summary>
    private readonly TcpListener _gm = new TcpListener(IPAddress.Loopback, 0);
    private TcpClient _server;
    private StreamReader _fromServer;
    private StreamWriter _toServer;
    private VideoManagerForm _form;

    public VideoManagerTests()
    {
        Directory.CreateDirectory(_logPath);
        _gm.Start();
    }

    public void Dispose()
    {
        _server?.Close();
        _gm.Stop();
        Directory.Delete(_logPath, true);
    }

    private string[] Arguments()
    {
        // Word order matters: BadArgumentsAreRefused replaces index 8, the GmPort word.
        return new[] { "LogFilePath=" + _logPath, "LogCount=2", "LogSize=100000", "LogLevel=0",
            "LocalAddress=127.0.0.1", "LocalPortMin=47500", "LocalPortMax=47600", "GmIPAddoress=127.0.0.1",
            "GmPort=" + ((IPEndPoint)_gm.LocalEndpoint).Port, "SlapID=S", "GroupID=G" };
    }

    private Thread RunProgram()
    {
        StartArgument startArgument = new StartArgument();
        Assert.True(startArgument.GetStartArgument(Arguments()));
        Thread program = new Thread(() =>
        {
            _form = new VideoManagerForm(startArgument);
            // Application.Run blocks this thread until the form closes, so the thread ending shows
            // that the program has stopped.
            Application.Run(_form);
        }) { IsBackground = true };
        // Windows Forms needs a single-threaded apartment on the thread that runs the message
        // loop.
        program.SetApartmentState(ApartmentState.STA);
        program.Start();
        return program;
    }

    private void AcceptLogin()
    {
        // Wait returns false after ten seconds, which fails the assertion instead of hanging the
        // test.
        Assert.True(_gm.AcceptTcpClientAsync().ContinueWith(accept => _server = accept.Result).Wait(10000));
        // Without this timeout, ReadLine would block forever if the server never sent a line.
        _server.GetStream().ReadTimeout = 10000;
        _fromServer = new StreamReader(_server.GetStream());
        _toServer = new StreamWriter(_server.GetStream()) { AutoFlush = true, NewLine = "\n" };
        Assert.Equal("LOGIN S G", _fromServer.ReadLine());
    }

    private void WaitForLog(string text)
    {
        string log = "";
        // Tries up to 100 times, sleeping 100 ms after each read, which is about ten seconds in
        // all.
        for (int i = 0; i < 100 && !log.Contains(text); i++, Thread.Sleep(100))
        {
            // FileShare.ReadWrite lets the file be opened while the logger still holds it open for
            // writing.
            using (FileStream file = new FileStream(Path.Combine(_logPath, "VideoManager.log"), FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                log = new StreamReader(file).ReadToEnd();
            }
        }
        Assert.Contains(text, log);
    }

    [Fact]
    public void StartLogsInWithoutAWindowAndLogsTheStart()
    {
        RunProgram();
        AcceptLogin();
        WaitForLog("VideoManager ****** Start ******");
        // Visible is read on the form's own thread through Invoke, because the form belongs to
        // that thread.
        Assert.False((bool)_form.Invoke(new Func<bool>(() => _form.Visible)));
    }

    [Fact]
    public void GmMessagesAreLogged()
    {
        RunProgram();
        AcceptLogin();
        _toServer.WriteLine("GM 7 AAAA");
        WaitForLog("GMReceive Command:[7]");
    }

    [Theory]
    [InlineData("TERMINATE")]
    [InlineData("GM closes")]
    [InlineData("no GM")]
    public void TerminateTheGmClosingOrNoGmEndsTheProgram(string how)
    {
        // With the listener stopped, the connect fails, and the program must still end.
        if (how == "no GM")
        {
            _gm.Stop();
        }
        Thread program = RunProgram();
        if (how == "TERMINATE")
        {
            AcceptLogin();
            _toServer.WriteLine(how);
        }
        else if (how == "GM closes")
        {
            AcceptLogin();
            _server.Close();
        }
        // Join returns false if the program thread is still running after ten seconds.
        Assert.True(program.Join(10000));
        WaitForLog("****** VideoManager End ******");
    }

    [Theory]
    [InlineData("GmPort=abc")]
    [InlineData("GmPort")]
    [InlineData("GroupID=G")]
    public void BadArgumentsAreRefused(string gmPortWord)
    {
        string[] words = Arguments();
        // Three cases: a value that is not a number, a word with no '=', and a second GroupID in
        // GmPort's place, which leaves GmPort missing.
        words[8] = gmPortWord;
        Assert.False(new StartArgument().GetStartArgument(words));
    }

    private List<(string, uint, uint)> ReadUserList()
    {
        string[] words = _fromServer.ReadLine().Split(' ');
        // No user IDs, server ID S and command 2, the member-list notification.
        Assert.Equal("SEND - S 2", string.Join(" ", words, 0, 4));
        BinaryReader data = new BinaryReader(new MemoryStream(Convert.FromBase64String(words[4])));
        List<(string, uint, uint)> users = new List<(string, uint, uint)>();
        // Reads back the count-then-triples layout that VideoUserListUpdateNotifyCommand.Serialize
        // writes.
        for (int count = data.ReadInt32(); count > 0; count--)
        {
            users.Add((data.ReadString(), data.ReadUInt32(), data.ReadUInt32()));
        }
        return users;
    }

    [Fact]
    public void PortNotificationsSendTheReachableList()
    {
        // Uses VideoManager directly, with no form and no StartArgument; its log goes to
        // VideoManager.log in the temporary folder.
        VideoManager manager = new VideoManager(Path.Combine(_logPath, "VideoManager"))
        {
            LocalAddress = "127.0.0.1", LocalPortMin = 47500, LocalPortMax = 47600
        };
        manager.Start("127.0.0.1", ((IPEndPoint)_gm.LocalEndpoint).Port, "S", "G");
        AcceptLogin();
        _toServer.WriteLine("RECV 1 BDEwMDMAAAAA"); // 1003 on port 0: nobody reachable, nothing sent
        _toServer.WriteLine("RECV 2 BDEwMDGIEwAA"); // another command: nothing sent
        _toServer.WriteLine("RECV 1 BDEwMDGIEwAA"); // 1001 on 5000
        List<(string, uint, uint)> first = ReadUserList();
        // The first SSRC is not fixed, so the test takes the one assigned and expects the next
        // phone to get that value plus one.
        uint ssrc = first[0].Item3;
        Assert.Equal(new[] { ("1001", 5000u, ssrc) }, first);
        _toServer.WriteLine("RECV 1 BDEwMDKKEwAA"); // 1002 on 5002
        (string, uint, uint)[] both = { ("1001", 5000u, ssrc), ("1002", 5002u, ssrc + 1) };
        Assert.Equal(both, ReadUserList());
        // The same port-0 notice as the first line now yields a send, because the list has a
        // reachable entry, but the list itself is unchanged.
        _toServer.WriteLine("RECV 1 BDEwMDMAAAAA");
        Assert.Equal(both, ReadUserList());
    }

    [Fact]
    public void DictionaryKeepsSsrcsAndListsOnlyReachablePhones()
    {
        VideoInfoDictionary dictionary = new VideoInfoDictionary();
        // An empty dictionary, or one with only port-0 entries, gives null rather than an empty
        // list.
        Assert.Null(dictionary.GetValidateList());
        uint ssrc = dictionary.Update("1001", 0).SSRC;
        Assert.Null(dictionary.GetValidateList());
        // Updating a known phone returns the same object with its port changed and its SSRC kept.
        Assert.Same(dictionary["1001"], dictionary.Update("1001", 5000));
        Assert.Equal(ssrc, dictionary["1001"].SSRC);
        // Each new phone takes the next SSRC in turn, even one on port 0.
        Assert.Equal(ssrc + 1, dictionary.Update("1002", 0).SSRC);
        Assert.Equal(new[] { "1001" }, dictionary.GetValidateList().Keys);
        Assert.Equal(5000u, dictionary["1001"].Port);
    }
}
