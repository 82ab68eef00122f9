// One fresh game for a test: the engine stand-in reset, the example's scenes booted as the
// example boots them, and the player's input given as console lines through the example's own
// ConsoleInput, one frame at a time without real-time pacing.
using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class World : IDisposable
{
	public readonly string prefs;
	readonly ConsoleInput input = new ConsoleInput(Engine.Step);

	public World() : this(Path.GetTempFileName()) { }

	/// <summary>Boots with the given PlayerPrefs file, as a new start of the game would.</summary>
	public World(string prefsFile)
	{
		prefs = prefsFile;
		Restart();
	}

	/// <summary>Quits and starts the game again on the same PlayerPrefs file.</summary>
	public void Restart()
	{
		Engine.Reset();
		Engine.Echo = false;
		typeof(Game).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		PlayerPrefs.FilePath = prefs;
		Scenes.Boot();
		Engine.Step();
		Engine.Step();
	}

	public void Do(params string[] lines)
	{
		foreach (string line in lines) input.Do(line);
	}

	public T Get<T>(string name) { return Engine.Find(name).GetComponent<T>(); }
	public Lobby lobby { get { return Get<Lobby>("GUI"); } }
	public string Popup { get { UIPanel p = lobby.popupManager.CurrentPanel; return p != null ? p.name : null; } }
	public string Text(string name) { return Get<SpriteText>(name).Text; }
	public bool Printed(string text) { return Engine.Transcript.Exists(l => l.Contains(text)); }

	/// <summary>Runs frames until the condition holds, failing after the given game seconds.</summary>
	public void Until(Func<bool> condition, float seconds = 10f)
	{
		for (float t = 0; !condition(); t += Engine.frameStep)
		{
			Assert.True(t < seconds, "timed out");
			Engine.Step();
		}
	}

	public void Dispose()
	{
		Engine.Reset();
		File.Delete(prefs);
	}
}
