// Stand-in for the SmartFoxServer 2X server and the program's server extension (a game's server with billing
// and sign-in: not rebuilt). Logs users in by name, one room per therapist account, routes object messages to
// the others in the room and answers the extension commands open, use, close and enter.
// Billing answers unpaid: an account has no bonus, mini bonus or flat rate until a test's own call to Give.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.Json.Nodes;
using System.Threading;
using Sfs2X.Core.Sockets;
using Sfs2X.Entities.Data;

namespace SfsServer
{
	public class Server
	{
		class Account { public string Clave; public int Bonus, MiniBonus; public bool FlatRate; }
		class Client { public TcpClient Tcp; public StreamWriter Writer; public string Name, Room; }

		readonly Dictionary<string, Account> accounts = new Dictionary<string, Account>();
		readonly List<Client> clients = new List<Client>();
		// The close and enter notices, as the server's extension records them.
		public readonly List<(string cmd, SFSObject data)> Records = new List<(string, SFSObject)>();
		TcpListener listener;
		int sessions;
		public int Port { get; private set; }

		// Each line of the file: a therapist's name and his clave, separated by a tab.
		public Server(string accountsFile)
		{
			foreach (string[] f in File.ReadAllLines(accountsFile).Select(l => l.Split('\t')).Where(f => f.Length == 2))
				accounts[f[0]] = new Account { Clave = f[1] };
		}

		public void Give(string terapeuta, int bonus, int miniBonus, bool flatRate)
		{
			lock (this) { Account a = accounts[terapeuta]; a.Bonus += bonus; a.MiniBonus += miniBonus; a.FlatRate |= flatRate; }
		}

		public void Start(int port)
		{
			listener = new TcpListener(IPAddress.Loopback, port);
			listener.Start();
			Port = ((IPEndPoint)listener.LocalEndpoint).Port;
			new Thread(() =>
			{
				try
				{
					while (true)
					{
						var c = new Client { Tcp = listener.AcceptTcpClient() };
						c.Writer = new StreamWriter(c.Tcp.GetStream()) { AutoFlush = true };
						lock (this) clients.Add(c);
						LineSocket.Serve(c.Tcp, line => { lock (this) Handle(c, line); }, () => { lock (this) Leave(c, true); });
					}
				}
				catch (Exception) { }
			}) { IsBackground = true }.Start();
		}

		public void Stop()
		{
			listener.Stop();
			lock (this) foreach (Client c in clients.ToList()) c.Tcp.Close();
		}

		static void Send(Client c, JsonObject o) { try { c.Writer.WriteLine(o.ToJsonString()); } catch (Exception) { } }

		void ToRoom(Client from, JsonObject o)
		{
			foreach (Client c in clients.Where(c => c != from && c.Room != null && c.Room == from.Room)) Send(c, (JsonObject)o.DeepClone());
		}

		void Leave(Client c, bool gone)
		{
			if (c.Room != null) ToRoom(c, new JsonObject { ["ev"] = "userExitRoom", ["user"] = c.Name });
			c.Room = null;
			if (gone) clients.Remove(c);
		}

		void Handle(Client c, JsonObject o)
		{
			switch ((string)o["op"])
			{
				case "login":
					string name = (string)o["name"];
					if (string.IsNullOrEmpty(name) || clients.Any(u => u.Name == name))
						Send(c, new JsonObject { ["ev"] = "loginError", ["errorMessage"] = "User name " + name + " is already logged in or empty" });
					else
					{
						c.Name = name;
						Send(c, new JsonObject { ["ev"] = "login", ["user"] = name });
					}
					break;
				case "join":
					string room = (string)o["room"];
					if (c.Name == null || room == null || !accounts.ContainsKey(room))
					{
						Send(c, new JsonObject { ["ev"] = "roomJoinError", ["errorMessage"] = "Room " + room + " does not exist" });
						break;
					}
					Leave(c, false);
					c.Room = room;
					Send(c, new JsonObject { ["ev"] = "roomJoin", ["room"] = room });
					ToRoom(c, new JsonObject { ["ev"] = "userEnterRoom", ["user"] = c.Name });
					break;
				case "msg":
					ToRoom(c, new JsonObject { ["ev"] = "objectMessage", ["sender"] = c.Name, ["message"] = o["message"].DeepClone() });
					break;
				case "ext":
					string cmd = (string)o["cmd"];
					SFSObject data = SFSObject.FromJson((JsonObject)o["params"]);
					var res = new SFSObject();
					res.PutUtfString("res", Extension(cmd, data));
					Send(c, new JsonObject { ["ev"] = "extensionResponse", ["cmd"] = cmd, ["params"] = res.ToJson() });
					break;
			}
		}

		string Extension(string cmd, SFSObject data)
		{
			accounts.TryGetValue(data.GetUtfString("terapeuta") ?? string.Empty, out Account a);
			switch (cmd)
			{
				case "open":
					if (a == null) return "0";
					return a.Bonus + "," + a.MiniBonus + "," + new Random().Next(100000, 999999) + "," + (a.FlatRate ? "TP" : "NO") + "," + (data.GetUtfString("clave") == a.Clave ? "1" : "0");
				case "use":
					int bonus = data.GetInt("bonus");
					if (a == null) return "0";
					if (bonus == 0 && a.MiniBonus > 0) a.MiniBonus--;
					else if (bonus >= 1 && bonus <= 5 && a.Bonus >= bonus) a.Bonus -= bonus;
					else if (!(bonus == 99 && a.FlatRate)) return "0";
					return "S" + (++sessions) + "-" + new Random().Next(1000, 9999);
				default:
					Records.Add((cmd, data));
					return "1";
			}
		}

		// SfsServer <port> <accounts file>
		public static void Main(string[] args)
		{
			var server = new Server(args[1]);
			server.Start(int.Parse(args[0]));
			Console.Error.WriteLine("SfsServer listening on 127.0.0.1:" + server.Port);
			Thread.Sleep(Timeout.Infinite);
		}
	}
}
