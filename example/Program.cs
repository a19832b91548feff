/*
 * Awards a point to the killer on each kill, whispers the new total, reports departures with a
 * running game-second count, and serves a signed-in GET /points route. KillPointsExtension
 * subscribes to host events in Initialize and keeps its own session map and tick counter.
 * ConsoleHost implements the host with in-memory points and console output. Its Main raises the
 * events directly to run a fixed sequence, so Initialize must come first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text.Json;
using YYBot.ExtApi;

public class KillPointsExtension : IYYBotExtension
{
    public IExtensionHost Host;
    /// <summary>
    /// Keyed by entity id; a later PlayerEntered with the same id replaces the stored session.
    /// </summary>
    public Dictionary<int, ExtPlayerSession> Sessions = new();
    /// <summary>
    /// Counts every tick since Initialize, shared by all players rather than kept per session.
    /// </summary>
    public int Seconds;

    public string Name => "KillPoints";

    public void Initialize(IExtensionHost host)
    {
        Host = host;
        host.PlayerEntered += s => Sessions[s.EntityId] = s;
        host.EntityKilled += e =>
        {
            // A killer whose entity id was never entered, or has since disconnected, gets no point
            // and no whisper.
            if (Sessions.TryGetValue(e.KillerEntityId, out var killer))
            {
                // ChangePoints returns the new total, so a first kill with no prior points takes
                // the user from 0 to 1 and whispers "You have 1 points."
                host.Whisper(killer.UserId, "You have " + host.ChangePoints(killer.UserId, 1, "kill") + " points.");
            }
        };
        host.GameSecondTick += () => Seconds++;
        host.PlayerDisconnected += s =>
        {
            Sessions.Remove(s.EntityId);
            // Departures flagged as part of a game shutdown are removed silently.
            if (!s.GameShuttingDown)
            {
                host.Broadcast(Name, s.PlayerName + " left after " + Seconds + " s.");
            }
        };
        host.RegisterRoute("GET", "/points", (stream, query, rawPath, headers) =>
        {
            // The session check runs before the query is read; failure writes 401 and returns.
            if (!host.ValidateWebSession(headers))
            {
                host.WriteJsonError(stream, 401, "not signed in");
                return;
            }
            host.WriteJson(stream, 200, new { user = query["user"], points = host.GetPoints(query["user"]) });
        });
    }

    public void Shutdown()
    {
        // Host is only set in Initialize, so Shutdown depends on Initialize having run.
        Host.Log(Name + " stopped.");
    }
}

// A plain stand-in for the host program that loads extensions. It has no web server, so it
// calls a route handler with no stream.
public class ConsoleHost : IExtensionHost
{
    public Dictionary<string, long> Points = new();
    public Dictionary<string, ExtRouteHandler> Routes = new();

    public string ModRoot => AppContext.BaseDirectory;
    public string DataRoot => Path.Combine(ModRoot, "Data");
    /// <summary>
    /// CreateDirectory also succeeds when the folder already exists and returns its full path.
    /// </summary>
    public string EnsureExtensionDir(string extensionName) => Directory.CreateDirectory(Path.Combine(DataRoot, extensionName)).FullName;
    /// <summary>
    /// Routes are keyed as "METHOD template", so registering the same pair again replaces the
    /// handler.
    /// </summary>
    public void RegisterRoute(string method, string routeTemplate, ExtRouteHandler handler) => Routes[method + " " + routeTemplate] = handler;
    /// <summary>
    /// Any request carrying a Cookie header counts as signed in.
    /// </summary>
    public bool ValidateWebSession(Dictionary<string, string> headers) => headers.ContainsKey("Cookie");
    public void WriteJson(NetworkStream stream, int statusCode, object data) => Console.WriteLine(statusCode + " " + JsonSerializer.Serialize(data));
    public void WriteJsonError(NetworkStream stream, int statusCode, string message) => WriteJson(stream, statusCode, new { error = message });
    public void WriteHtml(NetworkStream stream, int statusCode, string html) => Console.WriteLine(statusCode + " " + html);
    public void Broadcast(string systemName, string message) => Console.WriteLine("[" + systemName + "] " + message);
    public string Whisper(string userId, string message) { Console.WriteLine("[to " + userId + "] " + message); return null; }
    public void Log(string msg) => Console.WriteLine("[log] " + msg);
    public void LogWarn(string msg) => Console.WriteLine("[warn] " + msg);
    public void LogError(string msg) => Console.WriteLine("[error] " + msg);
    /// <summary>
    /// Unknown users read as 0 without being added.
    /// </summary>
    public long GetPoints(string userId) => Points.TryGetValue(userId, out var points) ? points : 0;
    /// <summary>
    /// The assignment's value is returned, e.g. an unknown user with delta 1 stores and returns 1.
    /// </summary>
    public long ChangePoints(string userId, long delta, string reason) => Points[userId] = GetPoints(userId) + delta;

#pragma warning disable CS0067 // events that Main does not raise
    public event Action<ExtChatMessage> ChatReceived;
    public event Action<ExtPlayerSpawned> PlayerSpawned;
    public event Action<ExtGameMessage> GameMessage;
    public event Action<ExtPlayerSession> PlayerEntered;
    public event Action<ExtPlayerSession> PlayerDisconnected;
    public event Action<ExtEntityKilled> EntityKilled;
    public event Action GameSecondTick;

    public static void Main()
    {
        var host = new ConsoleHost();
        var extension = new KillPointsExtension();
        extension.Initialize(host);
        var alice = new ExtPlayerSession { UserId = "alice", EntityId = 1, PlayerName = "Alice" };
        var bob = new ExtPlayerSession { UserId = "bob", EntityId = 2, PlayerName = "Bob" };
        // Invoking an event with no subscriber would throw, which is why Initialize runs before
        // these calls.
        host.PlayerEntered(alice);
        host.PlayerEntered(bob);
        host.EntityKilled(new ExtEntityKilled { KillerEntityId = 1 });
        host.EntityKilled(new ExtEntityKilled { KillerEntityId = 99 });
        host.GameSecondTick();
        host.GameSecondTick();
        var query = new Dictionary<string, string> { { "user", "alice" } };
        var route = host.Routes["GET /points"];
        // Prints 200 {"user":"alice","points":1} after the single kill above.
        route(null, query, "/points", new() { ["Cookie"] = "session=1" });
        // With no Cookie header this prints 401 {"error":"not signed in"}.
        route(null, query, "/points", new());
        // Prints "[KillPoints] Bob left after 2 s." after the two ticks.
        host.PlayerDisconnected(bob);
        alice.GameShuttingDown = true;
        host.PlayerDisconnected(alice);
        extension.Shutdown();
    }
}
