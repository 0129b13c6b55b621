// Stand-in for the game's score and version server: not the real one. It listens on 127.0.0.1, keeps
// what it is sent in memory while it runs and does not check the signature fields.
// Start: dotnet run --project stubs/server -- PORT [VERSION]   (VERSION is 1 unless given)
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Threading;

public class ScoreServer {
	class Record {
		public string key, name;
		public double score;
	}

	readonly List<Record> records = new List<Record>();
	readonly Dictionary<string, string> players = new Dictionary<string, string>(); // player key -> nickname
	readonly HttpListener listener = new HttpListener();
	readonly int version;

	public ScoreServer(int port, int version) {
		this.version = version;
		listener.Prefixes.Add($"http://127.0.0.1:{port}/");
		listener.Start();
		new Thread(Serve) { IsBackground = true }.Start();
	}

	public void Stop() => listener.Close();

	void Serve() {
		while (listener.IsListening) {
			HttpListenerContext c;
			try { c = listener.GetContext(); } catch (Exception) { return; }
			var body = new StreamReader(c.Request.InputStream).ReadToEnd();
			var form = body.Split('&', StringSplitOptions.RemoveEmptyEntries).Select(f => f.Split('=', 2))
				.ToDictionary(f => WebUtility.UrlDecode(f[0]), f => WebUtility.UrlDecode(f.Length > 1 ? f[1] : ""));
			string answer;
			lock (records) answer = Answer(c.Request.Url.AbsolutePath, form);
			c.Response.StatusCode = answer == null ? 404 : 200;
			var bytes = Encoding.UTF8.GetBytes(answer ?? "");
			c.Response.OutputStream.Write(bytes);
			c.Response.Close();
		}
	}

	string Answer(string path, Dictionary<string, string> form) {
		switch (path) {
			case "/v/sr3d.txt":
				return version.ToString();
			case "/t/a": {
				// a grids, b score, c time, d signature
				var r = new Record { key = Guid.NewGuid().ToString("N"), score = double.Parse(form["b"]) };
				records.Add(r);
				int place = Place(r);
				return place <= 10 ? Json(new { s = 1, h = r.key }) : Json(new { s = 2, o = place, m = records.Count });
			}
			case "/t/b": {
				// a nickname or h player key, b record key, c signature
				string name;
				bool known = form.TryGetValue("h", out var h);
				if (known) {
					if (!players.TryGetValue(h, out name)) return Json(new { s = 0, e = "er4" });
				} else {
					name = form.GetValueOrDefault("a", "");
					if (name == "" || players.ContainsValue(name)) return Json(new { s = 2 });
				}
				var rec = records.Find(x => x.key == form.GetValueOrDefault("b"));
				if (rec == null) return Json(new { s = 0, e = "er1" });
				if (!known) players[h = Guid.NewGuid().ToString("N")] = name;
				rec.name = name;
				return Json(new { s = 1, o = Place(rec), h });
			}
		}
		return null;
	}

	int Place(Record r) => 1 + records.Count(x => x.score > r.score);

	static string Json(object o) => JsonSerializer.Serialize(o);

	static void Main(string[] args) {
		new ScoreServer(int.Parse(args[0]), args.Length > 1 ? int.Parse(args[1]) : 1);
		Console.WriteLine("score server on http://127.0.0.1:" + args[0]);
		Thread.Sleep(Timeout.Infinite);
	}
}
