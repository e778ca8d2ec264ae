/*
 * Checks the main menu, the Info links, the exit prompt and the game server connection through
 * GameHost commands. HostApplication.OpenedUrls records each URL that the game opens, and the
 * tests read it in order. GAME_SERVER points the connection manager either at a StandInServer on a
 * free loopback port or at a port with nothing listening. It is cleared in finally blocks so that
 * later tests start without it. Tests run one at a time, which both this process-wide variable and
 * Game1.Instance depend on.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using Discovery;
using GameServer;
using UnityEngine.Hosting;
using Xunit;

public class InfoAndServerTests
{
    /// <summary>
    /// Tap already runs 15 frames; the 45 more give the screen change time to finish before the
    /// next label is looked up.
    /// </summary>
    static void TapLabel(GameHost host, string text)
    {
        host.Tap(text);
        host.Run("frames 45");
    }

    /// <summary>
    /// 120 frames of title, then a tap past it, and 90 frames for the main menu to appear.
    /// </summary>
    static GameHost ToMainMenu()
    {
        GameHost host = new GameHost();
        host.Run("frames 120", "tap 0.5 0.5", "frames 90");
        return host;
    }

    static int FreePort()
    {
        // Binding port 0 lets the system choose an unused loopback port, which is read back and
        // released at once for the caller to use.
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    static void WaitFor(Func<bool> condition)
    {
        Stopwatch watch = Stopwatch.StartNew();
        // Polls every 20 ms for up to 10 seconds and returns quietly on timeout, so the caller's
        // next assertion is the one that fails.
        while (!condition() && watch.ElapsedMilliseconds < 10000)
            Thread.Sleep(20);
    }

    /// <summary>
    /// Single Player, New World, Create World; returns the creator the new world's file keeps.
    /// </summary>
    static string CreateWorld(GameHost host, bool online)
    {
        TapLabel(host, "Single Player");
        if (online)
            WaitFor(() => Game1.Instance.mConnectionManager.AccountID != -1);
        TapLabel(host, "New World");
        TapLabel(host, "Create World");
        host.Run("frames 90");
        Assert.Contains("screen HelpScreen", host.Run("screen"));
        string world = File.ReadAllText(Path.Combine(host.DataPath, "WorldData", "World0.dcdi"));
        // Takes the Int32 value of CreatorAccountID from World0, the first world in the fresh
        // folder; the minus sign is allowed for the offline value -1, and no match gives an empty
        // string.
        return Regex.Match(world, "Name=\"CreatorAccountID\" Type=\"System.Int32\" Value=\"(-?[0-9]+)\"").Groups[1].Value;
    }

    [Fact]
    public void BuyShowsOnlyInTrialAndOpensTheStore()
    {
        Assert.DoesNotContain("\"Buy Full\"", ToMainMenu().Run("screen"));

        GameHost host = new GameHost();
        // IsTrial is set after the host is built but before any frame runs, so the menu draws with
        // Buy Full.
        AppSettings.Instance.IsTrial = true;
        host.Run("frames 120", "tap 0.5 0.5", "frames 90");
        TapLabel(host, "Buy Full");
        Assert.Single(HostApplication.OpenedUrls);
        Assert.StartsWith("http", HostApplication.OpenedUrls[0]);
        Assert.Contains("screen MainMenu", host.Run("screen"));

        TapLabel(host, "Info");
        TapLabel(host, "Buy Full Version");
        // Buy Full Version on the Info screen opens the same URL as the menu's Buy Full.
        Assert.Equal(HostApplication.OpenedUrls[0], HostApplication.OpenedUrls[1]);
    }

    [Fact]
    public void InfoScreenLinksOpenInviteReviewAndABugReportCarryingBothLogs()
    {
        GameHost host = ToMainMenu();
        Game1.Instance.DebugLog.LogError("first session marker", null);
        // A second DebugMan is built between the two markers, so that the bug report lists the
        // first under the previous session and the second under the current one.
        new DebugMan();
        Game1.Instance.DebugLog.LogError("second session marker", null);

        TapLabel(host, "Info");
        TapLabel(host, "Invite A Friend");
        TapLabel(host, "Review App");
        TapLabel(host, "Submit A Bug");

        Assert.Equal(3, HostApplication.OpenedUrls.Count);
        Assert.StartsWith("mailto:?subject=", HostApplication.OpenedUrls[0]);
        Assert.StartsWith("http", HostApplication.OpenedUrls[1]);
        // The mail link is unescaped before searching, and each marker is looked for only from its
        // session heading onward.
        string bug = Uri.UnescapeDataString(HostApplication.OpenedUrls[2]);
        Assert.StartsWith("mailto:bugreports@mail.example?subject=", bug);
        Assert.Contains("second session marker", bug.Substring(bug.IndexOf("CURRENT SESSION")));
        Assert.Contains("first session marker", bug.Substring(bug.IndexOf("PREVIOUS SESSION")));
    }

    [Fact]
    public void ExitGameAsksThenQuitsTheHost()
    {
        GameHost host = ToMainMenu();
        TapLabel(host, "Exit Game");
        string menu = host.Run("screen");
        Assert.Contains("screen ExitMenu", menu);
        Assert.Contains("\"Exit Game?\"", menu);

        TapLabel(host, "Exit Game");
        Assert.True(EngineLoop.QuitRequested);
        // Once quit is requested, Execute returns false and no more frames run.
        Assert.False(host.Session.Execute("frames 1"));
    }

    [Fact]
    public void WithTheServerTheMenuShowsItsMessageAndANewWorldsCreatorIsItsAccountId()
    {
        using (StandInServer server = new StandInServer(FreePort(), "Hello from the test server"))
        {
            server.Start();
            Environment.SetEnvironmentVariable("GAME_SERVER", server.Address);
            try
            {
                GameHost host = new GameHost();
                // The host waits for the server connection before running frames, so that the menu
                // shows the server's message and not the offline greeting.
                WaitFor(() => Game1.Instance.mConnectionManager.SystemOnline);
                host.Run("frames 120", "tap 0.5 0.5", "frames 90");
                Assert.Contains("\"Hello from the test server\"", host.Run("screen"));
                Assert.Equal("Server online", Game1.Instance.mConnectionManager.ServerStatusMessage);

                string creator = CreateWorld(host, true);
                Assert.Equal(server.AccountOf(UnityEngine.SystemInfo.deviceUniqueIdentifier).ToString(), creator);
                Assert.NotEqual("-1", creator);
            }
            finally
            {
                Environment.SetEnvironmentVariable("GAME_SERVER", null);
            }
        }
    }

    [Fact]
    public void WithoutAServerTheGameStaysOfflineAndTheMenusWork()
    {
        // Nothing listens on the freshly freed port, so every request fails and the game stays
        // offline, using -1 as its account.
        Environment.SetEnvironmentVariable("GAME_SERVER", "http://127.0.0.1:" + FreePort() + "/");
        try
        {
            GameHost host = ToMainMenu();
            Assert.Contains("\"Welcome to Discovery!\"", host.Run("screen"));
            Assert.Equal("-1", CreateWorld(host, false));
            Assert.False(Game1.Instance.mConnectionManager.SystemOnline);

            // A request handed to the manager can be aborted again.
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Game1.Instance.mConnectionManager.ServerAdress + "status");
            Game1.Instance.mConnectionManager.AddRequest(request);
            Game1.Instance.mConnectionManager.AbortRequest(request);
        }
        finally
        {
            Environment.SetEnvironmentVariable("GAME_SERVER", null);
        }
    }
}
