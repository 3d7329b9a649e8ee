// Replacement for the SmartFoxServer 2X client API (Sfs2X), written from this program's calls.
// One JSON object a line over TCP; events are queued by the connection and dispatched only in ProcessEvents.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using Sfs2X.Core;
using Sfs2X.Core.Sockets;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Exceptions;
using Sfs2X.Requests;
using Sfs2X.Util;

namespace Sfs2X
{
	public class SmartFox
	{
		readonly ConcurrentQueue<BaseEvent> queue = new ConcurrentQueue<BaseEvent>();
		readonly Dictionary<string, List<EventListenerDelegate>> listeners = new Dictionary<string, List<EventListenerDelegate>>();
		LineSocket socket;

		public bool IsConnected { get { return socket != null && socket.Connected; } }

		public void Connect(ConfigData config)
		{
			socket = new LineSocket(Received, reason => Queue(SFSEvent.CONNECTION_LOST, "reason", reason));
			socket.Connect(config.Host, config.Port, ok => Queue(SFSEvent.CONNECTION, "success", ok));
		}

		void Queue(string type, string key, object value) { queue.Enqueue(new BaseEvent(type, new Dictionary<string, object> { { key, value } })); }

		// A server line {"ev": type, ...}: users become User, objects SFSObject.
		void Received(JsonObject line)
		{
			var p = new Dictionary<string, object>();
			foreach (var f in line.Where(f => f.Key != "ev"))
				p[f.Key] = f.Value is JsonObject o ? SFSObject.FromJson(o) : f.Key == "user" || f.Key == "sender" ? new User((string)f.Value) : (object)(string)f.Value;
			queue.Enqueue(new BaseEvent((string)line["ev"], p));
		}

		public void Send(IRequest request)
		{
			if (!IsConnected) throw new SFSError("Not connected: " + request.GetType().Name + " was not sent");
			socket.Send(request.ToJson());
		}

		public void Disconnect() { socket?.Close("manual"); }

		public void ProcessEvents()
		{
			while (queue.TryDequeue(out BaseEvent evt))
				if (listeners.TryGetValue(evt.Type, out var list))
					foreach (EventListenerDelegate l in list.ToArray()) l(evt);
		}

		public void AddEventListener(string eventType, EventListenerDelegate listener)
		{
			if (!listeners.ContainsKey(eventType)) listeners[eventType] = new List<EventListenerDelegate>();
			listeners[eventType].Add(listener);
		}

		public void RemoveAllEventListeners() { listeners.Clear(); }
	}
}

namespace Sfs2X.Core
{
	public delegate void EventListenerDelegate(BaseEvent evt);

	public class BaseEvent
	{
		public string Type { get; }
		public Dictionary<string, object> Params { get; }
		public BaseEvent(string type, Dictionary<string, object> args) { Type = type; Params = args; }
	}

	public static class SFSEvent
	{
		public const string CONNECTION = "connection", CONNECTION_LOST = "connectionLost", LOGIN = "login", LOGIN_ERROR = "loginError",
			ROOM_JOIN = "roomJoin", ROOM_JOIN_ERROR = "roomJoinError", USER_ENTER_ROOM = "userEnterRoom", USER_EXIT_ROOM = "userExitRoom",
			OBJECT_MESSAGE = "objectMessage", EXTENSION_RESPONSE = "extensionResponse";
	}
}

namespace Sfs2X.Requests
{
	public interface IRequest { JsonObject ToJson(); }

	/// <summary>
	/// Carries only the user name, while the real LoginRequest can also send a password, a zone
	/// name and a parameter object.
	/// </summary>
	public class LoginRequest : IRequest
	{
		readonly string userName;
		public LoginRequest(string userName) { this.userName = userName; }
		public JsonObject ToJson() { return new JsonObject { ["op"] = "login", ["name"] = userName }; }
	}

	public class JoinRoomRequest : IRequest
	{
		readonly string roomName;
		public JoinRoomRequest(string roomName) { this.roomName = roomName; }
		public JsonObject ToJson() { return new JsonObject { ["op"] = "join", ["room"] = roomName }; }
	}

	public class ObjectMessageRequest : IRequest
	{
		readonly ISFSObject obj;
		public ObjectMessageRequest(ISFSObject obj) { this.obj = obj; }
		public JsonObject ToJson() { return new JsonObject { ["op"] = "msg", ["message"] = obj.ToJson() }; }
	}

	public class ExtensionRequest : IRequest
	{
		readonly string cmd;
		readonly ISFSObject obj;
		public ExtensionRequest(string cmd, ISFSObject obj) { this.cmd = cmd; this.obj = obj; }
		public JsonObject ToJson() { return new JsonObject { ["op"] = "ext", ["cmd"] = cmd, ["params"] = obj.ToJson() }; }
	}
}

namespace Sfs2X.Entities
{
	/// <summary>
	/// A User here holds only its name, and each event builds a new one. The real API keeps one
	/// User per user, with an id and variables, in its user manager.
	/// </summary>
	public class User
	{
		public string Name { get; }
		public User(string name) { Name = name; }
	}
}

namespace Sfs2X.Util
{
	public class ConfigData
	{
		public string Host = string.Empty;
		public int Port;
	}
}

namespace Sfs2X.Exceptions
{
	public class SFSError : Exception
	{
		public SFSError(string message) : base(message) { }
	}
}

namespace Sfs2X.Logging
{
	public enum LogLevel { DEBUG, INFO, WARN, ERROR }
}
