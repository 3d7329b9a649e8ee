// Replacement for the SmartFoxServer 2X client's socket layer: one JSON object a line over TCP.
using System;
using System.IO;
using System.Net.Sockets;
using System.Text.Json.Nodes;
using System.Threading;

namespace Sfs2X.Core.Sockets
{
	/// <summary>
	/// Each message is one text line here, where the real SmartFoxServer client exchanges binary
	/// packets.
	/// </summary>
	public class LineSocket
	{
		readonly Action<JsonObject> received;
		readonly Action<string> lost;
		TcpClient tcp;
		StreamWriter writer;
		int closed;

		public LineSocket(Action<JsonObject> received, Action<string> lost)
		{
			this.received = received;
			this.lost = lost;
		}

		public bool Connected { get { return writer != null && closed == 0; } }

		public static void Serve(TcpClient client, Action<JsonObject> received, Action done)
		{
			new Thread(() =>
			{
				try
				{
					var reader = new StreamReader(client.GetStream());
					string line;
					while ((line = reader.ReadLine()) != null) received((JsonObject)JsonNode.Parse(line));
				}
				catch (Exception) { }
				done();
			}) { IsBackground = true }.Start();
		}

		public void Connect(string host, int port, Action<bool> result)
		{
			new Thread(() =>
			{
				try
				{
					tcp = new TcpClient();
					tcp.Connect(host, port);
					writer = new StreamWriter(tcp.GetStream()) { AutoFlush = true };
				}
				catch (Exception) { result(false); return; }
				result(true);
				Serve(tcp, received, () => Close("unknown"));
			}) { IsBackground = true }.Start();
		}

		public void Send(JsonObject obj)
		{
			lock (this) writer.WriteLine(obj.ToJsonString());
		}

		public void Close(string reason)
		{
			if (Interlocked.Exchange(ref closed, 1) != 0) return;
			tcp?.Close();
			lost(reason);
		}
	}
}
