/*
 * Models a capturable map structure that changes hands between factions, keeps a hidden defender
 * actor in step with its owner and may spawn and respawn one associated unit. CreateInstance is
 * the factory: it configures each structure type and subscribes OnDefenderKilled to the defender's
 * Killed event. Capture sets FactionType, whose setter calls ChangeFaction to sync the defender
 * and swap materials, then raises Captured and calls SpawnUnit. When the spawned unit dies,
 * OnActorDied restarts the RespawnTimeRemaining countdown, and stepping that property from 1 to 0
 * spawns again. Serialize and Deserialize save and restore faction, countdown, visibility and the
 * actor links, which are matched by tag.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Bridaro.Common;

/// <summary>
/// A POI which represents a structure
/// </summary>
public class Structure : PointOfInterest
{ 
	/// <summary>
	/// Backing field for FactionType; it holds the enum's default value until a faction is
	/// assigned.
	/// </summary>
	private Constants.FactionType _faction = new Constants.FactionType();
	/// <summary>
	/// Backing field for RespawnTimeRemaining. SpawnUnit and OnActorDied write it directly, which
	/// skips the property's clamp and spawn check.
	/// </summary>
	private int _respawnTimeRemaining = 0;
	/// <summary>
	/// Effect prefab loaded on first use in SpawnUnit and then reused by this structure.
	/// </summary>
	private GameObject PoofPrefab;
	#region Events
    /// <summary>
    /// Raised anytime a structure is attacked
    /// </summary>
    public event Action<Structure> Attacked;
    /// <summary>
    /// Raised anytime a structure is defeated
    /// </summary>
    public event Action<Structure> Defeated;
    /// <summary>
    /// Raised any time a structure is captured
    /// </summary>
    public event Action<Structure, Constants.FactionType, Constants.FactionType> Captured;
    /// <summary>
    /// Raised anytime a Structure is trying to spawn a unit
    /// </summary>
    public event Action<Structure, Actor> SpawnedUnit;
    #endregion

	#region Constructors
    /// <summary>
    /// A protected constructor to prevent someone from instatiating this object directly. 
    /// Use  the CreateInstance static method to create a new object.
    /// </summary>
    /// <param name="type"></param>
    protected Structure(Constants.PoiType type)
        : base(type)
    {
        Type = type;
        // Every type starts with 2; CreateInstance does not change it, and the
        // RespawnTimeRemaining setter clamps to it.
        RespawnTime = 2;
        _respawnTimeRemaining = 0;
    }
	#endregion
	
	
	#region Properties
	/// <summary>
    /// The actor that is associated with this structure, if any
    /// </summary>
    public Actor AssociatedActor { get; set; }
    /// <summary>
    /// The combat support associated with this poi, if any
    /// </summary>
    public POICombatSupport CombatSupport { get; set; }
    /// <summary>
    /// The actor that defends this structure.
    /// It is typically hidden and not visible on the map when neutral
    /// </summary>
    public Actor Defenders { get; set; }
    /// <summary>
    /// The unit that a structure will attempt spawn when captured
    /// </summary>
    public Constants.UnitType SpawnUnitType { get; set; }
    /// <summary>
    /// Display health
    /// </summary>
    public override int DisplayHealth{
        get{
            // Neutral or unowned structures, and those without a defender, show 100. Otherwise the
            // defender's hitpoints are shown as a percentage rounded up and floored at 0, e.g. 7
            // of 12 gives 58.3, shown as 59.
            if(FactionType == Constants.FactionType.Neutral || FactionType == Constants.FactionType.None || Defenders == null)
                return 100;
            return Mathf.Max(0,Mathf.CeilToInt(100.0f * Defenders.Hitpoints / Defenders.MaxHitpoints));
        }
    }
    
    public override int DisplayCurrentHitPoints{
        get{
            // Without a defender both current and maximum report 100, so the pair reads 100 of
            // 100.
            if(null != Defenders)
                return Convert.ToInt32(Defenders.Hitpoints);
            return 100;
        }
    }
    
    public override int DisplayMaximumHitPoints{
        get{
            if(null != Defenders)
                return Convert.ToInt32(Defenders.MaxHitpoints);
            return 100;
        }
    }

    /// <summary>
    /// Override Set FactionType and update the model
    /// </summary>
    public override Constants.FactionType FactionType
    {
        get { return _faction; }
        set
	{
            // The comparison only guards the store; ChangeFaction runs on every assignment, so
            // assigning the same faction again re-applies materials and re-syncs the defender.
            if (_faction != value)
            {
                _faction = value;
            }
		ChangeFaction();
        }
    }
    /// <summary>
    /// The total number of turns it will take to spawn a new unit after the current one is defeated
    /// </summary>
    public int RespawnTime { get; set; }
    /// <summary>
    /// The turns remaining in the before a new unit will be spawned
    /// </summary>
    public int RespawnTimeRemaining 
    {
		get
		{
			return _respawnTimeRemaining;
		}
		set
		{
	        // Only the step from exactly 1 to 0 triggers a spawn, and only when there is no
	        // associated actor or it is inactive. With RespawnTime 2, setting 2, then 1, then 0
	        // spawns on the last set, while setting 0 straight from 2 just stores 0.
	        if (value == 0 && _respawnTimeRemaining == 1)
	        {
				_respawnTimeRemaining = value;
	            if (AssociatedActor == null || !AssociatedActor.IsActive)
	            {
	                this.SpawnUnit();
	            }
	        }
	        else
	            _respawnTimeRemaining = Mathf.Clamp(value, 0, RespawnTime);
		}
	}
    /// <summary>
    /// The resource name of the structure when it is neutral
    /// </summary>
    public string NeutralMaterialName { get; set; }
    /// <summary>
    /// The range this structure can provide combat support
    /// </summary>
    public int SupportRange { get; set; }
	
	public override string Tag {
		get{
			return base.Tag;
		}
		set {
			base.Tag = value;
			// Keeps the defender's tag derived from the new structure tag; the associated actor's
			// tag is generated only when SpawnUnit creates it.
			this.GenerateActorTag(this.Defenders);
		}
	}
	#endregion
	
	#region Methods
	
	/// <summary>
    /// Called when a structure is attacked
    /// </summary>
    protected virtual void OnAttacked()
    {
        if (Attacked != null)
        {
            Attacked(this);
        }
    }
    /// <summary>
    /// Called when a structure is defeated
    /// </summary>
    protected virtual void OnDefeated()
    {
        if (Defeated != null)
        {
            Defeated(this);
        }
    }
    /// <summary>
    /// Called when a structure is captured
    /// </summary>
    /// <param name="oldFaction">The previous faction</param>
    /// <param name="newFaction">The new faction</param>
    protected virtual void OnCaptured(Constants.FactionType oldFaction, Constants.FactionType newFaction)
    {
		// Capture music plays only when Highborn takes the structure and the structure is not a
		// Ruin.
		if( newFaction == Constants.FactionType.Highborn && this.Type != Constants.PoiType.Ruin)
		{
			AudioManager.Instance.playSound("music/poi/captured/music_poi_captured_01", HBAudioType.Music);	
		}
		
        // Runs the base deselection before the Captured event is raised.
        this.OnDeselected();

        if (Captured != null)
        {
            Captured(this, oldFaction, newFaction);
        }
    }
    /// <summary>
    /// Called when a structure spawns new unit
    /// </summary>
    protected virtual void OnSpawnedUnit()
    {
        if (SpawnedUnit != null)
        {
            SpawnedUnit(this, AssociatedActor);
        }
        // The map manager is notified even when no handler is attached to SpawnedUnit.
        MapManager.instance.OnActorAdded(AssociatedActor);
    }
    /// <summary>
    /// Occurs when the defender dies
    /// </summary>
    /// <param name="actor"></param>
    public void OnDefenderKilled(Actor actor)
    {
        // Only structures that spawn units give up their unit when the defender dies. An active
        // associated actor is turned Neutral, deactivated and released, so the next SpawnUnit
        // creates a fresh one. Defeated is raised in every case.
        if (SpawnUnitType != Constants.UnitType.None && AssociatedActor != null && AssociatedActor.IsActive)
        {
            AssociatedActor.FactionType = Constants.FactionType.Neutral;
            AssociatedActor.IsActive = false;
            AssociatedActor = null;
        }

        this.OnDefeated();
    }
    /// <summary>
    /// Occurs when the associated defender dies
    /// </summary>
    /// <param name="actor"></param>
    protected void OnActorDied(Actor actor)
    {
        // Remove it from the game
        Faction faction = MapManager.instance.GetFaction(actor.FactionType);
        // Removal is skipped when GetFaction finds no faction for the actor's FactionType.
        if (faction != null)
        {
            faction.RemoveActor(actor);
        }
        AssociatedActor = null;
        // Releasing the actor and restarting the countdown at RespawnTime lets the
        // RespawnTimeRemaining setter spawn a new unit once the value is stepped from 1 to 0. The
        // field is written directly, so this assignment itself triggers nothing.
        _respawnTimeRemaining = RespawnTime;
    }

    /// <summary>
    /// Used to initialize a POI including its defender
    /// </summary>
    protected override void CreateGameObject()
    {
        base.CreateGameObject();
        if (Defenders != null)
        {
            // The defender can only be placed after the base call has created this structure's
            // GameObject, whose position it copies.
            Defenders.GameObject.transform.position = GameObject.transform.position;
        }
    }

    /// <summary>
    /// Captures a point of interest
    /// This occurs on the client and server
    /// </summary>
    public virtual void Capture(Constants.FactionType newFaction)
    {
        // Store the old faction for processing
        Constants.FactionType oldFaction = FactionType;
        // Set the new faction
        FactionType = newFaction;

        // Monoliths change faction without getting or resetting a defender.
        if (Type != Constants.PoiType.Monolith)
        {
            // Make sure we have defenders
            if (Defenders == null)
            {
                // A replacement defender is built when none exists. It gets the same Killed
                // subscription that CreateInstance gives, its health bar is marked not logically
                // visible, and it is placed on the structure.
                Defenders = Actor.CreateInstance(Constants.UnitType.PoiDefender);
                Defenders.Killed += new Action<Actor>(OnDefenderKilled);
                if (Defenders.HealthBar != null)
                {
                    Defenders.HealthBar.LogicallyVisible = false;
                }
                Defenders.GameObject.transform.position = GameObject.transform.position;
            }
            // Ressurrect them if they are dead
            Defenders.ResetStats();
            // The FactionType setter above already synced an existing defender; this line also
            // covers one created just now, and it runs after the reset.
            Defenders.FactionType = newFaction;
        }

        // Raise the captured event
        OnCaptured(oldFaction, newFaction);
        // Spawn a unit, if possible
        SpawnUnit();
    }
    /// <summary>
    /// Generates a tag for the actor
    /// </summary>
    /// <param name="actor"></param>
    protected virtual void GenerateActorTag(Actor actor)
    {
		// The infix is chosen by reference comparison with the current Defenders, so any other
		// actor, including the associated one, gets _AssociatedActor_. For example, a structure
		// tagged Keep_1 gives its defender Keep_1_Defenders_ followed by the defender's Type.
		string tagInfix = "_AssociatedActor_";
        
        if (actor == Defenders)
            tagInfix = "_Defenders_";
		// A null actor, such as a missing defender, is ignored, so Serialize and the Tag setter
		// can call this unconditionally.
		if (actor != null)
		{
			actor.Tag = Tag + tagInfix + actor.Type;
		}
    }

    /// <summary>
    /// Called whenever the faction of the object changes
    /// </summary>
    protected virtual void ChangeFaction()
    {
        Logger.LogMessage(this.Name + " faction changed to " + this.FactionType.ToString(), Logger.LogType.Verbose);
        // keep faction of the Defender synched
        if (Defenders != null)
        {
            // Runs before the model check, so the defender follows the faction even when there is
            // no model to recolour.
            Defenders.FactionType = FactionType;
        }
		// Without a model or any primary renderer there is nothing to recolour, and the method
		// stops after the defender sync.
		if(this.Model == null)
		{
			return;
		}
		List<Renderer> targets = Utility.GetPrimaryRenderer(this.Model);
		if(targets.Count < 1)
		{
			return;
		}
        // Update Material
        switch (this.FactionType)
        {
            // Only Neutral, Decay and Highborn have cases; any other faction, such as None, leaves
            // the materials as they are.
            case (Constants.FactionType.Neutral):
                // An empty name leaves the renderers untouched; Factory, Nest and Ship are created
                // with all three names empty.
                if (NeutralMaterialName != string.Empty)
                {
						foreach(Renderer r in targets)
						{
                    		r.material = Resources.Load(this.NeutralMaterialName) as Material;
							// Every primary renderer first gets the faction material; a renderer
							// named Monolith_Glow then has it replaced by the matching symbol
							// material.
							if(r.gameObject.name == "Monolith_Glow")
							{
								r.material = Resources.Load("Materials/Monolith_Symbol_Neutral") as Material;
							}
						}
                }
                break;
            case (Constants.FactionType.Decay):
                if (DecayMaterialName != string.Empty)
                {
                    foreach(Renderer r in targets)
					{
						r.material = Resources.Load(this.DecayMaterialName) as Material;
						if(r.gameObject.name == "Monolith_Glow")
						{
							r.material = Resources.Load("Materials/Monolith_Symbol_Red") as Material;
						}
					}
                }
                break;
            case (Constants.FactionType.Highborn):
                if (HighbornMaterialName != string.Empty)
                {
						foreach(Renderer r in targets)
						{
                    		r.material = Resources.Load(this.HighbornMaterialName) as Material;
							if(r.gameObject.name == "Monolith_Glow")
							{
								r.material = Resources.Load("Materials/Monolith_Symbol_Blue") as Material;
							}
						}
                }
                break;
        }
    }
	
	/// <summary>
    /// Used to spawn the AssociatedActor, if possible
    /// </summary>
    /// <returns>Returns the associated actor if its has been spawned</returns>
    public Actor SpawnUnit()
    {
        // We cannot spawn an actor if we are neutral
        if (this.FactionType == Constants.FactionType.Neutral || this.FactionType == Constants.FactionType.None) 
            return null;

        // Make sure we are allowed to spawn a unit type
        if (SpawnUnitType == Constants.UnitType.None)
        {
            // Types created with SpawnUnitType None (castles, factory, nest, towns and ship) stop
            // here, so SpawnUnit called from Capture only logs for them.
            Logger.LogMessage("No unit associated with " + this.Name + ".", Logger.LogType.Verbose);
            return null;
        }

        // Looks like we have an associated actor, but they've been defeated
		if (AssociatedActor != null)
		{
	        // An inactive unit is revived in place: the same actor gets the new faction, reset
	        // stats and the open cell nearest the structure. This path returns early, so it
	        // creates no spawn effect and raises no SpawnedUnit event.
	        if (AssociatedActor.IsActive == false)
	        {
				// IsSpawning stays set while the properties below change and is cleared before the
				// map manager is told about the actor.
				AssociatedActor.IsSpawning = true;
	            Logger.LogMessage(FactionType + " " + this.Name + " making " + AssociatedActor.Name + 
	                " visible.", Logger.LogType.Verbose);
	            AssociatedActor.FactionType = FactionType;
	            AssociatedActor.ResetStats();
	            AssociatedActor.CellPosition = MapManager.instance.NearestOpenCell(AssociatedActor,this.CellPosition);
	            AssociatedActor.IsActive = true;
	            AssociatedActor.VisibleState = Constants.VisibleStates.Visible;
				AssociatedActor.IsSpawning = false;
				MapManager.instance.OnActorAdded(this.AssociatedActor);
				return AssociatedActor;
	        }
	        else
	        {
	            // An active unit is also reset and moved next to the structure, then falls through
	            // to the effect and the SpawnedUnit event below.
	            AssociatedActor.FactionType = FactionType;
	            AssociatedActor.ResetStats();
				AssociatedActor.CellPosition = MapManager.instance.NearestOpenCell(AssociatedActor,this.CellPosition);
	            AssociatedActor.IsActive = true;
	            AssociatedActor.VisibleState = Constants.VisibleStates.Visible;
				MapManager.instance.OnActorAdded(this.AssociatedActor);
	        }
		}

        // spawn a new unit
        if (AssociatedActor == null)
        {
			
            // Create the unit if we haven't already
            AssociatedActor = Actor.CreateInstance(SpawnUnitType);
			// A new actor is created only when none is held; IsSpawning stays set while its
			// faction, cell, active flag, death handlers and tag are assigned.
			AssociatedActor.IsSpawning = true;
            AssociatedActor.FactionType = FactionType;
            // Find a cell position for this unit
            AssociatedActor.CellPosition = MapManager.instance.NearestOpenCell(AssociatedActor,this.CellPosition);
			
            AssociatedActor.IsActive = true;
            // Watch the actor to determine when it has died
            AssociatedActor.Killed += new Action<Actor>(OnActorDied);
            // Both ways of dying go to OnActorDied, which removes the actor from its faction and
            // restarts the countdown.
            AssociatedActor.KilledOutOfCombat += new Action<Actor>(OnActorDied);
            GenerateActorTag(AssociatedActor);
			AssociatedActor.IsSpawning = false;
            Logger.LogMessage(FactionType + " " + this.Name + " spawned " + AssociatedActor.Name + 
                ".", Logger.LogType.Verbose);
            // Only newly created actors are passed to HookUpEvents; the revival paths above skip
            // it.
            MapManager.instance.Scene.HookUpEvents(AssociatedActor);
			MapManager.instance.OnActorAdded(this.AssociatedActor);
			// Written to the field directly, so the countdown restarts at RespawnTime without
			// going through the property's spawn check.
			_respawnTimeRemaining = RespawnTime;
		}
		
		// While the scene reports Loading, units appear without the effect.
		if(!MapManager.instance.Scene.Loading)
		{
			// Loaded once per structure and cached in PoofPrefab.
			if(PoofPrefab == null)
			{
				PoofPrefab = Resources.Load("Effects/Poof") as GameObject;
			}
				
			GameObject newPoof = GameObject.Instantiate(PoofPrefab,AssociatedActor.CellPosition._worldPosition,Quaternion.identity) as GameObject;
			// Parented to the actor, so the effect moves with it.
			newPoof.transform.parent = AssociatedActor.GameObject.transform;
		}
			
        // Raise the spawned unit event
		OnSpawnedUnit();
        // Returns the new or repositioned actor; the early returns above give null when nothing
        // can spawn.
        return AssociatedActor;
    }
    #region ToString()
    /// <summary>
    /// Converts a class to a friendly string
    /// </summary>
    /// <returns>A string value that represents an instance of a structure</returns>
    public override string ToString()
    {
        string text = FactionType.ToString() + " " + Name;

        // A Highborn structure at cell (3, 5) prints its faction, its name and then (3, 5); the
        // coordinates are left off when CellPosition is null.
        if (CellPosition != null)
        {
            text += string.Format(" ({0}, {1})", CellPosition.x, CellPosition.y);
        }
        return text;
    }
	#endregion


   /// <summary>
    /// Returns a structure instance, if one matches type
    /// This should be the only mechanism structrues are created.
    /// </summary>
    /// <param name="type">The type of structrue we want to create</param>
    /// <returns>An instance of Structure</returns>
    public static Structure CreateInstance(Constants.PoiType type)
    {
        // Each case builds a configured structure and subscribes OnDefenderKilled to its
        // defender's Killed event. Any type without a case, such as Ruin or Monolith, returns
        // null.
        switch (type)
        {
            // Castles
			case Constants.PoiType.Castle:
				// Castle spawns nothing, gives archer support over SupportRange 4 and uses the
				// Highborn castle material for both neutral and Highborn owners.
				Structure structure = new Structure(type)
				        {
				
				            ActionType = Constants.PoiActionType.Capturable,
				            Name = StringTable.GetString("POI.NAME.GOODHQ"),
				            CombatSupport = POICombatSupport.CreateInstance(Constants.PoiCombatSupportType.Archers),
				            Defenders = Actor.CreateInstance(Constants.UnitType.PoiDefender),
				            SpawnUnitType = Constants.UnitType.None,
				            DialoguePortraitSpriteName = "CASTLE_HIGHBORN",
				            HUDPortraitSpriteName = "c_p_e_castle_b",
				            HUDPortraitSpriteNameEnemy = "c_p_e_castle_r",
							DISPortraitSpriteName = "dis_pc_castle_x300",
				            NormalTokenSpriteName = "POI_CASTLEHIGHBORN_NORMAL",
				            SelectedTokenSpriteName = "POI_CASTLEHIGHBORN_SELECTED",
				            NeutralMaterialName = "Materials/Castle_Highborn",
				            HighbornMaterialName = "Materials/Castle_Highborn",
				            DecayMaterialName = "Materials/Castle_Highborn_Red",
				            SupportRange = 4
				        };
				// Each structure listens for its defender's death; Capture also subscribes when
				// it creates a replacement defender.
				structure.Defenders.Killed += new Action<Actor>(structure.OnDefenderKilled);
				return structure;
				
			// EvilCastle uses the Decay castle material when neutral or Decay-owned and a blue
			// variant when Highborn-owned.
			case Constants.PoiType.EvilCastle:

	            Structure structure2 = new Structure(type)
	            {
	
	                ActionType = Constants.PoiActionType.Capturable,
	                Name = StringTable.GetString("POI.NAME.EVILHQ"),
	                CombatSupport = POICombatSupport.CreateInstance(Constants.PoiCombatSupportType.Archers),
	                Defenders = Actor.CreateInstance(Constants.UnitType.PoiDefender),
	                SpawnUnitType = Constants.UnitType.None,
	                DialoguePortraitSpriteName = "CASTLE_DECAY",
	                HUDPortraitSpriteName = "c_p_e_castle_r",
					DISPortraitSpriteName = "dis_pc_castle_x300",
		            NormalTokenSpriteName = "POI_CASTLEDECAY_NORMAL",
		            SelectedTokenSpriteName = "POI_CASTLEDECAY_SELECTED",
	                NeutralMaterialName = "Materials/Castle_Decay",
	                HighbornMaterialName = "Materials/Castle_Decay_Blue",
	                DecayMaterialName = "Materials/Castle_Decay",
	                SupportRange = 4
	            };
				
	            structure2.Defenders.Killed += new Action<Actor>(structure2.OnDefenderKilled);
				return structure2;
			// Factory has no combat support, spawns nothing and has empty material names, so
			// ChangeFaction never swaps its materials.
			case Constants.PoiType.Factory:

	            Structure structure3 = new Structure(type)
	            {
					ActionType = Constants.PoiActionType.Capturable,
	                Name = StringTable.GetString("POI.NAME.FACTORY"),
	                CombatSupport = null,
	                Defenders = Actor.CreateInstance(Constants.UnitType.PoiDefender),
	                SpawnUnitType = Constants.UnitType.None,
					DialoguePortraitSpriteName = "FACTORY",
	                DISPortraitSpriteName = "dis_pc_e_factory_x300",
	                NormalTokenSpriteName = "POI_FACTORY_SELECTED",
	                SelectedTokenSpriteName = "POI_FACTORY_SELECTED",
	                NeutralMaterialName = string.Empty,
	                HighbornMaterialName = string.Empty,
	                DecayMaterialName = string.Empty,
	                SupportRange = 4
	            };
	            structure3.Defenders.Killed += new Action<Actor>(structure3.OnDefenderKilled);
				return structure3;
			// Keep spawns Militia once owned by a non-neutral faction.
			case Constants.PoiType.Keep:

	            Structure structure4 = new Structure(type)
	            {
					ActionType = Constants.PoiActionType.Capturable,
	                Name = StringTable.GetString("POI.NAME.KEEP"),
	                CombatSupport = POICombatSupport.CreateInstance(Constants.PoiCombatSupportType.Archers),
	                Defenders = Actor.CreateInstance(Constants.UnitType.PoiDefender),
	                SpawnUnitType = Constants.UnitType.Militia,
	                DialoguePortraitSpriteName = "KEEP",
	                HUDPortraitSpriteName = "c_p_e_keep_b",
	                HUDPortraitSpriteNameEnemy = "c_p_e_keep_r",
	                HUDPortraitSpriteNameNeutral = "c_p_e_keep_y",
					DISPortraitSpriteName = "dis_pc_e_keep_x300",
	                NormalTokenSpriteName = "POI_KEEP_SELECTED",
	                SelectedTokenSpriteName = "POI_KEEP_SELECTED",
	                NeutralMaterialName = "Materials/KeepYellow",
	                HighbornMaterialName = "Materials/KeepBlue",
	                DecayMaterialName = "Materials/KeepRed",
	                SupportRange = 4
	            };
	            structure4.Defenders.Killed += new Action<Actor>(structure4.OnDefenderKilled);
				return structure4;
				
			// Differs from Keep only in its Type.
			case Constants.PoiType.Keep_night:

	            Structure structure4b = new Structure(type)
	            {
					ActionType = Constants.PoiActionType.Capturable,
	                Name = StringTable.GetString("POI.NAME.KEEP"),
	                CombatSupport = POICombatSupport.CreateInstance(Constants.PoiCombatSupportType.Archers),
	                Defenders = Actor.CreateInstance(Constants.UnitType.PoiDefender),
	                SpawnUnitType = Constants.UnitType.Militia,
	                DialoguePortraitSpriteName = "KEEP",
	                HUDPortraitSpriteName = "c_p_e_keep_b",
	                HUDPortraitSpriteNameEnemy = "c_p_e_keep_r",
	                HUDPortraitSpriteNameNeutral = "c_p_e_keep_y",
					DISPortraitSpriteName = "dis_pc_e_keep_x300",
	                NormalTokenSpriteName = "POI_KEEP_SELECTED",
	                SelectedTokenSpriteName = "POI_KEEP_SELECTED",
	                NeutralMaterialName = "Materials/KeepYellow",
	                HighbornMaterialName = "Materials/KeepBlue",
	                DecayMaterialName = "Materials/KeepRed",
	                SupportRange = 4
	            };
	            structure4b.Defenders.Killed += new Action<Actor>(structure4b.OnDefenderKilled);
				return structure4b;
			// Monastery spawns Monk, has no combat support and SupportRange 0, and sets ScoreValue
			// 500.
			case Constants.PoiType.Monastery:

	            Structure structure5 = new Structure(type)
	            {
					ActionType = Constants.PoiActionType.Capturable,
	                Name = StringTable.GetString("POI.NAME.MONASTERY"),
	                CombatSupport = null,
	                Defenders = Actor.CreateInstance(Constants.UnitType.PoiDefender),
	                SpawnUnitType = Constants.UnitType.Monk,
	                DialoguePortraitSpriteName = "MONASTERY",
	                HUDPortraitSpriteName = "c_p_e_monestary_b",
	                HUDPortraitSpriteNameEnemy = "c_p_e_monestary_r",
	                HUDPortraitSpriteNameNeutral = "c_p_e_monestary_y",
					DISPortraitSpriteName = "dis_pc_e_monastary_x300",
	                NormalTokenSpriteName = "POI_MONASTERY_NORMAL",
	                SelectedTokenSpriteName = "POI_MONASTERY_SELECTED",
	                NeutralMaterialName = "Materials/MonastaryYellow",
	                HighbornMaterialName = "Materials/MonastaryBlue",
	                DecayMaterialName = "Materials/MonastaryRed",
	                SupportRange = 0,
                    ScoreValue = 500,
	            };
	            structure5.Defenders.Killed += new Action<Actor>(structure5.OnDefenderKilled);
				return structure5;
				
			// Same configuration as Monastery apart from Type.
			case Constants.PoiType.Monastery_night:

	            Structure structure5b = new Structure(type)
	            {
					ActionType = Constants.PoiActionType.Capturable,
	                Name = StringTable.GetString("POI.NAME.MONASTERY"),
	                CombatSupport = null,
	                Defenders = Actor.CreateInstance(Constants.UnitType.PoiDefender),
	                SpawnUnitType = Constants.UnitType.Monk,
	                DialoguePortraitSpriteName = "MONASTERY",
	                HUDPortraitSpriteName = "c_p_e_monestary_b",
	                HUDPortraitSpriteNameEnemy = "c_p_e_monestary_r",
	                HUDPortraitSpriteNameNeutral = "c_p_e_monestary_y",
					DISPortraitSpriteName = "dis_pc_e_monastary_x300",
	                NormalTokenSpriteName = "POI_MONASTERY_NORMAL",
	                SelectedTokenSpriteName = "POI_MONASTERY_SELECTED",
	                NeutralMaterialName = "Materials/MonastaryYellow",
	                HighbornMaterialName = "Materials/MonastaryBlue",
	                DecayMaterialName = "Materials/MonastaryRed",
	                SupportRange = 0,
	                ScoreValue = 500,
	            };
	            structure5b.Defenders.Killed += new Action<Actor>(structure5b.OnDefenderKilled);
				return structure5b;
				
			// Nest gives Firestorm support but spawns nothing and keeps its materials on capture.
			case Constants.PoiType.Nest:

	            Structure structure6 = new Structure(type)
	            {
					ActionType = Constants.PoiActionType.Capturable,
	                Name = StringTable.GetString("POI.NAME.NEST"),
	                CombatSupport = POICombatSupport.CreateInstance(Constants.PoiCombatSupportType.Firestorm),
	                Defenders = Actor.CreateInstance(Constants.UnitType.PoiDefender),
	                SpawnUnitType = Constants.UnitType.None,
	                DialoguePortraitSpriteName = "NEST",
					DISPortraitSpriteName = "dis_pc_e_nest_x300",
	                NormalTokenSpriteName = "POI_NEST_NORMAL",
	                SelectedTokenSpriteName = "POI_NEST_SELECTED",
	                NeutralMaterialName = string.Empty,
	                HighbornMaterialName = string.Empty,
	                DecayMaterialName = string.Empty,
	                SupportRange = 4,
	            };
	            structure6.Defenders.Killed += new Action<Actor>(structure6.OnDefenderKilled);
				return structure6;
			// Tower spawns Wizard, gives Firestorm support over range 4 and sets ScoreValue 500.
			case Constants.PoiType.Tower:

	            Structure structure7 = new Structure(type)
	            {
					ActionType = Constants.PoiActionType.Capturable,
	                Name = StringTable.GetString("POI.NAME.TOWER"),
	                CombatSupport = POICombatSupport.CreateInstance(Constants.PoiCombatSupportType.Firestorm),
	                Defenders = Actor.CreateInstance(Constants.UnitType.PoiDefender),
	                SpawnUnitType = Constants.UnitType.Wizard,
	                DialoguePortraitSpriteName = "TOWER",
	                HUDPortraitSpriteName = "c_p_e_tower_b",
	                HUDPortraitSpriteNameEnemy = "c_p_e_tower_r",
	                HUDPortraitSpriteNameNeutral = "c_p_e_tower_y",
					DISPortraitSpriteName = "dis_pc_tower_x300",
	                NormalTokenSpriteName = "POI_TOWER_NORMAL",
	                SelectedTokenSpriteName = "POI_TOWER_SELECTED",
	                NeutralMaterialName = "Materials/WizardsTowerYellow",
	                HighbornMaterialName = "Materials/WizardsTowerBlue",
	                DecayMaterialName = "Materials/WizardsTowerRed",
	                SupportRange = 4,
                    ScoreValue = 500,
	            };
	            structure7.Defenders.Killed += new Action<Actor>(structure7.OnDefenderKilled);
				return structure7;
				
			// Same configuration as Tower apart from Type.
			case Constants.PoiType.Tower_night:

	            Structure structure7b = new Structure(type)
	            {
					ActionType = Constants.PoiActionType.Capturable,
	                Name = StringTable.GetString("POI.NAME.TOWER"),
	                CombatSupport = POICombatSupport.CreateInstance(Constants.PoiCombatSupportType.Firestorm),
	                Defenders = Actor.CreateInstance(Constants.UnitType.PoiDefender),
	                SpawnUnitType = Constants.UnitType.Wizard,
	                DialoguePortraitSpriteName = "TOWER",
	                HUDPortraitSpriteName = "c_p_e_tower_b",
	                HUDPortraitSpriteNameEnemy = "c_p_e_tower_r",
	                HUDPortraitSpriteNameNeutral = "c_p_e_tower_y",
					DISPortraitSpriteName = "dis_pc_tower_x300",
	                NormalTokenSpriteName = "POI_TOWER_NORMAL",
	                SelectedTokenSpriteName = "POI_TOWER_SELECTED",
	                NeutralMaterialName = "Materials/WizardsTowerYellow",
	                HighbornMaterialName = "Materials/WizardsTowerBlue",
	                DecayMaterialName = "Materials/WizardsTowerRed",
	                SupportRange = 4,
	                ScoreValue = 500,
	            };
	            structure7b.Defenders.Killed += new Action<Actor>(structure7b.OnDefenderKilled);
				return structure7b;
			// Town spawns nothing, has no support and range 0, and sets ScoreValue 250.
			case Constants.PoiType.Town:

	            Structure structure8 = new Structure(type)
	            {
					ActionType = Constants.PoiActionType.Capturable,
	                Name = StringTable.GetString("POI.NAME.TOWN"),
	                CombatSupport = null,
	                Defenders = Actor.CreateInstance(Constants.UnitType.PoiDefender),
	                SpawnUnitType = Constants.UnitType.None,
	                DialoguePortraitSpriteName = "TOWN",
	                HUDPortraitSpriteName = "c_p_e_town_b",
	                HUDPortraitSpriteNameEnemy = "c_p_e_town_r",
	                HUDPortraitSpriteNameNeutral = "c_p_e_town_y",
					DISPortraitSpriteName = "dis_pc_e_town_x300",
	                NormalTokenSpriteName = "POI_TOWN_NORMAL",
	                SelectedTokenSpriteName = "POI_TOWN_SELECTED",
	                NeutralMaterialName = "Materials/Town_Yellow",
	                HighbornMaterialName = "Materials/Town_Blue",
	                DecayMaterialName = "Materials/Town_Red",
	                SupportRange = 0,
                    ScoreValue = 250,
	            };
	            structure8.Defenders.Killed += new Action<Actor>(structure8.OnDefenderKilled);
				return structure8;
				
			// Same configuration as Town apart from Type.
			case Constants.PoiType.Town_night:

	            Structure structure8b = new Structure(type)
	            {
					ActionType = Constants.PoiActionType.Capturable,
	                Name = StringTable.GetString("POI.NAME.TOWN"),
	                CombatSupport = null,
	                Defenders = Actor.CreateInstance(Constants.UnitType.PoiDefender),
	                SpawnUnitType = Constants.UnitType.None,
	                DialoguePortraitSpriteName = "TOWN",
	                HUDPortraitSpriteName = "c_p_e_town_b",
	                HUDPortraitSpriteNameEnemy = "c_p_e_town_r",
	                HUDPortraitSpriteNameNeutral = "c_p_e_town_y",
					DISPortraitSpriteName = "dis_pc_e_town_x300",
	                NormalTokenSpriteName = "POI_TOWN_NORMAL",
	                SelectedTokenSpriteName = "POI_TOWN_SELECTED",
	                NeutralMaterialName = "Materials/Town_Yellow",
	                HighbornMaterialName = "Materials/Town_Blue",
	                DecayMaterialName = "Materials/Town_Red",
	                SupportRange = 0,
	                ScoreValue = 250,
	            };
	            structure8b.Defenders.Killed += new Action<Actor>(structure8b.OnDefenderKilled);
				return structure8b;
			// Ship sets no DISPortraitSpriteName, spawns nothing and keeps its materials on
			// capture.
			case Constants.PoiType.Ship:

	            Structure structure9 = new Structure(type)
	            {
					ActionType = Constants.PoiActionType.Capturable,
	                Name = StringTable.GetString("POI.NAME.SHIP"),
	                CombatSupport = null,
	                Defenders = Actor.CreateInstance(Constants.UnitType.PoiDefender),
	                SpawnUnitType = Constants.UnitType.None,
	                DialoguePortraitSpriteName = "SHIP",
	                HUDPortraitSpriteName = "c_p_e_boat",
	                NormalTokenSpriteName = "POI_SHIP_NORMAL",
	                SelectedTokenSpriteName = "POI_SHIP_SELECTED",
	                NeutralMaterialName = string.Empty,
	                HighbornMaterialName = string.Empty,
	                DecayMaterialName = string.Empty,
	                SupportRange = 0
	            };
	            structure9.Defenders.Killed += new Action<Actor>(structure9.OnDefenderKilled);
				return structure9;
			
            // Callers get null for every type not listed above.
            default:
                return null;
        }
    }
	#region ISerializable Methods
	/// <summary>
	/// Restores what Serialize writes, after the base class. Any exception inside the try, such as
	/// a missing key or a name that does not parse, is logged and returns false, and fields
	/// assigned before the failure keep their new values.
	/// </summary>
	public override bool Deserialize(Dictionary<string, object> dict)
    {
        // Deserialize the base class first
        base.Deserialize(dict);
        try
        {
            // Assigned through the property, so the value is clamped to RespawnTime. A saved 0
            // arriving while the current value is 1 runs SpawnUnit before the faction below is
            // restored.
            RespawnTimeRemaining = Convert.ToInt32(dict["RespawnTimeRemaining"]);
            string sValue = dict["Faction"] as string;
            // Faction and VisibleState are read as enum member names; a value that is not a string
            // or not a member name throws into the catch. The FactionType setter also recolours
            // the model and syncs any current defender.
            FactionType = (Constants.FactionType)Enum.Parse(typeof(Constants.FactionType), sValue);
            sValue = dict["VisibleState"] as string;
            VisibleState = (Constants.VisibleStates)Enum.Parse(typeof(Constants.VisibleStates), sValue);
            // Only deserialze the defender if we are neutral

                if (dict.ContainsKey("Defenders"))
                {
					// Serialize writes a Defenders entry only for a neutral structure. For any
					// other faction the defender is looked up by this structure's Tag instead of
					// being rebuilt.
					if(FactionType != Constants.FactionType.Neutral)
					{
						Defenders = MapManager.instance.FindDefenderByTag(Tag);
					}
					else
					{
                    	// For a neutral structure, the saved state is loaded into the defender
                    	// already held.
                    	Defenders.Deserialize((Dictionary<string, object>)dict["Defenders"]);
					}
                }
                else
                {
                    // Without a saved defender, one is looked up on the map by this structure's
                    // Tag.
                    Defenders = MapManager.instance.FindDefenderByTag(Tag);
                }
            // Grab the Associated actor
            if (dict.ContainsKey("AssociatedActor"))
            {
                // The saved value is the actor's tag. A found actor gets OnActorDied on both death
                // events, as in SpawnUnit; a tag with no match leaves AssociatedActor null.
                AssociatedActor = MapManager.instance.FindActorByTag((string)(dict["AssociatedActor"]));
                if (AssociatedActor != null)
                {
                    AssociatedActor.Killed += new Action<Actor>(OnActorDied);
                    AssociatedActor.KilledOutOfCombat += new Action<Actor>(OnActorDied);
                }
            }
            else if(AssociatedActor != null)
            {
				// No saved associated actor means the current one is discarded: it is removed from
				// its faction's list unless it is Neutral or None, then destroyed and released.
				if (AssociatedActor.FactionType != Constants.FactionType.Neutral && AssociatedActor.FactionType != Constants.FactionType.None)
				{
					Faction f = MapManager.instance.GetFaction(AssociatedActor.FactionType);
					f.RemoveActor(AssociatedActor);
				}
	            AssociatedActor.Destroy();
				AssociatedActor = null;
            }
        }
        catch
        {
            Logger.LogMessage("An error occurred deserializing POI " + FactionType + " " + Tag + ".", Logger.LogType.Warning);
            return false;
        }
        return true;
    }

    /// <summary>
    /// Serializes the Base class state into a dictionary
    /// </summary>
    /// <returns></returns>
    public override Dictionary<string, object> Serialize()
    {
        // Starts from the base dictionary and adds RespawnTimeRemaining, Faction and VisibleState,
        // which Deserialize reads back on every load.
        Dictionary<string, object> dict = base.Serialize();
        dict.Add("RespawnTimeRemaining", RespawnTimeRemaining);
        dict.Add("Faction", FactionType);
        dict.Add("VisibleState", VisibleState);
		// Refreshes the defender's tag from the current structure Tag before saving; nothing
		// happens when there is no defender.
		GenerateActorTag(Defenders);
        // When this entry is absent, Deserialize finds the defender by tag instead.
        if (FactionType == Constants.FactionType.Neutral && Defenders != null)
        {
            // Serialize the defenders when neutral as they won't be created by each client
            dict.Add("Defenders", Defenders.Serialize());
        }
        if (AssociatedActor != null)
        {
            // Only the actor's tag is stored; Deserialize resolves it back with FindActorByTag.
            dict.Add("AssociatedActor", AssociatedActor.Tag);
        }
        return dict;
    }
	#endregion
    #endregion
}
