/*
 * Tests the online features by driving the host's scene against a local score server: end-screen
 * places, naming a top score, rewarded second chance, language choice, update prompt, links and
 * sharing. Serve starts the server, points WWW_BASE at it, optionally seeds scores, and only then
 * rebuilds the host. The server is the state shared between a test and Dispose, which stops it
 * after each test.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using Xunit;

public class OnlineTests : Play, IDisposable {
	ScoreServer server;

	/// <summary>Starts the score server on a free loopback port and points WWW at it.</summary>
	void Serve(int version = 1, int better = 0) {
		// Binding to port 0 lets the system choose a free loopback port; the listener is stopped
		// so the score server can bind that port.
		var free = new TcpListener(IPAddress.Loopback, 0);
		free.Start();
		var port = ((IPEndPoint)free.LocalEndpoint).Port;
		free.Stop();
		server = new ScoreServer(port, version);
		Environment.SetEnvironmentVariable("WWW_BASE", "http://127.0.0.1:" + port);
		// Each pass posts a score of 1000, so with better: 10 the test's run of 90 lands in place
		// 11.
		for (int i = 0; i < better; i++) {
			var f = new WWWForm();
			f.AddField("b", 1000);
			Assert.Null(new WWW("https://score.example/t/a", f).error);
		}
		// The host is rebuilt last, after WWW_BASE and any seeded scores are in place.
		Host.Build(false);
	}

	public void Dispose() => server?.Stop();

	[Fact]
	public void EndScreenShowsTheRunAndThePlaces() {
		Serve(better: 10);
		Run("click gStart");
		Die();
		Assert.Equal(("1", "90", "00:05", "11", "11"), (Text("tdm"), Text("tdo"), Text("tdt"), Text("itp"), Text("ftp")));
		// With the server gone, the next run still shows its score of 90, but both places fall
		// back to "-".
		server.Stop();
		Run("click oDead");
		Die();
		Assert.Equal(("90", "-", "-"), (Text("tdo"), Text("itp"), Text("ftp")));
	}

	[Fact]
	public void NameATopScore() {
		Serve();
		Run("click gStart");
		Arrive(false);
		Until(() => Shows("stp2"));
		Assert.True(Shows("hn") && !Shows("dead"));
		Run("type ann", "click gst2");
		Assert.True(Shows("dead") && !Shows("stp"));
		Assert.Equal("1", Text("ftp"));
		var key = PlayerPrefs.GetString("h");
		Assert.NotEqual("", key);
		Run("click oDead");
		Die();
		Assert.Equal(key, PlayerPrefs.GetString("h"));

		// With the stored key removed, reusing the name ann shows nus instead of finishing, and a
		// second name yields a different key.
		PlayerPrefs.DeleteKey("h");
		Run("click oDead");
		Arrive(false);
		Until(() => Shows("stp2"));
		Run("type ann", "click gst2");
		Assert.True(Shows("nus") && !Shows("hn") && !Shows("dead"));
		Run("type bob", "click gst2");
		Assert.True(Shows("dead"));
		Assert.NotEqual(key, PlayerPrefs.GetString("h"));

		// A key that the server does not know is cleared to an empty string when the next run
		// ends.
		PlayerPrefs.SetString("h", "unknown");
		Run("click oDead");
		Die();
		Assert.Equal("", PlayerPrefs.GetString("h"));
	}

	[Fact]
	public void SecondChanceOrSubmit() {
		Serve(better: 10);
		Run("click gStart");
		Die();
		Run("click shRe");
		Assert.Contains("ad rewardedVideo", output.ToString());
		Assert.True(Shows("game") && !lvl.dead && !plr.dead);
		Assert.Equal("2", Text("tmp"));
		Run("click Cshr");
		Assert.Equal(("12", "11"), (Text("itp"), Text("ftp")));
	}

	[Fact]
	public void LanguageFromTheSystemThenKept() {
		Environment.SetEnvironmentVariable("LANG", "ru_RU.UTF-8");
		Host.Build(false);
		Assert.Equal("Играть", Text("gStart"));
		Assert.True(Shows("engf") && !Shows("rusf"));
		Run("click sLng 1");
		Assert.Equal("Play", Text("gStart"));
		Assert.True(Shows("rusf") && !Shows("engf"));
		// The choice is written to the prefs file, so the rebuild below keeps English even though
		// LANG is still Russian.
		Assert.Contains("\"lng\":\"en\"", File.ReadAllText(Environment.GetEnvironmentVariable("PLAYERPREFS")));
		Host.Build(false);
		Assert.Equal("Play", Text("gStart"));
		Run("click sLng 0");
		Assert.Equal("Играть", Text("gStart"));
	}

	[Fact]
	public void UpdatePanelWhenTheServerHasAnotherVersion() {
		Serve(2);
		Assert.True(Shows("updV"));
		Run("click gDw");
		Assert.False(Shows("updV"));
		Assert.Contains("open https://valtarix.example/", output.ToString());
		Host.Build(false);
		Run("click clV");
		Assert.False(Shows("updV"));
		// A fresh server reporting version 1 leaves the update panel hidden.
		server.Stop();
		Serve(1);
		Assert.False(Shows("updV"));
	}

	[Fact]
	public void OpenLinks() {
		Host.Build(false);
		Run("click gTop", "click OpenU https://example.org/x");
		Assert.Contains("open https://valtarix.example/", output.ToString());
		Assert.Contains("open https://example.org/x", output.ToString());
	}

	[Fact]
	public void ShareTheScore() {
		Host.Build(false);
		Run("click gStart");
		Die();
		Run("click Share");
		Assert.Contains("share 90", output.ToString());
	}
}
