// Test helpers: one client's scene (built by the start's own code) against the server stand-in on a free
// loopback port, and bare SmartFox clients that play the other side of the conversation.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Sfs2X;
using Sfs2X.Core;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Requests;
using Sfs2X.Util;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// A SmartFox client with no scene, used as the other party: it logs in under its name, joins a
/// room and keeps each object message it gets, together with its sender.
/// </summary>
public class Bare
{
	public readonly SmartFox Sfs = new SmartFox();
	public readonly List<(string sender, ISFSObject msg)> Got = new List<(string, ISFSObject)>();
	public bool Joined;

	public Bare(Harness h, string name, string room = "Laura")
	{
		// Added first so that Harness.Frame pumps this client's ProcessEvents during the Until
		// below, which drives the connect, login and join chain.
		h.Bares.Add(this);
		Sfs.AddEventListener(SFSEvent.CONNECTION, e => Sfs.Send(new LoginRequest(name)));
		Sfs.AddEventListener(SFSEvent.LOGIN, e => Sfs.Send(new JoinRoomRequest(room)));
		Sfs.AddEventListener(SFSEvent.ROOM_JOIN, e => Joined = true);
		Sfs.AddEventListener(SFSEvent.OBJECT_MESSAGE, e => Got.Add((((User)e.Params["sender"]).Name, (ISFSObject)e.Params["message"])));
		Sfs.Connect(new ConfigData { Host = "127.0.0.1", Port = h.Server.Port });
		h.Until(() => Joined, name + " joins");
	}

	/// <summary>
	/// The latest message carrying that RPC, or null if none has come.
	/// </summary>
	public ISFSObject Rpc(string rpc) { return Got.Select(g => g.msg).LastOrDefault(m => m.ContainsKey("RPC") && m.GetUtfString("RPC") == rpc); }

	public void SendPosition(string toy, float x, float z, string parent = "_ActiveToys")
	{
		var o = new SFSObject();
		o.PutUtfString("position", "1");
		o.PutUtfString("name", toy);
		foreach (var (k, v) in new[] { ("x", x), ("y", 0f), ("z", z), ("rot-x", 0f), ("rot-y", 0f), ("rot-z", 0f) }) o.PutFloat(k, v);
		o.PutUtfString("parent", parent);
		Sfs.Send(new ObjectMessageRequest(o));
	}

	public void Send(string rpc, params object[] args)
	{
		var o = new SFSObject();
		o.PutUtfString("RPC", rpc);
		for (int i = 0; i < args.Length; i++)
		{
			// One argument goes under "param" and several go under "param1", "param2" and so on;
			// e.g. Send("SetLabel", "lego1", "Oculta", false) gives two strings and a bool param3.
			// Any argument that is neither bool nor string fails the string cast.
			string key = args.Length == 1 ? "param" : "param" + (i + 1);
			if (args[i] is bool b) o.PutBool(key, b); else o.PutUtfString(key, (string)args[i]);
		}
		Sfs.Send(new ObjectMessageRequest(o));
	}
}

public class Harness : IDisposable
{
	public readonly SfsServer.Server Server;
	public readonly Scene Scene;
	public readonly List<Bare> Bares = new List<Bare>();
	/// <summary>
	/// A unique temporary folder per harness for the accounts file and the host's data, removed in
	/// Dispose.
	/// </summary>
	public readonly string Data = Path.Combine(Path.GetTempPath(), "constelacion-" + Guid.NewGuid());

	public Harness(bool facilitator = true, Action<Scene> setup = null)
	{
		Directory.CreateDirectory(Data);
		// Two accounts, each a name and a clave separated by a tab.
		File.WriteAllText(Path.Combine(Data, "accounts.txt"), "Laura\tluna\nPedro\tsol\n");
		Server = new SfsServer.Server(Path.Combine(Data, "accounts.txt"));
		Server.Start(0);
		Host.Clear(Data);
		Scene = Scene.Build(facilitator, "127.0.0.1", Server.Port);
		setup?.Invoke(Scene);
		// Two frames let the scene's start code run before a test acts.
		Frame(2);
	}

	public GameManager GM { get { return Scene.netcode.GetComponent<GameManager>(); } }
	public ConnectionGUI Con { get { return Scene.netcode.GetComponent<ConnectionGUI>(); } }
	public string Message { get { return Scene.mainCamera.GetComponent<Message>().Str; } }
	public GameObject Toy(string name) { return GM.FindToy(name); }

	public void Frame(int n = 1, float dt = 0.02f)
	{
		for (int i = 0; i < n; i++)
		{
			// Each step pumps the bare clients' events, then advances the host by dt seconds.
			foreach (Bare b in Bares) b.Sfs.ProcessEvents();
			Host.Frame(dt);
		}
	}

	public void Until(Func<bool> done, string what)
	{
		// Waits at most five seconds of real time; the short sleep gives network threads time to
		// deliver.
		var end = DateTime.Now.AddSeconds(5);
		while (!done())
		{
			Assert.True(DateTime.Now < end, "timed out waiting: " + what);
			Frame();
			Thread.Sleep(2);
		}
	}

	public bool Shows(string text) { return Host.Screen.Any(i => (i.text ?? string.Empty).Contains(text)); }
	/// <summary>
	/// Two frames after a click let the handlers run and their messages go out.
	/// </summary>
	public void Click(string control) { Host.Click(control); Frame(2); }
	public void Type(string field, string text) { Click(field); Host.Type(text); Frame(); }

	public void Login(string name = "Laura", string clave = "luna")
	{
		Type("inputName", name);
		Type("inputClave", clave);
		Click("Entrar");
	}

	// Logs the facilitator in and starts a session with this button.
	public void StartSession(string button)
	{
		Login();
		Until(() => Shows(button), button);
		Click(button);
		Until(() => Con.isInRoom(), "room joined");
	}

	public void UserLogin(string name = "Ana", string room = "Laura")
	{
		Type("inputName", name);
		Type("inputSala", room);
		Click("Entrar");
		// Also ends on an error mentioning "Sala", so tests of a wrong room can go on.
		Until(() => Con.isInRoom() || Con.AuthMessage.Contains("Sala"), "user joined");
	}

	// A user's scene in Laura's room, with a bare client as the facilitator.
	public static Harness User(out Bare facilitator, string name = "Ana")
	{
		var h = new Harness(false);
		facilitator = new Bare(h, "Laura");
		h.UserLogin(name);
		return h;
	}

	// The facilitator's scene in a session of one bonus, with a bare client for each user.
	public static Harness Session(params string[] users)
	{
		var h = new Harness();
		// Laura gets two bonuses; two or more users take the two-bonus button, and otherwise the
		// one-bonus button is used.
		h.Server.Give("Laura", 2, 0, false);
		h.StartSession(users.Length > 1 ? "Usar 2 bonos" : "Usar 1 bonos");
		foreach (string u in users) new Bare(h, u);
		// Each user is listed as "name:" once its bare client has joined.
		h.Until(() => users.All(u => h.Shows(u + ":")), "users listed");
		return h;
	}

	public void Dispose()
	{
		foreach (Bare b in Bares) b.Sfs.Disconnect();
		Server.Stop();
		Directory.Delete(Data, true);
	}
}
