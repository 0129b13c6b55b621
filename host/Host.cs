// The console start that does the Unity host's part: it builds the scene in code, runs frames of
// 0.02 s through the engine stand-in, takes one command a line and prints one status line after each.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

public static class Host {
	public const float Step = 0.02f;
	public static GameObject Cnv;
	public static bool Over;

	static void Main(string[] args) {
		Build(args.Contains("--touch"));
		Console.WriteLine(Status());
		string line;
		while (!Over && (line = Console.ReadLine()) != null) {
			Run(line);
			if (!Over) Console.WriteLine(Status());
		}
	}

	static void Quit() => Over = true;

	/// <summary>The game's scene. On a phone (touch) Touch runs instead of PCI.</summary>
	public static void Build(bool touch) {
		Engine.Reset();
		Over = false;
		Application.quitting -= Quit;
		Application.quitting += Quit;
		var prefabs = new GameObject("prefabs");
		prefabs.SetActive(false);
		GameObject Prefab(string name) {
			var g = new GameObject(name);
			g.transform.parent = prefabs.transform;
			return g;
		}

		// Cnv goes first so that the input scripts update before the piece reads plr.mv.
		Cnv = new GameObject("Cnv");
		var tch = Cnv.AddComponent<Touch>();
		tch.enabled = touch;
		Cnv.AddComponent<PCI>().enabled = !touch;
		var ui = Cnv.AddComponent<UIc>();
		ui.tch = tch;
		ui.ad = Cnv.AddComponent<ads>();
		ui.shr = Cnv.AddComponent<NativeShare>();
		ui.Lang = Cnv.AddComponent<lang>();
		GameObject Panel(string name, GameObject parent, bool on) {
			var g = new GameObject(name);
			g.transform.parent = parent.transform;
			g.SetActive(on);
			return g;
		}
		Text Label(string name, GameObject parent, string text = "", bool on = true) {
			var t = Panel(name, parent, on).AddComponent<Text>();
			t.text = text;
			return t;
		}

		ui.updV = Panel("updV", Cnv, false);
		ui.start = Panel("start", Cnv, true);
		ui.start1 = Panel("start1", ui.start, true);
		ui.start2 = Panel("start2", ui.start, false);
		ui.rusf = Panel("rusf", ui.start1, false);
		ui.engf = Panel("engf", ui.start1, false);
		ui.game = Panel("game", Cnv, false);
		ui.tmp = Label("tmp", ui.game, "1");
		ui.thr = Label("thr", ui.game, "0");
		ui.ttm = Label("ttm", ui.game, "0");
		ui.ttime = Label("ttime", ui.game, "00:00");
		ui.pause = Panel("pause", Cnv, false);
		ui.bdead = Panel("bdead", Cnv, false);
		ui.bdt = Label("bdt", ui.bdead);
		ui.stp = Panel("stp", Cnv, false);
		ui.stp1 = Panel("stp1", ui.stp, false);
		ui.stp2 = Panel("stp2", ui.stp, false);
		Label("ncktp", ui.stp2);
		ui.hn = Label("hn", ui.stp2).gameObject;
		ui.nus = Label("nus", ui.stp2, "", false).gameObject;
		ui.dead = Panel("dead", Cnv, false);
		ui.tdm = Label("tdm", ui.dead);
		ui.tdo = Label("tdo", ui.dead);
		ui.tdt = Label("tdt", ui.dead);
		ui.itp = Label("itp", ui.dead);
		ui.ftp = Label("ftp", ui.dead);
		ui.Lang.lbl = new[] { Label("gStart", ui.start1), Label("sHelp", ui.start1), Label("gTop", ui.start1),
			Label("help", ui.start2), ui.hn.GetComponent<Text>(), ui.nus.GetComponent<Text>() };
		ui.Lang.ru = new[] { "Играть", "Помощь", "Рекорды", "Стань фигурой метки, когда сетка поднимется",
			"Введите ник", "Ник занят" };
		ui.Lang.en = new[] { "Play", "Help", "Top", "Be the marked tile's shape when the grid rises",
			"Enter a nickname", "Nickname taken" };

		var plr = new GameObject("plr");
		var p = plr.AddComponent<Plr>();
		plr.AddComponent<AudioSource>();
		p.plrs = Enumerable.Range(0, 4).Select(i => {
			var g = Prefab("shape" + i);
			g.AddComponent<Collider>();
			return g;
		}).ToArray();
		p.moveSpeed = 5;
		p.pos = 4;
		p.pus = true;
		ui.plr = p;

		var lvl = new GameObject("lvl");
		var l = lvl.AddComponent<LevelManager>();
		l.maps = Enumerable.Range(0, 4).Select(i => {
			var g = Prefab("tile" + i);
			g.AddComponent<Renderer>();
			return g;
		}).ToArray();
		l.TileMaterials = Enumerable.Range(0, 4).Select(i => new Material("tile" + i)).ToArray();
		GameObject Bonus(int type) {
			var g = Prefab("bonus" + type);
			g.AddComponent<Bonus>().type = type;
			g.AddComponent<Collider>();
			return g;
		}
		l.BonusPrefab1 = Bonus(1);
		l.BonusPrefab2 = Bonus(2);
		l.speed = l.ospeed = 3;
		l.IsPaused = true;
		ui.Lvl = l;

		// The first frame starts the scripts; the second takes the version check's answer.
		Frames(2);
	}

