using System.Linq;
using UnityEngine;
using Xunit;

public class GameTests : Play {
	public GameTests() => Host.Build(false);

	static Vector3 Grid => GameObject.Find("mp").transform.position;

	[Fact]
	public void StartFromTheMenuAndClearTheFirstGrid() {
		Assert.True(Shows("start") && !Shows("game"));
		Run("click gStart");
		Assert.True(Shows("game") && !Shows("start"));
		Assert.False(plr.pus || lvl.IsPaused);
		Arrive(true);
		Assert.Equal("2", Text("tmp"));
		Assert.False(Shows("dead"));
		var y = Grid.y;
		Run("wait 1");
		Assert.True(Grid.y > y);

		Host.Build(false);
		Run("Joystick1Button0");
		Assert.True(Shows("game") && !lvl.IsPaused);
		Assert.Equal(0, plr.obj);
	}
}
