/*
 * Exercises spells on TestMap in three ways: built with Spell.CreateInstance and cast directly
 * with a Hit callback, cast by host commands that click HUD buttons and map cells, and cast by the
 * Decay AI when the player's turn ends. Every test starts its own run with Play.Start, so no unit
 * state, cooldown or spell effect carries over from one test to the next. SelectTheMage is called
 * before any HUD cast because the tray and hero buttons only read the selected unit. Effects are
 * checked against values read before the cast.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

/// <summary>
/// Spells on TestMap, cast as mission scripts do, from the HUD and by the Decay AI. Around the
/// Highborn mage at (17, 6): Decay sorceresses at (17, 4), skeletons at (15, 4), a tesla coil at
/// (19, 4), Highborn militia at (19, 6) and a Highborn keep at (15, 3).
/// </summary>
public class SpellTests
{
	/// <summary>
	/// Selects the mage the way a player reaches him, which also brings the camera to him.
	/// </summary>
	static void SelectTheMage()
	{
		// Each step presses NextUnit and waits 30 frames, for at most 60 tries; if the mage never
		// comes up, the loop just runs out and the Assert below fails.
		for (int i = 0; i < 60 && Play.Manager.FriendlySelection != Play.UnitAt(17, 6); i++)
			Play.Do("button NextUnit", "frames 30");
		Assert.Same(Play.UnitAt(17, 6), Play.Manager.FriendlySelection);
	}

	/// <summary>
	/// Every SpellType value except Count and CutSpellsBelow becomes a one-element row, so the
	/// switch in the theory must handle each castable type or fall to its default.
	/// </summary>
	public static IEnumerable<object[]> AllTypes()
	{
		return Enum.GetValues(typeof(SpellType)).Cast<SpellType>()
			.Where(t => t != SpellType.Count && t != SpellType.CutSpellsBelow)
			.Select(t => new object[] { t });
	}

	[Theory]
	[MemberData(nameof(AllTypes))]
	public void EverySpellTypeCastsToFinishedWithItsEffect(SpellType type)
	{
		Play.Start("TestMap");
		Actor mage = Play.UnitAt(17, 6), enemy = Play.UnitAt(17, 4), friend = Play.UnitAt(19, 6);
		// Halving leaves room to heal, which Random and LifeTap check as a rise in the mage's
		// hitpoints; for example, a MaxHitpoints of 20 starts the cast at 10.
		mage.Hitpoints = mage.MaxHitpoints / 2;
		float mageHp = mage.Hitpoints, mageMin = mage.MinDamage, mageMax = mage.MaxDamage;
		float mageDefense = mage.PhysicalDefense, mageMagicDefense = mage.MagicalDefense;
		float enemyHp = enemy.Hitpoints, enemyMin = enemy.MinDamage, enemyDefense = enemy.PhysicalDefense;
		float friendMin = friend.MinDamage;
		int enemyMove = enemy.MovementRate;
		// This is a lambda so the wolves are counted again when the spell hits, not only once
		// here.
		Func<int> wolves = () => Play.Manager.PlayerFaction.Actors.Count(a => a.Type == Constants.UnitType.DireWolf);
		int wolvesBefore = wolves();

		Spell spell = Spell.CreateInstance(type);
		Assert.Equal(type, spell.Type);
		// By default the mage casts on his own cell; the cases below change caster or target only
		// where a spell needs it.
		MapEntity caster = mage;
		Map.Cell target = mage.CellPosition;
		Func<bool> effect;
		switch (type)
		{
			case SpellType.Augmentation:
			case SpellType.Frenzy:
			case SpellType.NoMercy:
			case SpellType.MagicalBoost:
				// These four spells count as working when the mage's minimum damage rises above
				// its value before the cast.
				effect = () => mage.MinDamage > mageMin;
				break;
			case SpellType.Chaos:
				effect = () => mage.MaxDamage > mageMax;
				break;
			case SpellType.PhysicalBoost:
				effect = () => friend.MinDamage > friendMin;
				break;
			case SpellType.DivineBlessing:
			case SpellType.PhysicalWard:
				// This test takes a drop in the mage's PhysicalDefense value as the effect, the
				// opposite direction to ExploitDefense on the enemy.
				effect = () => mage.PhysicalDefense < mageDefense;
				break;
			case SpellType.MagicalWard:
				effect = () => mage.MagicalDefense < mageMagicDefense;
				break;
			case SpellType.ExploitDefense:
				effect = () => enemy.PhysicalDefense > enemyDefense;
				break;
			case SpellType.DragonFear:
				effect = () => enemy.MinDamage < enemyMin;
				break;
			case SpellType.PetrifyingGaze:
				effect = () => enemy.Controller.IsParalyzed;
				break;
			case SpellType.Stealth:
				// The Rogue's own spell: his look turns see-through.
				caster = Play.UnitAt(13, 19);
				target = caster.CellPosition;
				effect = () => (caster.VisibleState & Constants.VisibleStates.Stealth) != 0;
				break;
			case SpellType.Random:
				// The check passes if any one of the three outcomes shows, because no single one
				// of them is required.
				effect = () => mage.MinDamage > mageMin || mage.PhysicalDefense < mageDefense || mage.Hitpoints > mageHp;
				break;
			case SpellType.SummonDireWolf:
				effect = () => wolves() > wolvesBefore;
				break;
			case SpellType.VictoryBalloons:
				effect = () => Play.Shows("Victory!");
				break;
			case SpellType.Placeholder:
				// Inert: it changes nothing.
				effect = () => mage.Hitpoints == mageHp && mage.MinDamage == mageMin && enemy.Hitpoints == enemyHp;
				break;
			case SpellType.Sacrifice:
				// The friendly militia at (19, 6) is the target, and the spell counts only once
				// its hitpoints reach zero or below.
				target = friend.CellPosition;
				effect = () => friend.Hitpoints <= 0;
				break;
			case SpellType.Enfeeble:
				target = enemy.CellPosition;
				effect = () => enemy.MinDamage < enemyMin;
				break;
			case SpellType.Freeze:
				target = enemy.CellPosition;
				effect = () => enemy.Controller.IsParalyzed;
				break;
			case SpellType.RootsOfEvil:
				target = enemy.CellPosition;
				effect = () => enemy.MovementRate == 0;
				break;
			case SpellType.ChillOut:
				target = enemy.CellPosition;
				effect = () => enemy.MovementRate < enemyMove;
				break;
			case SpellType.MindControl:
				target = enemy.CellPosition;
				effect = () => enemy.FactionType == Constants.FactionType.Highborn;
				break;
			case SpellType.LifeTap:
				target = enemy.CellPosition;
				effect = () => enemy.Hitpoints < enemyHp && mage.Hitpoints > mageHp;
				break;
			case SpellType.CombatSupportArrows:
			case SpellType.CombatSupportFireballs:
			case SpellType.CombatSupportLightning:
			case SpellType.CombatSupportSiegeTower:
				// The keep at (15, 3) casts the spell; its cell is copied into CasterPosition
				// before the cast, because that property is only reachable through the
				// CombatSupportSpell cast.
				caster = Play.Cell(15, 3).POI;
				((CombatSupportSpell)spell).CasterPosition = caster.CellPosition;
				target = enemy.CellPosition;
				effect = () => enemy.Hitpoints < enemyHp;
				break;
			default:
				// The strikes deal their damage, then the caster attacks.
				target = enemy.CellPosition;
				effect = () => enemy.Hitpoints < enemyHp;
				break;
		}

		// The effect is read when the spell hits, before a strike's fight or a short text is over.
		bool finished = false, hit = false;
		// The callback stores the effect's result at the moment of the hit, so a later change,
		// such as a fight or a heal, cannot hide it.
		spell.Register(Spell.CastState.Hit, (s, faction) => hit = effect());
		// The output length is noted so the checks at the end look only at text printed after this
		// point.
		int logStart = Play.Output.Length;
		spell.Cast(caster, target, () => finished = true);
		// The cast is stepped one frame at a time until its completion callback fires, for up to
		// 600 frames. The extra 300 frames let trailing work run, so any exception it logs is
		// caught too.
		for (int i = 0; i < 600 && !finished; i++)
			Play.Frames(1);
		Play.Frames(300);

		Assert.True(finished, type + " did not finish");
		Assert.True(hit, type + " had no effect");
		Assert.DoesNotContain("Exception", Play.Output.Substring(logStart));
		Assert.DoesNotContain("Could not find Renderer", Play.Output.Substring(logStart));
	}

	[Fact]
	public void ThePlayerCastsFromTheTrayAndTheHeroButtonsAndTheEffectsLastThroughTheDecayTurn()
	{
		Play.Start("TestMap");
		Actor sorceresses = Play.UnitAt(17, 4), skeletons = Play.UnitAt(15, 4), tesla = Play.UnitAt(19, 4);
		int skeletonsMove = skeletons.MovementRate;
		float sorceressesHp = sorceresses.Hitpoints;

		// A mission gives the side a spell; the monoliths it holds gave it Lightning.
		Play.Manager.Scene.AddSpell(Constants.FactionType.Highborn, SpellType.Freeze);
		// The HUD is checked after AddSpell, so slot 05 holds the Freeze just given, next to the
		// Lightning the side already had.
		SelectTheMage();
		Assert.True(Play.Shows("SpellGrid/Spell01/Background: Icon_Spell_Lightning"));
		Assert.True(Play.Shows("SpellGrid/Spell05/Background: Spell_Freeze"));
		Assert.True(Play.Shows("HeroSpell2/Background: UI_Enzo_ChillOut_01"));

		// Freeze is cast on the tesla coil, ChillOut on the skeletons and Lightning on the
		// sorceresses, each followed by enough frames for it to resolve.
		Play.Do("click Spell05", "frames 5", "cell 19 4", "frames 200");
		Assert.True(tesla.Controller.IsParalyzed);

		Play.Do("click HeroSpell2", "frames 5", "cell 15 4", "frames 200");
		Assert.True(skeletons.MovementRate < skeletonsMove);

		Play.Do("click Spell01", "frames 5", "cell 17 4", "frames 400");
		Assert.True(sorceresses.Hitpoints < sorceressesHp);

		// Freeze counts half turns, ChillOut the caster's turns: both last through the Decay turn,
		// then end and are undone.
		Play.Do("click EndTurnButton", "frames 30");
		// Thirty frames into the Decay turn, both effects must still hold, and the frozen coil
		// must have no action points left.
		Assert.Same(Play.Manager.EnemyFaction, Play.Manager.CurrentFaction);
		Assert.True(tesla.Controller.IsParalyzed);
		Assert.Equal(0, tesla.ActionPointsRemaining);
		Assert.True(skeletons.MovementRate < skeletonsMove);

		// EndTurn returns once the player's faction is current again, by which time both effects
		// should have ended and been removed from SpellEffects.
		Play.EndTurn();
		Assert.False(tesla.Controller.IsParalyzed);
		Assert.Empty(tesla.SpellEffects);
		Assert.Equal(skeletonsMove, skeletons.MovementRate);
		Assert.Empty(skeletons.SpellEffects);
	}

	[Fact]
	public void ASpellOnCooldownCannotBeCastAndCoolsDownATurnARound()
	{
		Play.Start("TestMap");
		Actor skeletalMages = Play.UnitAt(13, 4);
		int move = skeletalMages.MovementRate;
		SelectTheMage();

		Play.Do("click HeroSpell2", "frames 5", "cell 15 4", "frames 200");
		// Right after the cast, the hero button shows a cooldown of 3.
		Assert.True(Play.Shows("HeroSpell2/CooldownLabel: 3"));

		// A second click while the spell cools down must leave the skeletal mages' movement alone
		// and must not put the faction into area selection.
		Play.Do("click HeroSpell2", "frames 5", "cell 13 4", "frames 200");
		Assert.Equal(move, skeletalMages.MovementRate);
		Assert.NotEqual(LocalFactionState.SpellAOESelection, ((LocalFaction)Play.Manager.PlayerFaction).CurrentState);

		Play.EndTurn();
		SelectTheMage();
		// One full round later, the label reads 2.
		Assert.True(Play.Shows("HeroSpell2/CooldownLabel: 2"));
	}

	[Fact]
	public void ATargetOutOfRangeOrAHeroHotkeyPastTheHerosSpellsIsRefused()
	{
		Play.Start("TestMap");
		// The spell object is fetched directly so its IsReady can be checked after the refused
		// cast.
		Spell chillOut = ((Hero)Play.UnitAt(17, 6)).GetSpell(SpellType.ChillOut);
		SelectTheMage();

		// Shift and a spell key pick the hero's spell; the mage has two.
		Play.Do("hold Shift Modifier", "button Spell3", "frames 2", "release Shift Modifier");
		Assert.DoesNotContain("Error:", Play.Output);

		// A spell's own range, and a strike's: the mage's attack range.
		Play.Do("click HeroSpell2", "frames 5", "cell 23 10", "frames 2");
		Assert.True(Play.Shows(StringTable.GetString("UI.OUT_OF_RANGE")));
		Assert.True(chillOut.IsReady);

		Play.Do("rightcell 23 10", "frames 40", "click Spell01", "frames 5", "cell 17 2", "frames 2");
		Assert.True(Play.Shows(StringTable.GetString("UI.OUT_OF_RANGE")));
		Assert.True(Spell.CreateInstance(SpellType.Lightning).IsReady);
		// The unit at (17, 2) keeps full hitpoints, which shows that the Lightning was never cast.
		Assert.Equal(Play.UnitAt(17, 2).MaxHitpoints, Play.UnitAt(17, 2).Hitpoints);
	}

	[Fact]
	public void TheDecayCastTheirSpellsInTheirTurn()
	{
		Play.Start("TestMap");
		var casts = new List<string>();
		// Each cast that starts is recorded as "Type by Faction" so the list can be searched once
		// the Decay turn is over.
		SpellCastController.Instance.SpellCastStarted += spell => casts.Add(spell.Type + " by " + spell.Caster.FactionType);

		// As missions do: a spell given to the side, and units that react to the player's.
		Play.Manager.Scene.AddSpell(Constants.FactionType.Decay, SpellType.Freeze);
		// Reaction radii of 8 around the units at (17, 4) and (1, 6) bring them into action during
		// the Decay turn.
		Play.Manager.Scene.SetReactionRadius(Play.UnitAt(17, 4), 8);
		Play.Manager.Scene.SetReactionRadius(Play.UnitAt(1, 6), 8);
		Play.EndTurn();

		// A strike first (Lightning, from the Decay's monoliths), then the other spells.
		Assert.Contains("Lightning by Decay", casts);
		Assert.Contains("Freeze by Decay", casts);
		// At least one player unit must be paralyzed with no action points left, which is the sign
		// of the Decay's Freeze.
		Assert.Contains(Play.Manager.PlayerFaction.Actors, a => a.Controller.IsParalyzed && a.ActionPointsRemaining == 0);
	}

	[Fact]
	public void ASpellSavedMidDurationComesBackWithIt()
	{
		Play.Start("TestMap");
		int move = Play.UnitAt(15, 4).MovementRate;
		SelectTheMage();
		Play.Do("click HeroSpell2", "frames 5", "cell 15 4", "frames 200");

		Play.Do("button QuickSave", "frames 5", "button QuickLoad", "frames 60");
		// The unit and the spell are read only after QuickLoad, so these checks see the state the
		// load set up.
		Actor skeletons = Play.UnitAt(15, 4);
		Spell chillOut = ((Hero)Play.UnitAt(17, 6)).GetSpell(SpellType.ChillOut);
		Assert.True(skeletons.MovementRate < move);
		// After the load, one turn of duration and a cooldown of 3 remain.
		Assert.Equal(1, chillOut.DurationRemaining);
		Assert.Equal(3, chillOut.CooldownTimeRemaining);

		Play.EndTurn();
		// After one more round the skeletons' movement rate is back to its value before the cast.
		Assert.Equal(move, skeletons.MovementRate);
	}
}