	/// <summary>Runs one command, then a frame, or the frames it asks for.</summary>
	public static void Run(string line) {
		var w = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
		if (w.Length == 0) return;
		var arg = w.Length > 1 ? w[1] : "";
		var n = arg.Split(' ').Select(a => float.TryParse(a, NumberStyles.Float, CultureInfo.InvariantCulture, out var f) ? f : 0).ToArray();
		switch (w[0]) {
			case "wait":
				Frames((int)Math.Round(n[0] / Step));
				return;
			case "axis":
				Input.SetAxis(arg.Split(' ')[0] + " axis", n.Last());
				break;
			case "tap":
				Finger(TouchPhase.Began, 0, 0);
				Finger(TouchPhase.Ended, 0, 0);
				return;
			case "swipe":
				Finger(TouchPhase.Began, 0, 0);
				Finger(TouchPhase.Moved, n[0], n[1]);
				Finger(TouchPhase.Ended, n[0], n[1]);
				return;
			case "click":
				Click(arg);
				break;
			case "type":
				Find("ncktp").GetComponent<Text>().text = arg;
				break;
			default:
				if (!Enum.TryParse<KeyCode>(w[0], out var key)) {
					Console.WriteLine("unknown command: " + w[0]);
					return;
				}
				Input.Press(key);
				break;
		}
		Frames(1);
	}

	static void Frames(int count) {
		for (int i = 0; i < count && !Over; i++) Engine.Frame(Step);
	}

	static void Finger(TouchPhase phase, float dx, float dy) {
		Input.SetTouch(phase, new Vector2(200 + dx, 200 + dy));
		Frames(1);
	}

	// As a button does: the public method NAME of the Cnv component that has it, with its one argument.
	static void Click(string arg) {
		var w = arg.Split(' ', 2);
		foreach (var c in Cnv.GetComponents<MonoBehaviour>()) {
			var m = c.GetType().GetMethod(w[0], BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
			if (m == null) continue;
			var ps = m.GetParameters();
			m.Invoke(c, ps.Length == 0 ? null : new[] { Convert.ChangeType(w.Length > 1 ? w[1] : "", ps[0].ParameterType, CultureInfo.InvariantCulture) });
			return;
		}
		Console.WriteLine("no button: " + w[0]);
	}

	/// <summary>An object under Cnv by name, shown or not.</summary>
	public static GameObject Find(string name) => Engine.Tree(Cnv).Skip(1).First(g => g.name == name);

	/// <summary>The objects showing under Cnv with their texts, then the piece's and the target's shape@cell.</summary>
	public static string Status() {
		var shown = Engine.Tree(Cnv).Skip(1).Where(g => g.activeInHierarchy)
			.Select(g => g.GetComponent<Text>() is Text t && t.text != "" ? g.name + ":" + t.text : g.name);
		var p = GameObject.Find("plr").GetComponent<Plr>();
		var l = GameObject.Find("lvl").GetComponent<LevelManager>();
		return string.Join(" ", shown) + $" | piece {p.obj}@{p.pos} target {l.TileType}@{l.tobp}";
	}
}
