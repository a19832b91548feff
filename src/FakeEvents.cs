/*
 * Defines the data types passed between a bot host and its extensions, and the two interfaces that
 * connect them. An extension implements IYYBotExtension and receives an IExtensionHost in
 * Initialize. Through that host it can register HTTP routes, write JSON or HTML responses, send
 * messages, read and change player points, log, and subscribe to chat, player, kill, spawn,
 * game-message and per-second tick events. Every event payload is a plain class made only of
 * public fields.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;

// Game event DTOs.
public class ExtPlayerSpawned
{
    public string UserId;
    public int RespawnType;
    public int X, Y, Z;
}

/// <summary>
/// Like ExtPlayerSpawned, this class sits in the global namespace, so the interface's PlayerSpawned
/// and GameMessage events can use both types without a using directive.
/// </summary>
public class ExtGameMessage
{
    public string UserId;
    public int MessageType;
    public string MainName;
    public string SecondaryName;
    public string PlayerName;
}

namespace YYBot.ExtApi
{
    /// <summary>Host API that extensions talk to.</summary>
    public interface IExtensionHost
    {
        string ModRoot { get; }
        string DataRoot { get; }
        string EnsureExtensionDir(string extensionName);
        /// <summary>
        /// The handler receives the connection's NetworkStream, so it answers by passing that
        /// stream to WriteJson, WriteJsonError or WriteHtml.
        /// </summary>
        void RegisterRoute(string method, string routeTemplate, ExtRouteHandler handler);
        bool ValidateWebSession(Dictionary<string, string> headers);
        void WriteJson(NetworkStream stream, int statusCode, object data);
        void WriteJsonError(NetworkStream stream, int statusCode, string message);
        void WriteHtml(NetworkStream stream, int statusCode, string html);
        void Broadcast(string systemName, string message);
        string Whisper(string userId, string message);
        void Log(string msg);
        void LogWarn(string msg);
        void LogError(string msg);
        long GetPoints(string userId);
        long ChangePoints(string userId, long delta, string reason);
        event Action<ExtChatMessage> ChatReceived;
        event Action<ExtPlayerSession> PlayerEntered;
        event Action<ExtPlayerSession> PlayerDisconnected;
        event Action<ExtEntityKilled> EntityKilled;
        event Action GameSecondTick;
        event Action<ExtPlayerSpawned> PlayerSpawned;
        event Action<ExtGameMessage> GameMessage;
    }

    public class ExtChatMessage
    {
        public string ChatType;
        public string SenderName;
        public int SenderEntityId;
        public string Message;
    }

    public class ExtPlayerSession
    {
        public string UserId;
        public int EntityId;
        public string PlayerName;
        public bool GameShuttingDown;
    }

    public class ExtEntityKilled
    {
        public int KillerEntityId, VictimEntityId;
    }

    public class ExtMarketEntry
    {
        public string Name, Version, Author, Description, Url, DisplayName;
        public int Tier;
        public string Kind;
        public string ClientModUrl;
    }

    /// <summary>
    /// The headers use the same dictionary type that ValidateWebSession takes, so a handler can
    /// pass them straight through to check the caller's web session.
    /// </summary>
    public delegate void ExtRouteHandler(
        NetworkStream stream,
        Dictionary<string, string> query,
        string rawPath,
        Dictionary<string, string> headers);

    public interface IYYBotExtension
    {
        string Name { get; }
        void Initialize(IExtensionHost host);
        void Shutdown();
    }
}
