using System.IO;
using UnityEngine;
using Xunit;

public class UiTests
{
	[Fact]
	public void AClickRaisesTheProxysClickUnlessTheValidatorRefusesIt()
	{
		Play.Start("Intro");
		Play.Frames(1);
		GameObject newCampaign = GameObject.Find("2.buttonNewCampaign");

		JSUIEventProxy.GlobalInteractionValidator = go => go != newCampaign;
		Play.Do("click 2.buttonNewCampaign");
		Assert.False(Play.Shows("MissionPicker(Clone)/Title: New Campaign"));

		JSUIEventProxy.GlobalInteractionValidator = go => true;
		Play.Do("click 2.buttonNewCampaign");
		Assert.True(Play.Shows("MissionPicker(Clone)/Title: New Campaign"));
	}

	[Fact]
	public void ADisabledButtonShowsItsDisabledColourAndTakesNoClick()
	{
		string saves = Play.NewFolder();
		Play.Start("C01M02", saves);
		Play.Do("frames 5", "button LoadSave", "frames 2");

		// The window opens on its new-save slot: nothing to load, so Load is disabled.
		Assert.False(GameObject.Find("LoadButton").GetComponent<UIButton>().isEnabled);

		UIButton save = GameObject.Find("SaveButton").GetComponent<UIButton>();
		UILabel label = save.GetComponentInChildren<UILabel>();
		save.disabledColor = Color.red;
		save.isEnabled = false;
		Play.Do("frames 10");
		Assert.Equal(Color.red, label.color);
		Play.Do("click SaveButton", "frames 2");
		Assert.Empty(Directory.GetFiles(saves, "*" + Constants.SaveGameFileExtension));

		// Enabled again, it takes its own colour back, and its click (the proxy's MouseUp) saves.
		save.isEnabled = true;
		Play.Do("frames 10");
		Assert.Equal(Color.white, label.color);
		Play.Do("click SaveButton", "frames 2");
		Assert.Single(Directory.GetFiles(saves, "*" + Constants.SaveGameFileExtension));
	}

	[Fact]
	public void ChoosingALanguageInTheLanguagePopupSwitchesTheLanguage()
	{
		// No view of the game holds a language popup: it is built here as the component requires.
		Play.Start("Intro");
		Localization localization = Localization.instance;
		localization.languages = new[] { localization.languages[0], new TextAsset { name = "Test" } };
		GameObject popup = new GameObject("LanguagePopup");
		popup.AddComponent<LanguageSelection>();
		Play.Frames(1);

		UIPopupList list = popup.GetComponent<UIPopupList>();
		Assert.Equal(new[] { "English", "Test" }, list.items);
		Assert.Equal("English", list.selection);
		list.selection = "Test";
		Assert.Equal("Test", localization.currentLanguage);
	}

	[Fact]
	public void ShowDISOpensTheDetailsOfTheSelectionAndCloseResumesTheMap()
	{
		Play.Start("TestMap");
		Play.Do("frames 5", "button ShowDIS", "frames 2");
		Assert.False(Play.Shows("DISWindow"));

		Play.Do("cell 17 21", "button ShowDIS", "frames 5");
		Assert.True(Play.Manager.IsPaused);
		Assert.True(Play.Shows("FrontPanel/NameLabel: Knights"));
		Assert.True(Play.Shows("ActorStats(Clone)/MovementLabel: 5"));
		Assert.True(Play.Shows("BlurbLabel: Armoured fighters of the realm."));
		Play.Do("click SpellInfoTab", "frames 5");
		Assert.True(Play.Shows("SpellDetails(Clone)/SpellNameLabel: Augmentation"));
		Play.Do("click CloseButton", "frames 2");
		Assert.False(Play.Shows("DISWindow"));

		// A monolith has no defenders: no fighting stats, the rest as for any place.
		Play.Do("cell 17 23", "button ShowDIS", "frames 5");
		Assert.True(Play.Shows("3.BackStory: An ancient standing stone."));
		Assert.DoesNotContain("Exception", Play.Output);
		Play.Do("click CloseButton", "frames 2");

		// The map scrolls and takes clicks again: the Highborn keep at (15, 3).
		for (int i = 0; i < 20; i++)
			Play.Do("axis Vertical -1");
		Play.Do("cell 15 3", "button ShowDIS", "frames 5");
		Assert.True(Play.Shows("StructureStats(Clone)/DefenseRangeLabel: 4"));
		Assert.True(Play.Shows("1.HelpInfoLabel: Trains militia"));
	}
}
