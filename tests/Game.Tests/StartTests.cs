using UnityEngine;
using Xunit;

public class StartTests
{
	[Fact]
	public void IntroWithoutItsMovieGoesToTheMainMenu()
	{
		Play.Start("Intro");
		Assert.Contains("[host] level MainMenu", Play.Output);
		Play.Frames(1);
		Assert.True(Play.Shows("New Campaign"));
	}
}
