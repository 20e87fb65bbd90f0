/*
 * Builds a test scene that places a large set of unit types on the map, with no points of
 * interest, dialog, AI goals or scripted reactions. CreateUnits adds a line of Decay-faction
 * units, a short second Decay line and a line of Highborn units. Hero-type units are created
 * through Hero.CreateInstance and the rest through Actor.CreateInstance. Most event hooks are
 * empty or only forward to BaseScene. Start sets the scene name and map manager before the base
 * startup runs, then saves an undo snapshot.
 */
using UnityEngine;
using System.Collections.Generic;


public class TestMapUnitsOnly : BaseScene 
{  
    #region Private Members
    /// <summary>
    /// Each field keeps only the last actor created under that name; CreateUnits reassigns several
    /// of them when it builds the Highborn line.
    /// </summary>
    private Actor Alchemist;
    private Actor ArcherHighborn;
    private Actor ArcherDelay;
    private Actor BogBeast;
    private Actor CatapultHighborn;
    private Actor CatapultDecay;
    private Actor ChaosSpawn;
    private Actor Dragon;
    private Actor DwarfHighborn;
    private Actor DwarfDecay;
    private Actor FleshHorror;
    private Actor FlyerHighborn;
    private Actor FlyerDecay;
    private Actor Gorgon;
    private Actor GorgonElderScorpia;
    private Actor Hunter;
    private Actor Imp;
    private Actor KnightHighborn;
    private Actor KnightDecay;
    private Actor Lich;
    private Actor Mage;
    private Actor MilitiaHighborn;
    private Actor MilitiaDecay;
    private Actor MinotaurChampion;
    private Actor MonkHighborn;
    private Actor MonkDecay;
    private Actor Paladin;
    private Actor Rogue;
    private Actor SkeletalMage;
    private Actor Skeleton;
    private Actor SorceressHighborn;
    private Actor SorceressDecay;
    private Actor TeslaHighborn;
    private Actor TeslaDecay;
    private Actor WarMachineHighborn;
    private Actor WarMachineDecay;
    private Actor WildWorm;
    private Actor WizardHighborn;
    private Actor WizardDecay;
    private Actor Wraith;
    private Actor WraithLord;
    #endregion

    #region BaseScene Overrides

    /// <summary>
    /// Nothing is set up here; the scene is configured through Start and the BaseScene overrides.
    /// </summary>
    public TestMapUnitsOnly()
    {

    }


    /// <summary>
    /// Left empty so the map holds only units.
    /// </summary>
    protected override void CreatePOIs()
    {

    }


