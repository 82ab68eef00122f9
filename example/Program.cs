// The example: does Unity's part and no more. It builds the placeholder scenes, loads "lobby",
// runs frames at a fixed step in real time and does each line typed on the console as player
// input (see README). When the input ends, the game quits.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using UnityEngine;

public static class Program
{
	public static int Main(string[] args)
	{
		for (int i = 0; i + 1 < args.Length; i += 2)
		{
			if (args[i] == "--server") PhotonClient.ServerAddress = args[i + 1];
			else if (args[i] == "--prefs") PlayerPrefs.FilePath = args[i + 1];
		}

		BlockingCollection<string> lines = new BlockingCollection<string>();
		Thread reader = new Thread(() =>
		{
			string line;
			while ((line = Console.In.ReadLine()) != null) lines.Add(line);
			lines.CompleteAdding();
		});
		reader.IsBackground = true;
		reader.Start();

		Stopwatch clock = Stopwatch.StartNew();
		double next = 0;
		Action step = () =>
		{
			Engine.Step();
			next += Engine.frameStep;
			int ms = (int)((next - clock.Elapsed.TotalSeconds) * 1000);
			if (ms > 0) Thread.Sleep(ms);
		};

		Scenes.Boot();
		// the lobby and the chat set themselves up in the first two frames, before any input
		step();
		step();
		ConsoleInput input = new ConsoleInput(step);
		while (!Engine.QuitRequested)
		{
			string line;
			if (lines.TryTake(out line)) input.Do(line);
			else if (lines.IsCompleted) Application.Quit();
			else step();
		}
		PhotonClient.Instance.Disconnect();
		return 0;
	}
}
