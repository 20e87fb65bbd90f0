/*
 * Checks the first levels a run can start at and the player services chosen for each market. Each
 * test starts a fresh run through Play and reads either the host's "[host] level" lines in Output
 * or the screen print. The market test changes the static BuildConfig.CurrentMarket and the
 * XDG_DATA_HOME variable, and puts both back in a finally block so later tests run as before.
 */
using System;
using System.IO;
using System.Linq;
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

	[Fact]
	public void LaunchSplashGoesToTheMainMenuOnceThreeSecondsHavePassed()
	{
		// The start runs the first frame; after 90 frames 2.97 s have passed, the 91st sees 3 s.
		Play.Start("LaunchSplash");
		Play.Frames(89);
		Assert.DoesNotContain("[host] level MainMenu", Play.Output);
		Play.Frames(1);
		Assert.Contains("[host] level MainMenu", Play.Output);
	}

	[Fact]
	public void TheMainMenuShowsTheVersionOfTheBuildData()
	{
		Play.Start("Intro");
		Play.Frames(1);
		// The expected version is read from BuildData/appversion.txt under Resources.Root, and
		// both the config and the label must match it exactly.
		string version = File.ReadAllText(Path.Combine(Resources.Root, "BuildData", "appversion.txt"));
		Assert.Equal(version, BuildConfig.VersionString);
		Assert.True(Play.Shows("VersionLabel: v " + version));
	}

	[Fact]
	public void WithoutSteamTheSteamServiceIsNotReadyUnlocksNothingAndReadsNoSave()
	{
		// The main menu sets up the service of the build's market, Steam.
		Play.Start("Intro");
		PlayerServices services = PlayerServices.Instance;
		Assert.IsType<PlayerServices_Steam>(services);
		Assert.False(services.Ready);
		// UnlockAchievment returns false here, yet the unlock line is still printed to the log.
		Assert.False(services.UnlockAchievment("CHEEVO_FORESIGHT"));
		Assert.Contains("Achievement CHEEVO_FORESIGHT unlocked", Play.Output);
		Assert.False(services.WriteSave("slot.sav", new byte[] { 1 }));
		Assert.Null(services.ReadSave("slot.sav"));
	}

	[Fact]
	public void EachMarketGetsItsServiceAndTheBaseOneKeepsSavesUnderTheUserSavePath()
	{
		// The current market and data home are kept so the finally block can restore them.
		BuildConfig.Markets market = BuildConfig.CurrentMarket;
		string dataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
		try
		{
			BuildConfig.CurrentMarket = BuildConfig.Markets.MacAppstore;
			Play.Start("Intro");
			Assert.IsType<PlayerServices_MacAppstore>(PlayerServices.Instance);
			BuildConfig.CurrentMarket = BuildConfig.Markets.MetroAppstore;
			Play.Start("Intro");
			Assert.IsType<PlayerServices_MetroAppstore>(PlayerServices.Instance);

			// The user save path lies under the local application data folder.
			string home = Play.NewFolder();
			Environment.SetEnvironmentVariable("XDG_DATA_HOME", home);
			BuildConfig.CurrentMarket = BuildConfig.Markets.None;
			Play.Start("Intro");
			PlayerServices services = PlayerServices.Instance;
			Assert.IsType<PlayerServices>(services);
			Assert.True(services.Ready);

			byte[] data = { 7, 8, 9 };
			Assert.True(services.WriteSave("slot.sav", data));
			Assert.StartsWith(home, BuildConfig.UserSavePath);
			// The file name is appended to UserSavePath with no separator added.
			Assert.True(File.Exists(BuildConfig.UserSavePath + "slot.sav"));
			byte[] read = services.ReadSave("slot.sav");
			// ReadSave returns a buffer of SaveReadSize bytes, so only its first three bytes are
			// compared with the data written.
			Assert.Equal(services.SaveReadSize, read.Length);
			Assert.Equal(data, read.Take(data.Length));
		}
		finally
		{
			BuildConfig.CurrentMarket = market;
			Environment.SetEnvironmentVariable("XDG_DATA_HOME", dataHome);
		}
	}
}
