/*
 * Drives the game with Host commands as a player would, and checks the menus, movement, shape
 * cycling, boost, slow time, bonuses, grid judging, pausing and the end screen. The constructor
 * builds a keyboard scene. Some tests rebuild it for touch, or to start again from the menu.
 * Assertions read state straight from plr and lvl, and read labels under Cnv by name.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

public class GameTests : Play {
	/// <summary>
	/// xUnit makes a new instance for every test, so each test starts from a fresh scene with PCI
	/// enabled and Touch disabled.
	/// </summary>
	public GameTests() => Host.Build(false);

	/// <summary>
	/// GameObject.Find gives null while mp is hidden, so this throws unless a grid is showing; a
	/// rising y is how tests tell the run is moving.
	/// </summary>
	static Vector3 Grid => GameObject.Find("mp").transform.position;

	static void AtMenu() {
		Assert.True(Shows("start") && !Shows("game") && !Shows("pause") && !Shows("dead"));
		Assert.True(plr.pus && lvl.IsPaused && !lvl.dead);
		Assert.Equal("1", Text("tmp"));
	}

	static void InRun() {
		Assert.True(Shows("game") && !Shows("start") && !Shows("dead") && !Shows("pause"));
		Assert.False(plr.pus || lvl.IsPaused || lvl.dead);
	}

	[Fact]
	public void StartFromTheMenuAndClearTheFirstGrid() {
		Run("click gStart");
		InRun();
		Arrive(true);
		Assert.Equal("2", Text("tmp"));
		var y = Grid.y;
		Run("wait 1");
		Assert.True(Grid.y > y);

		// A second scene starts a run with the pad's button 0 instead of a click, and the piece
		// must begin at shape 0.
		Host.Build(false);
		Run("Joystick1Button0");
		InRun();
		Assert.Equal(0, plr.obj);
	}

	[Fact]
	public void KeysAndStickMoveOneCellAPress() {
		Run("click gStart");
		plr.sMp(4);
		// Each pair is an input and the cell it must leave the piece on. W or up is -3, S or down
		// +3, A or left +1, D or right -1. So from 4, W gives 1 and A gives 5, and axis Y -1 gives
		// 7 the same way S would.
		foreach (var (input, cell) in new[] { ("W", 1), ("DownArrow", 4), ("A", 5), ("RightArrow", 4), ("UpArrow", 1),
			("S", 4), ("LeftArrow", 5), ("D", 4), ("axis Y -1", 7), ("axis Y 0", 7), ("axis X 1", 6), ("axis X 0", 6) }) {
			Run(input);
			Assert.Equal(cell, plr.pos);
			Run("wait 0.4");
		}
		// While paused, S leaves the piece on 6.
		Run("Escape", "S");
		Assert.Equal(6, plr.pos);
	}

	[Fact]
	public void MovementRules() {
		Run("click gStart");
		lvl.IsPaused = true; // the grid stays put
		// Plr's cells for each grid size: mpt 1 none, 2 the middle row, 3 cells 0..5, 4 all nine.
		var cells = new[] { null, new[] { 4 }, new[] { 3, 4, 5 }, Enumerable.Range(0, 6).ToArray(), Enumerable.Range(0, 9).ToArray() };
		for (int mpt = 1; mpt <= 4; mpt++)
			foreach (var from in cells[mpt])
				foreach (var (key, step) in new[] { ("W", -3), ("S", 3), ("A", 1), ("D", -1) }) {
					plr.sMp(mpt);
					plr.pos = from;
					Run("wait 0.7", key);
					int to = from + step;
					// Only grids above size 1 allow a move, only onto a listed cell, and A or D
					// only within a row of three. For example, with mpt 3 and D from 3, cell 2 is
					// listed, but 2/3 is row 0 while 3/3 is row 1, so the piece stays on 3.
					bool moves = mpt > 1 && cells[mpt].Contains(to) && (Math.Abs(step) == 3 || to / 3 == from / 3);
					Assert.Equal(moves ? to : from, plr.pos);
				}
		// PCI with both axes set: the larger wins and a tie goes horizontal.
		foreach (var (x, y, cell) in new[] { (0.5f, -0.5f, 3), (0.3f, -0.6f, 7), (-0.7f, 0.2f, 5) }) {
			// From 4: the 0.5 and -0.5 tie goes horizontal and positive X gives 3. Then -0.6
			// outweighs 0.3, so Y moves down to 7. Then -0.7 outweighs 0.2, so X moves left to 5.
			plr.pos = 4;
			Run("wait 0.7");
			// X is set without running a frame, so the one frame after the axis command sees both
			// axes together.
			Input.SetAxis("X axis", x);
			Run($"axis Y {y}");
			Assert.Equal(cell, plr.pos);
			// Axes hold their value, so both are zeroed before the next case's wait.
			Input.SetAxis("X axis", 0);
			Input.SetAxis("Y axis", 0);
		}
	}

	[Fact]
	public void SwipeTapAndBoostOnAPhone() {
		Host.Build(true);
		Run("click gStart");
		plr.sMp(4);
		Run("swipe 30 0");
		Assert.Equal(3, plr.pos);
		// A 9-unit vertical swipe moves nothing while a 12-unit one moves the piece down a row,
		// from 3 to 6.
		Run("wait 0.4", "swipe 0 -9");
		Assert.Equal(3, plr.pos);
		Run("wait 0.4", "swipe 0 -12");
		Assert.Equal(6, plr.pos);
		var shape = plr.obj;
		Run("tap");
		Assert.Equal((shape + 1) % 4, plr.obj);
		// After the Shft button the speed is 40, and the tap no longer changes the shape.
		Run("click Shft", "tap");
		Assert.Equal(40, lvl.speed);
		Assert.Equal((shape + 1) % 4, plr.obj);
	}

	[Fact]
	public void ShapeCycles() {
		Run("click gStart");
		// Space and the pad's button 0 both step the shape, wrapping from 3 back to 0.
		foreach (var (key, shape) in new[] { ("Space", 1), ("Space", 2), ("Joystick1Button0", 3), ("Space", 0) }) {
			Run(key);
			Assert.Equal(shape, plr.obj);
		}
		// While paused, Space leaves the shape at 0.
		Run("Escape", "Space");
		Assert.Equal(0, plr.obj);
	}

	[Fact]
	public void BoostKeys() {
		Run("click gStart");
		foreach (var key in new[] { "LeftShift", "RightShift", "Joystick1Button1" }) {
			lvl.speed = 3;
			Run(key);
			Assert.Equal(40, lvl.speed);
		}
		Arrive(true);
		Assert.Equal(3, lvl.speed);
	}

	[Fact]
	public void BoostAndSlowTimeTogether() {
		Run("click gStart");
		Reach();
		Run("LeftShift", "LeftShift");
		Arrive(true);
		Assert.Equal(3, lvl.speed);
		Reach();
		Run("LeftShift");
		// Slow time halves the speed: a boost of 40 reads 20, and after the grid resolves the base
		// 3 reads 1.5.
		lvl.timef();
		Assert.Equal(20, lvl.speed);
		Arrive(true);
		Assert.Equal(1.5f, lvl.speed);
		Reach();
		Run("LeftShift");
		Arrive(true);
		Assert.Equal(1.5f, lvl.speed);
		Until(() => !lvl.time);
		Assert.Equal(3, lvl.speed);
		// Slow time runs out during a boost: the boost holds until its grid resolves.
		Arrive(true);
		Run("wait 2");
		lvl.timef();
		Arrive(true);
		Reach();
		Until(() => Text("ttm") == "1");
		Run("wait 0.9", "LeftShift");
		Until(() => !lvl.time);
		Assert.Equal(40, lvl.speed);
		Arrive(true);
		Assert.Equal(3, lvl.speed);
	}

	[Fact]
	public void GridsRiseAndAreJudged() {
		lvl.BonusPrefab1 = lvl.BonusPrefab2 = lvl.maps[0]; // no bonus catches: that is the next test
		Run("click gStart");
		var cue = plr.GetComponent<AudioSource>();
		for (int g = 1; g <= 9; g++) {
			Assert.Equal(g.ToString(), Text("tmp"));
			var tiles = GameObject.Find("mp").transform.Cast<Transform>().Where(t => t.localPosition.y == 0).ToList();
			// Tiles at y 0 are the grid's cells: 1 for grid 1, 3 for grids 2 to 4, 6 for grids 5
			// to 7 and 9 for grids 8 and 9.
			Assert.Equal(new[] { 1, 3, 3, 3, 6, 6, 6, 9, 9 }[g - 1], tiles.Count);
			// Turns local x and z, 1.56 apart around the centre, into cell row*3+column. For
			// example, x 1.56 and z -1.56 give column 2 and row 0, which is cell 2.
			var target = tiles.Single(t => (int)Math.Round(t.localPosition.z / 1.56f + 1) * 3 + (int)Math.Round(t.localPosition.x / 1.56f + 1) == lvl.tobp);
			Assert.Equal($"tile{lvl.TileType}(Clone)", target.gameObject.name);
			// Speed stays 3 through grid 7, then grows 0.05 a grid: 3.05 at grid 8 and 3.1 at grid
			// 9, compared to 3 decimals.
			Assert.Equal(g < 8 ? 3 : 3 + 0.05f * (g - 7), lvl.speed, 3);
			Arrive(true);
			// The piece's AudioSource plays once for each grid that is cleared.
			Assert.Equal(g, cue.played);
		}
		Assert.Matches("^00:4[0-9]$", Text("ttime"));
		plr.heartP();
		Assert.Equal("1", Text("thr"));
		// A failed grid with a heart in hand spends the heart instead of ending the run, and the
		// count still moves on to 11.
		Arrive(false);
		Assert.Equal("0", Text("thr"));
		Assert.Equal("11", Text("tmp"));
		Die();
		Assert.Equal("11", Text("tdm"));
	}

	[Fact]
	public void CatchBonuses() {
		Run("click gStart");
		Reach();
		foreach (var (bonus, height) in new[] { (lvl.BonusPrefab2, 5), (lvl.BonusPrefab1, 3) }) {
			var b = GameObject.Instantiate(bonus);
			b.transform.parent = GameObject.Find("mp").transform;
			b.transform.localPosition = new Vector3(0, height, 0);
		}
		Until(() => lvl.time);
		Run("wait 0.02");
		// Both bonuses are caught on the way up: a heart, slow time at speed 1.5 with its label at
		// 10, and neither clone remains.
		Assert.Equal("1", Text("thr"));
		Assert.Equal(1.5f, lvl.speed);
		Assert.Equal("10", Text("ttm"));
		Assert.Null(GameObject.Find("bonus1(Clone)"));
		Assert.Null(GameObject.Find("bonus2(Clone)"));
		Arrive(true);
		Reach();
		Until(() => !lvl.time);
		Assert.Equal("0", Text("ttm"));
		Assert.Equal(3, lvl.speed);
	}

	[Fact]
	public void PauseAndResume() {
		Run("click gStart");
		foreach (var (pause, resume) in new[] { ("Escape", "Escape"), ("Joystick1Button6", "click Pause") }) {
			Run(pause);
			Assert.True(Shows("pause") && !Shows("game") && plr.pus && lvl.IsPaused);
			var y = Grid.y;
			var clock = Text("ttime");
			Run("wait 2", "Space");
			Assert.Equal(y, Grid.y);
			Assert.Equal(clock, Text("ttime"));
			Assert.Equal(0, plr.obj);
			Run(resume);
			InRun();
			Run("wait 1");
			Assert.True(Grid.y > y);
		}
		// Advertisement.Show with its default placement logs "ad video", so this counts the plain
		// ads shown across both pauses.
		Assert.Equal(2, output.ToString().Split("ad video").Length - 1);
	}

	[Fact]
	public void RestartFromThePauseScreen() {
		Run("click gStart");
		Arrive(true);
		plr.heartP();
		Run("Escape", "click Restart");
		InRun();
		Assert.Equal("1", Text("tmp"));
		Assert.Equal("0", Text("thr"));
		Assert.Equal("00:00", Text("ttime"));
	}

	[Fact]
	public void BackToTheMenu() {
		Run("click gStart", "Escape", "click goMenu");
		AtMenu();
		// Each way leaves the end screen for the menu, with the game paused again.
		foreach (var way in new[] { "click gDmenu", "Escape", "Joystick1Button6" }) {
			Run("click gStart");
			Die();
			Run(way);
			AtMenu();
		}
	}

	[Fact]
	public void HelpAndBack() {
		Run("click sHelp");
		Assert.True(Shows("start2") && !Shows("start1"));
		Run("Escape");
		Assert.True(Shows("start1") && !Shows("start2") && !Host.Over);
	}

	[Fact]
	public void EscapeOnTheMenuQuits() {
		// At the menu, Escape ends the game through Application.quitting, which Build wires to set
		// Host.Over.
		Run("Escape");
		Assert.True(Host.Over);
	}

	[Fact]
	public void PlayAgainFromTheEndScreen() {
		foreach (var again in new[] { "click oDead", "Joystick1Button0" }) {
			Run("click gStart");
			Arrive(true);
			Die();
			Run(again);
			InRun();
			Assert.Equal("1", Text("tmp"));
		}
	}
}