    /// <summary>
    /// The Decay-faction units go down first: most sit at second coordinate 2, with the first
    /// coordinate running from 1 to 23, and four more sit at second coordinate 1. Then the Highborn
    /// units go at second coordinate 4, with the first coordinate running from 1 to 14.
    /// </summary>
    protected override void CreateUnits()
    {
        // Each Decay unit gets a reaction radius of 10 right after it is added. The Highborn units
        // below are never given one.
        Alchemist = Hero.CreateInstance(Constants.UnitType.Alchemist);
        AddActor(Alchemist, Constants.FactionType.Decay, 1, 2, true);  
        SetReactionRadius(Alchemist, 10);

        ArcherHighborn = Actor.CreateInstance(Constants.UnitType.Archer);
        AddActor(ArcherHighborn, Constants.FactionType.Decay, 2, 2, true);  
        SetReactionRadius(ArcherHighborn, 10);

        BogBeast = Hero.CreateInstance(Constants.UnitType.BogBeast);
        AddActor(BogBeast, Constants.FactionType.Decay, 3, 2, true);  
        SetReactionRadius(BogBeast, 10);

        CatapultHighborn = Actor.CreateInstance(Constants.UnitType.Catapult);
        AddActor(CatapultHighborn, Constants.FactionType.Decay, 4, 2, true);  
        SetReactionRadius(CatapultHighborn, 10);

        ChaosSpawn = Hero.CreateInstance(Constants.UnitType.ChaosSpawn);
        AddActor(ChaosSpawn, Constants.FactionType.Decay, 5, 2, true);  
        SetReactionRadius(ChaosSpawn, 10);

        Dragon = Hero.CreateInstance(Constants.UnitType.Dragon);
        AddActor(Dragon, Constants.FactionType.Decay, 6, 2, true);  
        SetReactionRadius(Dragon, 10);

        DwarfHighborn = Actor.CreateInstance(Constants.UnitType.Dwarf);
        AddActor(DwarfHighborn, Constants.FactionType.Decay, 7, 2, true);  
        SetReactionRadius(DwarfHighborn, 10);

        FleshHorror = Actor.CreateInstance(Constants.UnitType.FleshHorror);
        AddActor(FleshHorror, Constants.FactionType.Decay, 8, 2, true);  
        SetReactionRadius(FleshHorror, 10);

        FlyerHighborn = Actor.CreateInstance(Constants.UnitType.Flyer);
        AddActor(FlyerHighborn, Constants.FactionType.Decay, 9, 2, true);  
        SetReactionRadius(FlyerHighborn, 10);

        Gorgon = Actor.CreateInstance(Constants.UnitType.Gorgon);
        AddActor(Gorgon, Constants.FactionType.Decay, 10, 2, true);  
        SetReactionRadius(Gorgon, 10);

        GorgonElderScorpia = Hero.CreateInstance(Constants.UnitType.GorgonElderScorpia);
        AddActor(GorgonElderScorpia, Constants.FactionType.Decay, 11, 2, true);  
        SetReactionRadius(GorgonElderScorpia, 10);

        // The first coordinate jumps from 11 to 13 here, so 12 is left empty in this line, and Imp
        // through WarMachineHighborn each sit one step further along.
        Imp = Actor.CreateInstance(Constants.UnitType.Imp);
        AddActor(Imp, Constants.FactionType.Decay, 13, 2, true);  
        SetReactionRadius(Imp, 10);

        KnightHighborn = Actor.CreateInstance(Constants.UnitType.Knight);
        AddActor(KnightHighborn, Constants.FactionType.Decay, 14, 2, true);  
        SetReactionRadius(KnightHighborn, 10);

        Lich = Hero.CreateInstance(Constants.UnitType.Lich);
        AddActor(Lich, Constants.FactionType.Decay, 15, 2, true);  
        SetReactionRadius(Lich, 10);

        MilitiaHighborn = Actor.CreateInstance(Constants.UnitType.Militia);
        AddActor(MilitiaHighborn, Constants.FactionType.Decay, 16, 2, true);  
        SetReactionRadius(MilitiaHighborn, 10);

        MinotaurChampion = Hero.CreateInstance(Constants.UnitType.MinotaurChampion);
        AddActor(MinotaurChampion, Constants.FactionType.Decay, 17, 2, true);  
        SetReactionRadius(MinotaurChampion, 10);

        MonkHighborn = Actor.CreateInstance(Constants.UnitType.Monk);
        AddActor(MonkHighborn, Constants.FactionType.Decay, 18, 2, true);  
        SetReactionRadius(MonkHighborn, 10);

        SkeletalMage = Actor.CreateInstance(Constants.UnitType.SkeletalMage);
        AddActor(SkeletalMage, Constants.FactionType.Decay, 19, 2, true);  
        SetReactionRadius(SkeletalMage, 10);

        Skeleton = Actor.CreateInstance(Constants.UnitType.Skeleton);
        AddActor(Skeleton, Constants.FactionType.Decay, 20, 2, true);  
        SetReactionRadius(Skeleton, 10);

        SorceressHighborn = Actor.CreateInstance(Constants.UnitType.Sorceress);
        AddActor(SorceressHighborn, Constants.FactionType.Decay, 21, 2, true);  
        SetReactionRadius(SorceressHighborn, 10);

        TeslaHighborn = Actor.CreateInstance(Constants.UnitType.Tesla);
        AddActor(TeslaHighborn, Constants.FactionType.Decay, 22, 2, true);  
        SetReactionRadius(TeslaHighborn, 10);

        WarMachineHighborn = Actor.CreateInstance(Constants.UnitType.WarMachine);
        AddActor(WarMachineHighborn, Constants.FactionType.Decay, 23, 2, true);  
        SetReactionRadius(WarMachineHighborn, 10);

        // A second Decay line restarts the first coordinate at 1, with the second coordinate at 1,
        // for units that did not fit in the line above.
        WildWorm = Actor.CreateInstance(Constants.UnitType.WildWorm);
        AddActor(WildWorm, Constants.FactionType.Decay, 1, 1, true);  
        SetReactionRadius(WildWorm, 10);

        WizardHighborn = Actor.CreateInstance(Constants.UnitType.Wizard);
        AddActor(WizardHighborn, Constants.FactionType.Decay, 2, 1, true);  
        SetReactionRadius(WizardHighborn, 10);

        Wraith = Actor.CreateInstance(Constants.UnitType.Wraith);
        AddActor(Wraith, Constants.FactionType.Decay, 3, 1, true);  
        SetReactionRadius(Wraith, 10);

        WraithLord = Hero.CreateInstance(Constants.UnitType.WraithLord);
        AddActor(WraithLord, Constants.FactionType.Decay, 4, 1, true);  
        SetReactionRadius(WraithLord, 10);

        // Creating a new instance here replaces the field's reference to the Decay-faction Archer
        // added earlier. That earlier actor stays in the scene because AddActor has already been
        // called for it.
        ArcherHighborn = Actor.CreateInstance(Constants.UnitType.Archer);
        AddActor(ArcherHighborn, Constants.FactionType.Highborn, 1, 4, true);  

        CatapultHighborn = Actor.CreateInstance(Constants.UnitType.Catapult);
        AddActor(CatapultHighborn, Constants.FactionType.Highborn, 2, 4, true);  

        DwarfHighborn = Actor.CreateInstance(Constants.UnitType.Dwarf);
        AddActor(DwarfHighborn, Constants.FactionType.Highborn, 3, 4, true);  

        FlyerHighborn = Actor.CreateInstance(Constants.UnitType.Flyer);
        AddActor(FlyerHighborn, Constants.FactionType.Highborn, 4, 4, true);  

        KnightHighborn = Actor.CreateInstance(Constants.UnitType.Knight);
        AddActor(KnightHighborn, Constants.FactionType.Highborn, 5, 4, true);  

        // Mage, Paladin and Rogue appear only in the Highborn line and, like the other hero types,
        // are created through Hero.CreateInstance.
        Mage = Hero.CreateInstance(Constants.UnitType.Mage);
        AddActor(Mage, Constants.FactionType.Highborn, 6, 4, true);  

        MilitiaHighborn = Actor.CreateInstance(Constants.UnitType.Militia);
        AddActor(MilitiaHighborn, Constants.FactionType.Highborn, 7, 4, true);  

        MonkHighborn = Actor.CreateInstance(Constants.UnitType.Monk);
        AddActor(MonkHighborn, Constants.FactionType.Highborn, 8, 4, true);  

        Paladin = Hero.CreateInstance(Constants.UnitType.Paladin);
        AddActor(Paladin, Constants.FactionType.Highborn, 9, 4, true);  

        Rogue = Hero.CreateInstance(Constants.UnitType.Rogue);
        AddActor(Rogue, Constants.FactionType.Highborn, 10, 4, true);  

        SorceressHighborn = Actor.CreateInstance(Constants.UnitType.Sorceress);
        AddActor(SorceressHighborn, Constants.FactionType.Highborn, 11, 4, true);  

        TeslaHighborn = Actor.CreateInstance(Constants.UnitType.Tesla);
        AddActor(TeslaHighborn, Constants.FactionType.Highborn, 12, 4, true);  

        WarMachineHighborn = Actor.CreateInstance(Constants.UnitType.WarMachine);
        AddActor(WarMachineHighborn, Constants.FactionType.Highborn, 13, 4, true);  

        WizardHighborn = Actor.CreateInstance(Constants.UnitType.Wizard);
        AddActor(WizardHighborn, Constants.FactionType.Highborn, 14, 4, true);  
    }


