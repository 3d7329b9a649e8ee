// The start: plays Unity's part for one client. Builds the scene, runs frames in real time and turns
// standard input into the host's input, one command a line:
//   click <text or control name> | type <text> | enter | toy <name> | axis <name> <value> | wait <seconds> | screen | quit
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using UnityEngine;

public static class Program
{
	// Example facilitator|user <server host> <server port> <data folder>
	public static void Main(string[] args)
	{
		Host.Clear(args[3]);
		Scene scene = Scene.Build(args[0] == "facilitator", args[1], int.Parse(args[2]));
		var lines = new BlockingCollection<string>();
		new Thread(() =>
		{
			string line;
			while ((line = Console.ReadLine()) != null) lines.Add(line);
			lines.Add("quit");
		}) { IsBackground = true }.Start();

		var clock = Stopwatch.StartNew();
		double last = -0.016, waitUntil = 0;
		while (true)
		{
			double now = clock.Elapsed.TotalSeconds;
			if (now >= waitUntil && Host.PendingInput == 0 && lines.TryTake(out string command))
			{
				string[] w = command.Trim().Split(' ', 2);
				string arg = w.Length > 1 ? w[1] : string.Empty;
				switch (w[0])
				{
					case "click": Host.Click(arg); break;
					case "type": Host.Type(arg); break;
					case "enter": Host.Enter(); break;
					case "toy": Host.ClickObject(arg); break;
					case "axis":
						string[] a = arg.Split(' ');
						Host.SetAxis(string.Join(" ", a, 0, a.Length - 1), float.Parse(a[a.Length - 1], CultureInfo.InvariantCulture));
						break;
					case "wait": waitUntil = now + double.Parse(arg, CultureInfo.InvariantCulture); break;
					case "screen": Console.Write(scene.Print()); Console.WriteLine("--"); break;
					case "quit": Host.Quit(); return;
					default: Console.WriteLine("? " + command); break;
				}
			}
			Host.Frame((float)(now - last));
			last = now;
			Thread.Sleep(Application.targetFrameRate > 0 ? 1000 / Application.targetFrameRate : 15);
		}
	}
}
