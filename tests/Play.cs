using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Drives the host's own scene and commands. Each test has its own prefs file and is offline
/// (WWW_BASE at a loopback port where nothing listens) unless it starts the score server.</summary>
public abstract class Play {
	protected readonly StringWriter output = new StringWriter();

	protected Play() {
		Environment.SetEnvironmentVariable("PLAYERPREFS", Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json"));
		Environment.SetEnvironmentVariable("WWW_BASE", "http://127.0.0.1:1");
		Environment.SetEnvironmentVariable("LANG", "en_US.UTF-8");
		Console.SetOut(output);
	}

	protected static Plr plr => GameObject.Find("plr").GetComponent<Plr>();
	protected static LevelManager lvl => GameObject.Find("lvl").GetComponent<LevelManager>();
	protected static bool Shows(string name) => Host.Find(name).activeInHierarchy;
	protected static string Text(string name) => Host.Find(name).GetComponent<Text>().text;

	protected static void Run(params string[] lines) {
		foreach (var l in lines) Host.Run(l);
	}

	protected static void Until(Func<bool> done) {
		for (int i = 0; i < 3000 && !done(); i++) Host.Run("wait 0.02");
		Assert.True(done());
	}

	/// <summary>Turns the piece to the target's shape and moves it to the target's cell.</summary>
	protected static void Reach() {
		while (plr.obj != lvl.TileType) Run("Space");
		for (int i = 0; i < 4 && plr.pos != lvl.tobp; i++) {
			int rows = lvl.tobp / 3 - plr.pos / 3, cols = lvl.tobp % 3 - plr.pos % 3;
			Run(rows > 0 ? "S" : rows < 0 ? "W" : cols > 0 ? "A" : "D", "wait 0.4");
		}
	}

	/// <summary>Lets the rising grid arrive, matched or missed.</summary>
	protected static void Arrive(bool match) {
		var grid = Text("tmp");
		if (match) Reach();
		else if (plr.obj == lvl.TileType) Run("Space");
		Until(() => Text("tmp") != grid || lvl.dead);
	}

	/// <summary>Ends the run with a miss; the piece has no heart left.</summary>
	protected static void Die() {
		Arrive(false);
		Until(() => Shows("dead"));
	}
}