    /// <summary>
    /// Dialog, spell and scene-start hooks are left empty, so these events trigger no scripted
    /// response in this scene.
    /// </summary>
    protected override void OnDialogQueueEmpty()
    {
    }


    protected override void OnSpellCast(Spell spell, Constants.FactionType castingFaction)
    {
    }


    protected override void OnSceneStart()
    {
    }


    /// <summary>
    /// Turn, capture and death events are forwarded unchanged, so this scene keeps BaseScene's
    /// handling of them.
    /// </summary>
    protected override void OnTurnBegan(Constants.FactionType faction, int turn)
    {
        base.OnTurnBegan(faction, turn);
    }

    protected override void OnTownCaptured(Structure town, Constants.FactionType oldFaction, Constants.FactionType newFaction)
    {
        base.OnTownCaptured(town, oldFaction, newFaction);
    }

    protected override void OnActorDied(Actor actor, Actor attacker)
    {
        base.OnActorDied(actor, attacker);
    }

    /// <summary>
    /// Entering a forest triggers nothing extra in this scene.
    /// </summary>
    protected override void OnActorEnteredForest(Actor actor, Map.Cell cell, int forestID)
    {

    }


    /// <summary>
    /// No AI goals are set, so the units get no objectives from this scene.
    /// </summary>
    protected override void SetAIGoals()
    {

    }

    protected override void Start()
    {
        // Name and mapManager are assigned before base.Start so both are already set when the base
        // startup runs.
        Name = "TestMapUnitsOnly";
        
        mapManager = MapManager.instance;

        base.Start();
        
        // The undo snapshot is taken only after base.Start returns, so it records the scene as the
        // base startup left it.
        UndoManager.Instance.Save();

    }        
    #endregion

    #region BaseScene Overrides
    /// <summary>
    /// Serialize this instance.
    /// </summary>
    public override Dictionary<string, object> Serialize() 
    {
        // No scene-specific state is added, so the saved dictionary matches what BaseScene
        // produces.
        Dictionary<string, object> dict = base.Serialize();

        return dict;
    }
    /// <summary>
    /// Deserialize the specified dict.
    /// </summary>
    public override bool Deserialize(Dictionary<string, object> dict) 
    {
        // The result of base.Deserialize is discarded, and this override returns true in every
        // case.
        base.Deserialize(dict);
        return true;
    }
    #endregion
}
