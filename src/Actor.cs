/*
 * Models one unit on the map. It holds the unit's combat stats, hit points, squad size, faction
 * and cell, and drives its model, health bar, sounds and events. CreateInstance builds a preset
 * Actor for each unit type, and CreateGameObject then loads the model prefab, the health bar and
 * up to three squad-member children. Every hit point change goes through SetHitpoints, which
 * resizes the squad and refreshes the bar; TakeDamage_Combat scales damage by defence and calls
 * Kill once hit points reach zero. Interact checks CanInteractWith, then captures, boards, heals
 * or starts combat through MapManager, spending one action point. Serialize and Deserialize
 * round-trip the state through string-keyed dictionaries.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Bridaro.Common;

/// <summary>
/// Concrete map unit. The constructor is protected, so code outside the class hierarchy gets
/// instances through CreateInstance or through subclasses such as Hero, which playSound tests for.
/// </summary>
public class Actor : MapEntity
{
	#region Fields
	/// <summary>
	/// Backing field for ActionPointsRemaining, whose setter also refreshes the health bar's action
	/// marker.
	/// </summary>
	private int _actionPointsRemaining;
    /// <summary>
    /// Only written through SetHitpoints. That method caps it at MaxHitpoints but puts no floor
    /// under it, so damage can drive it below zero.
    /// </summary>
    private float _hitpoints;
    /// <summary>
    /// Written by the CellPosition setter only after the occupancy check. ToString reads it
    /// directly so that it does not go through the property.
    /// </summary>
    private Map.Cell _cellPosition;
    private bool _canUseSpell;
    /// <summary>
    /// True only while Deserialize runs. It makes SetHitpoints deactivate an actor whose loaded hit
    /// points are zero or less.
    /// </summary>
    private bool _deserializing = false;
    private bool _isInForest = false;
    /// <summary>
    /// Squad-member child objects, looked up by index 0 to 2. The list is null for single-model
    /// units, for PoiDefender and when any child is missing. AdjustSquadSize,
    /// AnimateSquadSizeChange and UpdateVisibility index it directly.
    /// </summary>
    private List<GameObject> _squadMembers;
    /// <summary>
    /// Squad size before the most recent change. AdjustSquadSize sets it, and
    /// AnimateSquadSizeChange compares it with SquadSize to decide which members play a death
    /// animation.
    /// </summary>
    private int _oldSquadSize;
    /// <summary>
    /// Backing field for HealthBar. SetForestShader and SetHitpoints read it directly.
    /// </summary>
    private UnitHealthBar healthBar;
    /// <summary>
    /// Starts at None, so the first assignment of any real faction counts as a change and registers
    /// the actor with that faction.
    /// </summary>
    private Constants.FactionType _faction = Constants.FactionType.None;
	#endregion

	#region Constructors

	/// <summary>
	/// Sets defaults that object initializers in CreateInstance may override. The stat accessors
	/// are not created here; each one comes into being when its setter first runs.
	/// </summary>
	protected Actor ()
	{
		Gender = "male";
		_isActive = true;
		_canUseSpell = true;
		SpellEffects = new List<Spell>();
		IdolEffects = new List<IdolEffect>();
        AttackHitTime = 0.25f;

        
        // The circle materials are static, so every actor shares them. The null checks mean only
        // the first construction loads them from Resources.
        if (HighbornCircleMaterial == null)
        {
            HighbornCircleMaterial = Resources.Load("Materials/UnitCircleBlue", typeof(Material)) as Material;
        }
        if (DecayCircleMaterial == null)
        {
            DecayCircleMaterial = Resources.Load("Materials/UnitCircleRed", typeof(Material)) as Material;
        }
		// Empty by default; only the ranged entries in CreateInstance set a projectile prefab
		// path.
		RangedAttackPrefab = string.Empty;
	}

	#endregion

	#region Events

	/// <summary>
	/// Raised by OnAttacked.
	/// </summary>
	public event Action<Actor> Attacked;
	/// <summary>
	/// Raised by OnAttacking, after the weapon sound for single-model units.
	/// </summary>
	public event Action<Actor> Attacking;

    // Called when the actor has just been done with combat.
    public Action<Actor> InitiatedCombat;


    // Called when an actor's attack animation is completed.
    public Action<Actor> AttackingOver;


    /// <summary>
    /// A public delegate field rather than an event, so other code can invoke or replace it.
    /// OnMoving plays footstep sounds only when a handler is attached.
    /// </summary>
    public Action<Actor, Map.Cell> Moving;
	public Action<Actor, Spell> CastingSpell;
	public Action<Actor, Spell> CastedSpell;
	/// <summary>
	/// Raised by OnKilled, the in-combat death path.
	/// </summary>
	public event Action<Actor> Killed;

    // Called when an actor is killed not in combat (IE a siege tower gets killed out of combat)
    public event Action<Actor> KilledOutOfCombat;

    // Called when an actor is first created on the map (hero travelling, etc)
    public event Action<Actor> Spawn;
	#endregion
	
	#region Properties

	/// <summary>
	/// IsMoving, Kill, TakeDamage_Combat and Interact dereference this without a null check, so it
	/// must be assigned before any of them runs.
	/// </summary>
	public ActorController Controller { get; set; }

    public UnitHealthBar HealthBar
    {
        get { return healthBar; }
        set { healthBar = value; }
    }

    /// <summary>
    /// Only some CreateInstance entries set this; all other types keep 0.
    /// </summary>
    public int ScoreValue { get; set; }

    /// <summary>
    /// While true, the CellPosition setter does not report the move to MapManager.OnActorMoved.
    /// </summary>
    public bool IsSpawning { get; set; }

    /// <summary>
    /// Shared by all actors. ChangeFaction puts the matching one on the unit's projector.
    /// </summary>
    private static Material DecayCircleMaterial = null;
    private static Material HighbornCircleMaterial = null;

    /// <summary>
    /// The setter forwards to SetForestShader, which changes only the health bar and not the model.
    /// </summary>
    public bool IsInForest
    {
        get { return _isInForest; }
        set { _isInForest = value; SetForestShader(_isInForest); }
    }

    /// <summary>
    /// Default 0.25 from the constructor. Types that do not set it in CreateInstance, such as Imp
    /// or Monk, keep that value.
    /// </summary>
    public float AttackHitTime { get; set; }

    public virtual string RangedAttackPrefab { get; set; }

	/// <summary>
	/// Only CreateInstance initializers set it; other types leave it null.
	/// </summary>
	public string CombatEffectName { get; protected set; }

	public Constants.DamageType DamageType { get; set; }

	/// <summary>
	/// CreateGameObject and ResetStats reset it to MovementRate.
	/// </summary>
	public int MovementPointsRemaining { get; set; }

	public bool IsHero { get; set; }

	public bool IsMechanical { get; set; }

	public bool IsMoving
	{
		// We TRY cancelling a move, so it is not guaranteed that we will be stopped after calling CancelMove().
		// So, in here we ACTUALLY ask the controller if we're finished moving.
		get { return Controller.IsMoving;}
	}

	/// <summary>
	/// Multiplier applied to physical damage in TakeDamage_Combat (damage × defence), so lower
	/// values mean less damage taken. Setting it builds a new AdjustableProperty, so any modifiers
	/// held by the old accessor are lost.
	/// </summary>
	public float PhysicalDefense
	{
		get { return PhysicalDefenseAccessor.FloatValue; }
		protected set { PhysicalDefenseAccessor = new AdjustableProperty(value); }
	}

	/// <summary>
	/// The getter of PhysicalDefense reads this, so it must be non-null before that getter is used.
	/// </summary>
	public AdjustableProperty PhysicalDefenseAccessor { get; set; }

	/// <summary>
	/// Multiplier for magical damage, used the same way as PhysicalDefense. The setter also
	/// replaces the accessor.
	/// </summary>
	public float MagicalDefense
	{
		get { return MagicalDefenseAccessor.FloatValue; }
		protected set { MagicalDefenseAccessor = new AdjustableProperty(value); }
	}

	public AdjustableProperty MagicalDefenseAccessor { get; set; }

	/// <summary>
	/// Upper bound of the distance test in CanInteractWith; MinAttackRange is the lower bound.
	/// </summary>
	public int MaxAttackRange { get; set; }

	/// <summary>
	/// Public setter, unlike the defence stats. It also replaces the accessor with a fresh one
	/// built from the value.
	/// </summary>
	public float MaxDamage {
		get { return MaxDamageAccessor.FloatValue; }
		set { MaxDamageAccessor = new AdjustableProperty(value); }
	}

	public Constants.MovementType MovementType { get; set; }

	public AdjustableProperty MaxDamageAccessor { get; set; }

	/// <summary>
	/// A plain auto-property and the divisor in DisplayHealth, SetHitpoints and AdjustSquadSize.
	/// Changing it does not re-cap Hitpoints or refresh the health bar.
	/// </summary>
	public float MaxHitpoints { get; set; }

	/// <summary>
	/// AdjustSquadSize and AnimateSquadSizeChange do nothing below 2. CreateGameObject looks up
	/// squad children only above 1.
	/// </summary>
	public int MaxSquadSize { get; set; }

	/// <summary>
	/// Replaces the accessor on every assignment, as MaxDamage does.
	/// </summary>
	public float MinDamage {
		get { return MinDamageAccessor.FloatValue; }
		set {
			MinDamageAccessor = new AdjustableProperty(value);
		}
	}

	public AdjustableProperty MinDamageAccessor { get; set; }
	public int MinAttackRange { get; set; }
	
	/// <summary>
	/// Reads the accessor as an int. The setter is protected, so outside code changes movement
	/// through MovementRateAccessor.
	/// </summary>
	public int MovementRate {
		get { return MovementRateAccessor.IntValue; }
		protected set { MovementRateAccessor = new AdjustableProperty(value); }
	}

	public AdjustableProperty MovementRateAccessor { get; set; }

	/// <summary>
	/// Serialize saves only the spell type names. ResetStats clears the list.
	/// </summary>
	public List<Spell> SpellEffects { get; set; }

	public List<IdolEffect> IdolEffects { get; set; }

	/// <summary>
	/// A plain property. AdjustSquadSize recomputes it from the hit point ratio, and ResetStats and
	/// Deserialize overwrite it directly.
	/// </summary>
	public int SquadSize { get; set; }

	public bool TakesEnvironmentalDamage { get; set; }

	public Constants.UnitType Type { get; set; }

	public virtual string WeaponSound { get; set; }
	public virtual string WeaponHitSound { get; set; }
	public virtual string HurtSound { get; set; }
	public virtual string DeathSound { get; set; }
	public string Gender { get; set; }

	/// <summary>
	/// Builds a new array on every read, so the shown values are current.
	/// </summary>
	public override string[] SelectionBoxInfo {
		get {
			return new string[] {
				string.Format("Movement Points: {0}", MovementPointsRemaining),
				string.Format("Attack Range: {0}", MaxAttackRange)		
			};
		}
	}

	/// <summary>
	/// Percentage of hit points, rounded up and floored at zero. Example: 31 of 60 gives 51.67,
	/// shown as 52; any negative hit points show 0.
	/// </summary>
	public override int DisplayHealth
	{
		get { return Mathf.Max(0, Mathf.CeilToInt(100 * this.Hitpoints/this.MaxHitpoints)); }
	}
	
	/// <summary>
	/// Convert.ToInt32 rounds a float to the nearest integer, with halves going to the even number.
	/// CanInteractWith compares these rounded values when deciding whether a target is at full
	/// health.
	/// </summary>
	public override int DisplayCurrentHitPoints { get { return Convert.ToInt32(Hitpoints); } }
	public override int DisplayMaximumHitPoints { get { return Convert.ToInt32(MaxHitpoints); } }

	/// <summary>
	/// Acts only on a real change. It leaves the old faction's roster, joins the new one and
	/// reskins the unit. Neutral and None are never registered with a Faction.
	/// </summary>
	public override Constants.FactionType FactionType {
		get { return _faction; }
		set {
            if (value != _faction)
            {
				// Unregister from the map manager as part of this faction, if applicable
				if (_faction != Constants.FactionType.Neutral && _faction != Constants.FactionType.None)
                {
					// GetFaction may return null; the null check skips unregistering in that case.
					Faction faction = MapManager.instance.GetFaction(_faction);
					if (faction != null)
                    {
						faction.RemoveActor(this); 
					}
				}

				// Assigned before registering and before ChangeFaction, because ChangeFaction
				// branches on FactionType.
				_faction = value;
				
				// Register with the map manager as part of this faction, if applicable
				if (_faction != Constants.FactionType.Neutral && _faction != Constants.FactionType.None)
                {
					Faction faction = MapManager.instance.GetFaction(_faction);
					if (faction != null)
                    {
						faction.AddActor(this);
					}
				}
		
                // Runs after _faction is updated, so the projector, materials and bar colour match
                // the new faction.
                ChangeFaction();

                // If this actor has a health bar, change the color to reflect the 
                // new faction.
                if (this.HealthBar != null)
                {
                    // Same rule as the ActionPointsRemaining setter: the marker shows only for
                    // Highborn units that have action points left.
                    HealthBar.HasAction = _faction == Constants.FactionType.Highborn && ActionPointsRemaining > 0;
                }
			}				
		}
	}

	#endregion
	
	#region Inherited Properties

	/// <summary>
	/// No lower bound. Interact decrements it, and CanInteractWith treats any value of zero or less
	/// as spent.
	/// </summary>
	public int ActionPointsRemaining 
	{ 
		get { return _actionPointsRemaining; }
		set
        {
			_actionPointsRemaining = value;

            // Update the alert cross above the unit, if they're able to attack and they're the player's control.
			if (this.HealthBar != null)
            {
                HealthBar.HasAction = _actionPointsRemaining > 0 && _faction == Constants.FactionType.Highborn;
			}
		}
	}

	/// <summary>
	/// Every write, including the -= in TakeDamage_Combat and Heal, goes through SetHitpoints. That
	/// caps the value, resizes the squad and refreshes the bar.
	/// </summary>
	public float Hitpoints
    { 
		get { return _hitpoints; }
		set { SetHitpoints(value); }
	}

	/// <summary>
	/// If the target cell holds another entity, the setter calls itself with MapManager's nearest
	/// open cell and returns, so the actor ends up there. Null clears the position without moving
	/// the transform.
	/// </summary>
	public override Map.Cell CellPosition
    { 
		get { return _cellPosition; }
		set
        {
			// Captured before the overwrite so that OnActorMoved receives both the old cell and
			// the new one.
			Map.Cell oldPos = _cellPosition;
			
            // Is the proposed position occupied by something already?
			if (value != null && value.Entity != null && value.Entity != this)
            {
				// The nested assignment checks occupancy again, so the chosen open cell goes
				// through the same path.
				CellPosition = MapManager.instance.NearestOpenCell(this, value);
				return;
			}

			_cellPosition = value;
			// GameObject may not exist yet before CreateGameObject. In that case only the logical
			// cell changes, and CreateGameObject later copies it to the transform.
			if (value != null && GameObject != null)
				GameObject.transform.position = value._worldPosition;
			
			// Moves made while spawning are kept off the map manager's move tracking.
			if (IsSpawning == false)
                MapManager.instance.OnActorMoved(this, oldPos, _cellPosition);
		} 
	}

	public bool CanUseSpell { 
		get { return _canUseSpell; }
		set { _canUseSpell = value; }
	}
	#endregion

    #region UINotifications
    
    // Called when the hud is hovering over an actor.
    public Action<Actor> ThoughtAbout { get; set; }

    // Called when the hud is no longer hovering over an actor.
    public Action<Actor> NoLongerThoughtAbout { get; set; }

    /// <summary>
    /// ThoughtAbout is a property, so assigning it with = replaces any earlier handler.
    /// </summary>
    public void OnThoughtOf()
    {
        if (ThoughtAbout != null)
        {
            ThoughtAbout(this);
        }
    }

    /// <summary>
    /// Mirror of OnThoughtOf for when the HUD stops hovering over the actor.
    /// </summary>
    public void OnNoLongerThoughtOf()
    {
        if (NoLongerThoughtAbout != null)
        {
            NoLongerThoughtAbout(this);
        }
    }
    #endregion
    #region OnMethods

    /// <summary>
    /// Virtual so subclasses can add reactions; the event is raised only if someone subscribed.
    /// </summary>
    protected virtual void OnAttacked()
    {
        if (Attacked != null)
            Attacked(this);
    }

    /// <summary>
    /// Units with a squad of one or fewer play the weapon sound here; squads of two or three skip
    /// it. The Attacking event is raised in either case.
    /// </summary>
    public virtual void OnAttacking()
	{
        if (SquadSize <= 1)
        {
            playSound(WeaponSound, true);
        }
		if (Attacking != null)
			Attacking(this);
	}

    /// <summary>
    /// Raises InitiatedCombat if a handler is assigned.
    /// </summary>
    public virtual void OnInitiatedCombat()
    {
        if (InitiatedCombat != null)
            InitiatedCombat(this);
    }
    /// <summary>
    /// Out-of-combat deaths play the death animation through Controller. IsActive is cleared in the
    /// callback that runs when the animation finishes, and KilledOutOfCombat is raised right after
    /// the call is made. In-combat deaths only go through OnKilled.
    /// </summary>
    public void Kill(bool outOfCombatDamage)
    {
        if (outOfCombatDamage)
        {
            Controller.PlayDeathAnimation(() =>
            {
                IsActive = false;
            });

            OnKilledOutOfCombat();
        }
        else
        {
            OnKilled();
        }
    }
    /// <summary>
    /// In order: logs, deselects, raises Killed, drops the HealthBar reference without destroying
    /// it, plays loss music for a Highborn unit, then refreshes forest visibility for the unit's
    /// faction.
    /// </summary>
    protected virtual void OnKilled()
	{
        Logger.LogMessage(this.ToString() + " died.", Logger.LogType.Combat);

        // Killed actors are never selected any more.
        OnDeselected();
		
        if (Killed != null)
        {
            Killed(this);
        }

        // Hide the health bar.
        HealthBar = null;

        // Loss music plays only when the dying unit belongs to Highborn.
        if (this.FactionType == Constants.FactionType.Highborn)
            {
                AudioManager.Instance.playSound("music/combat/loss/music_combat_loss_01", HBAudioType.Music);
            }
        // Update the forest visibility.
        Faction faction = MapManager.instance.GetFaction(this.FactionType);
        // GetFaction can return null, for example for factions that have no Faction object.
        if (faction != null)
        {
            faction.UpdateForestVisibility();
        }

    }

    /// <summary>
    /// Unlike OnKilled, this path empties the bar before dropping the reference, and it neither
    /// plays loss music nor refreshes forest visibility.
    /// </summary>
    protected virtual void OnKilledOutOfCombat()
    {
        Logger.LogMessage(this.ToString() + " died.", Logger.LogType.Combat);

        // Killed actors are never selected any more.
        OnDeselected();

        if (KilledOutOfCombat != null)
        {
            KilledOutOfCombat(this);
        }

        if (HealthBar != null)
        {
            // Set to 0 first so the bar shows empty before the actor forgets it.
            HealthBar.Value = 0f;
            HealthBar = null;
        }
    }

    /// <summary>
    /// MoveStarted, MoveEnded and WentIdle are settable properties; assigning one replaces its
    /// previous handler.
    /// </summary>
    public Action<Actor> MoveStarted { get; set; }

    public Action<Actor> MoveEnded { get; set; }

    public Action<Actor> WentIdle { get; set; }

    /// <summary>
    /// Raises MoveStarted if assigned.
    /// </summary>
    public virtual void OnStartedMovement()
    {
        if (MoveStarted != null)
        {
            MoveStarted(this);
        }
    }

    /// <summary>
    /// Raises MoveEnded if assigned.
    /// </summary>
    public virtual void OnEndedMovement()
    {
        if (MoveEnded != null)
        {
            MoveEnded(this);
        }
    }

    /// <summary>
    /// Raises WentIdle if assigned.
    /// </summary>
    public virtual void OnWentIdle()
    {
        if (WentIdle != null)
        {
            WentIdle(this);
        }
    }

    /// <summary>
    /// Plays a footstep clip for the entered cell's terrain, then raises Moving.
    /// UnityEngine.Random.Range(int, int) excludes its upper bound, so the suffix is 01 to 04.
    /// Other terrain types play nothing, and with no Moving handler no sound plays either.
    /// </summary>
    public virtual void OnMoving(Map.Cell cell)
    {
        if (Moving != null)
        {
            if (cell._terrainType == Map.TerrainType.Forest) AudioManager.Instance.playSound("map/mvt/forest/map_mvt_forest_0" + UnityEngine.Random.Range(1, 5), HBAudioType.SFX);
            else if (cell._terrainType == Map.TerrainType.Plains) AudioManager.Instance.playSound("map/mvt/plains/map_mvt_plains_0" + UnityEngine.Random.Range(1, 5), HBAudioType.SFX);
            else if (cell._terrainType == Map.TerrainType.Swamp) AudioManager.Instance.playSound("map/mvt/swamp/map_mvt_swamp_0" + UnityEngine.Random.Range(1, 5), HBAudioType.SFX);
            else if (cell._terrainType == Map.TerrainType.Rough) AudioManager.Instance.playSound("map/mvt/gravel/map_mvt_gravel_0" + UnityEngine.Random.Range(1, 5), HBAudioType.SFX);
            // Raised after the footstep sound, inside the same handler check.
            Moving(this, cell);
        }
    }

    #region OnSelectionMethods

    /// <summary>
    /// Only defers to the base implementation.
    /// </summary>
    public override void OnSelected()
    {
        base.OnSelected();
    }
    #endregion

    /// <summary>
    /// Raises Spawn if a handler is subscribed.
    /// </summary>
    protected virtual void OnSpawn() {
		if (Spawn != null)
			Spawn(this);
    }

    #endregion

    #region Methods
    /// <summary>
    /// Sets sound names and resets points, then lets the base create the GameObject. For types
    /// other than PoiDefender it then loads the "Actors/&lt;Type&gt;" prefab, parents it, adds a
    /// health bar, snaps to the cell and updates visibility. Finally it collects squad-member
    /// children.
    /// </summary>
    protected override void CreateGameObject()
    {
        // Lower-cased type name, e.g. Archer gives "archer". playSound uses it as a folder name.
        SoundType = this.Type.ToString().ToLower();

        WeaponSound = "weapon";
        WeaponHitSound = "weaponhit";
        HurtSound = "hurt";
        DeathSound = "death";

        // ActionPointsRemaining is set before the health bar exists, so the setter's bar update is
        // skipped here.
        MovementPointsRemaining = MovementRate;
		ActionPointsRemaining = 1;
        // Must run before the model work below, which parents the model to GameObject and reads
        // its transform.
        base.CreateGameObject();
        // Set after the base call, so these selection sounds are the ones left in place for
        // Militia and WildWorm.
        if (this.Type == Constants.UnitType.Militia)
        {
            SelectionSound = "actor/knight/selection";
        }
        if (this.Type == Constants.UnitType.WildWorm)
        {
            SelectionSound = "actor/fleshhorror/selection";
        }
		if (this.Type != Constants.UnitType.PoiDefender)
        {
			// The path comes from the enum name, e.g. Type Knight loads "Actors/Knight". If the
			// load fails, the unit gets no Model and no health bar; only an error is logged.
			var prefab = Resources.Load("Actors/" + Type) as GameObject;
            if(prefab == null)
            {
                Logger.LogMessage("Failed to load model prefab for actor type " + this.Type, Bridaro.Common.Logger.LogType.Error);
            }
            else {
                // The model is instantiated, placed at the root object's position and parented to
                // it, so the two move together.
                Model = (GameObject)UnityEngine.Object.Instantiate(prefab);
                Model.transform.position = GameObject.transform.position;
                Model.transform.parent = GameObject.transform;
                // The root takes the prefab's name. The squad-member lookup below builds child
                // names from it.
                GameObject.name = prefab.name;
                
                HealthBar = UnitHealthBar.AddUnitHealthBar(Model);
                if (HealthBar != null)
                {
                    // Initial fill is the hit point ratio, e.g. 60 of 60 gives 1.
                    HealthBar.Value = Hitpoints / MaxHitpoints;
                    // Monks show a cross as their action indicator.
                    HealthBar.DisplayCrossAsActionIndicator = this.Type == Constants.UnitType.Monk;
                }
            }
            
			// Snaps the root to the cell, since a CellPosition assigned before the GameObject
			// existed moved nothing.
			if (CellPosition != null)
            {
				GameObject.transform.position = CellPosition._worldPosition;
			}
			// Applies visibility now that the bar and model exist.
			UpdateVisibility();
		}
        else
        {
            // PoiDefender units get no model or bar here.
            HealthBar = null;
        }

        // Starts equal to SquadSize so no squad change is pending.
        _oldSquadSize = SquadSize;
        // For a root named N, the children N1, N2 and N3 become squad members 0, 1 and 2.
        if (MaxSquadSize > 1 && Type != Constants.UnitType.PoiDefender)
        {
            // Assumes that the gameobject name must be the same as its model.
            _squadMembers = new List<GameObject>();
            string s = GameObject.name;
            // Assumes that the hierarchy has not changed in the unit prefab!
            _squadMembers.Add(Utility.FindChildObject(GameObject, s + "1", true));
            _squadMembers.Add(Utility.FindChildObject(GameObject, s + "2", true));
            _squadMembers.Add(Utility.FindChildObject(GameObject, s + "3", true));
            // Sanity check on access all the add squad members.
            foreach (GameObject go in _squadMembers)
            {
                // One missing child discards the whole list, so code that guards on a null list
                // treats the unit as having no squad members.
                if (go == null)
                {
                    Logger.LogMessage("Failed to get squad unit objects for " + this.ToString(), Bridaro.Common.Logger.LogType.Warning);
                    // Setting the list to null is also what UpdateVisibility checks before
                    // indexing.
                    _squadMembers = null;
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Destroys the health bar component, then the root object. Unity carries out both destructions
    /// at the end of the current frame.
    /// </summary>
    public void Destroy() {
        if (HealthBar != null)
        {
            UnityEngine.Object.Destroy(HealthBar);
        }
		GameObject.Destroy (GameObject);
	}

    #region Audio methods

    // Plays one of the 4 sounds of the given type.
    public void playSound(string soundName, bool random)
    {

        // First tries a type folder: "actor/knight/" for Militia, "actor/fleshhorror/" for
        // WildWorm, otherwise NormalizedClassTypeName/SoundType/. If that play reports failure, it
        // retries a gender folder, using the flat "actor/<Gender>/" folder for heroes.
        string soundNameWithType;

        if (this.Type == Constants.UnitType.Militia)
        {
            soundNameWithType = "actor/knight/";
        }
        else if (this.Type == Constants.UnitType.WildWorm)
        {
            soundNameWithType = "actor/fleshhorror/";
        }
        else
        {
            soundNameWithType = NormalizedClassTypeName + "/" + SoundType + "/";
        }

        // The clip plays at the unit's current world position; a false result triggers the gender
        // fallback below.
        bool ret = AudioManager.Instance.play3DSound(soundNameWithType + soundName, this.GameObject.transform.position, random, HBAudioType.SFX);

        if (!ret)
        {
            // try the genericized name
            soundNameWithType = NormalizedClassTypeName + "/" + Gender + "/";

            // Heros are a special case where the FE folder is completely flat.
            if (this is Hero)
            {
                soundNameWithType = "actor/" + Gender + "/";
            }

            // The result of the second attempt is ignored; there is no further fallback.
            AudioManager.Instance.play3DSound(soundNameWithType + soundName, this.GameObject.transform.position, random, HBAudioType.SFX);
        }
    }

    // Plays individual (voiceover) sound
    public void playVoiceOver(string soundName)
    {

        // Voice-over clips come from a voice subfolder of the type folder and are always picked at
        // random. The fallback has no Hero special case.
        string soundNameWithType = string.Empty;
        soundNameWithType = NormalizedClassTypeName + "/" + SoundType + "/voice/";
        // Spam-level log of the requested clip and its folder.
        Logger.Spam("Actor.playVoiceOver({0}) playing from {1}", soundName, soundNameWithType);

        // 3D voice-over at the unit's position; a false result triggers the gender folder retry
        // below.
        bool ret = AudioManager.Instance.play3DSound(soundNameWithType + soundName, this.GameObject.transform.position, true, HBAudioType.SFX);


        if (!ret)
        {
            // try the genericized name
            soundNameWithType = NormalizedClassTypeName + "/" + Gender + "/";

            AudioManager.Instance.play3DSound(soundNameWithType + soundName, this.GameObject.transform.position, true, HBAudioType.SFX);
        }
    }
	#endregion

    #region SpellRelated
    /// <summary>
    /// No explicit cap here, but the Hitpoints setter caps at MaxHitpoints. Example: 50 of 60
    /// healed by 20 ends at 60.
    /// </summary>
    public void Heal(float healAmount)
    {
        Logger.LogMessage("Healing " + this + " for " + healAmount.ToString() + " hitpoints.",Logger.LogType.Verbose);
        Hitpoints = Hitpoints + healAmount;
    }

    /// <summary>
    /// Returns the requested amount, not the amount actually restored. Example: max 60, at 50,
    /// percentage 1 gives healAmount 60, hit points min(60, 110) = 60, and the return value 60.
    /// </summary>
    public float HealPercentage(float percentage)
    {
        Logger.LogMessage("Healing " + this + " by " + (percentage * 100.0f).ToString() + " percent",Logger.LogType.Verbose);

        float healAmount = percentage * MaxHitpoints;
        Hitpoints = Math.Min(MaxHitpoints,Hitpoints + healAmount);

        return healAmount;
    }
    #endregion

    #region Interaction methods

    

    /// <summary>
    /// Only the health bar is told; the model's materials are untouched.
    /// </summary>
    public void SetForestShader(bool isInForest)
    {
        if (healthBar != null)
        {
            healthBar.IsInForest = isInForest;
        }
    }
    /// <summary>
    /// Determines if this actor can interact with the given target.
    /// Interaction include healing, attacking and moving.
    /// </summary>
    /// <returns><c>true</c>, if with was caned interacted, <c>false</c> otherwise.</returns>
    /// <param name="target">The target that should be interacted with.</param>
    public bool CanInteractWith(MapEntity target)
    {
        // Don't attack non-existing targets.
        if (target == null || !target.IsActive)
        {
            // Null and inactive targets are rejected first, so the checks below can dereference
            // target.
            return false;
        }

        // Don't attack actors who aren't visible
        if (target is Actor && MapManager.instance.GetFaction(this.FactionType).VisibilityOf(target) != Constants.VisibleStates.Visible)
        {
            // Applies only to Actor targets. Visibility comes from the Faction object for this
            // actor's own faction, and its result is used without a null check.
            return false;
        }

        // Monks won't heal Structures.
        if (Type == Constants.UnitType.Monk && target is Structure)
        {
            // Monks are refused any Structure, before the port and interactable shortcut below.
            return false;
        }

        // The actor's destination can't be magically found yet, so use the current
        // position as the origin.
        int distance = Map.instance.Distance(target.CellPosition, CellPosition);

        // Ports and Interactables always interact in the same way, so no need to check the other stuff.
		if (target is Port || target is Interactable)
        {
			// Ports and Interactables need only adjacency and skip the action-point check, so a
			// unit with 0 points can still board or use them. The distance is measured from the
			// current cell.
			return distance == 1;
		}

		// Anything beyond this point requires an action point to do.
        if (ActionPointsRemaining <= 0)
        {
            // Ruins, structures and actors all require at least one action point.
            return false;
        }

        // Ruins just need to not be captured.
        if (target is Ruin)
        {
            // Ruins skip the attack-range window: an uncaptured ruin at distance 1 passes even for
            // a unit with MinAttackRange 2.
            if ((target as Ruin).HasBeenCaptured)
            {
                return false;
            }
            // Monsters need to be close enough to attack.
			return distance == 1;

        }


        // Out of the attack range? Not able to attack. :)
		// You can't attack monoliths from range either.
		if (distance > this.MaxAttackRange || distance < this.MinAttackRange || (target is Monolith && distance > 1))
        {
            // Distance must lie in [MinAttackRange, MaxAttackRange]. An Archer (1 to 2) passes at
            // 1 or 2 and fails at 3. A Catapult (2 to 3) fails at 1, so it can never reach the
            // adjacent neutral structures that the check below requires. Monoliths also need
            // adjacency.
            return false;
        }

        // Actor targets go through the faction rules; anything else falls to the structure branch.
        if (target is Actor)
        {
            // Monks can only heal their own team, monks can't heal themselves
            if ((Type == Constants.UnitType.Monk && target.FactionType != this.FactionType) ||
                (Type != Constants.UnitType.Monk && target.FactionType == this.FactionType))
            {
                // A Monk passes only for same-faction targets, and every other type only for
                // other-faction targets.
                return false;
            }

            // Monks can't heal themselves
            if(Type == Constants.UnitType.Monk && target.FactionType == this.FactionType && 
                target.DisplayCurrentHitPoints == target.DisplayMaximumHitPoints)
            {
                // Same-faction targets at full displayed health are refused. Because the display
                // values round, 59.6 of 60 counts as full. A Monk targeting itself is already
                // refused by the range test, since distance 0 is below its MinAttackRange of 1.
                return false;
            }
        }
        else // if(target is Structure)
        {
            // Can't attack your own team
            if (target.FactionType == this.FactionType)
            {
                // Non-actor targets of the same faction are refused.
                return false;
            }

            // Can't attack neutral towers, unless they're flipping them
            if (target.FactionType == Constants.FactionType.Neutral && distance != 1)
            {
                // Neutral non-actor targets need adjacency even for ranged units.
                return false;
            }
        }

        // Every check passed.
        return true;
    }
    /// <summary>
    /// Interacts with the given target.
    /// </summary>
    /// <param name="target">The target to interact with.</param>
    public void Interact(MapEntity target)
    {
        // Logs both names at the default log type.
        Logger.LogMessage(Name + " interacting with "+target.Name);
        // Distance from the current cell, used for the interactable shortcut below.
        int distance = Map.instance.Distance(target.CellPosition, CellPosition);

		// Adjacent Interactables are handled before CanInteractWith, with no visibility or
		// action-point check and no point spent.
		if (target is Interactable && distance == 1)
        {
			Interactable interactable = (target as Interactable);
			// The Interactable receives this actor and decides what happens.
			interactable.Interact(this);
			return;
		}
		#region Consume action stuff
		// Sanity check that we're actually able to interact.
		if (!CanInteractWith(target))
        {
			// Every other request is checked again here, and invalid ones return silently.
			return;
		}
        ((IMapModeHudView)MapManager.instance.hudView).ClearRangeSprites();
        // Same measurement as distance above, taken again after the range sprites are cleared.
        int distanceBetweenActors = Map.instance.Distance(target.CellPosition, this.CellPosition);

	    // Is the actor trying to capture a ruin?
		if (target is Ruin && distanceBetweenActors == 1)
        {
			// CanInteractWith already required an uncaptured, adjacent ruin.
			Ruin ruin = target as Ruin;
			if (!ruin.HasBeenCaptured)
            {
				// Capture(Structure) accepts a Ruin whatever its current faction.
				Capture (target as Ruin);
                // Capturing a ruin costs one action point.
                ActionPointsRemaining--;
			}
            // Returns even when the ruin turned out to be captured, so nothing else is tried.
            return;
		}
		#endregion
		#region InteractionStuff
		// Is the actor trying to board a boat?
		if (target is Port)
        {
			// Try to take the target port!
			MapManager.instance.DoBoatRide(this, target as Port);
			// Boarding goes through MapManager.DoBoatRide and spends no action point.
			return;
		}

        // Is the actor trying to attack a POI?
        else if (target is Structure)
        {
            // Structures: same-faction ones are ignored, adjacent Monoliths and neutral structures
            // are captured, and enemy-owned ones start combat.
            Structure structure = target as Structure;
            // Can't capture your own buildings or stuff you've captured
            if (structure.FactionType == this.FactionType)
            {
                // Also returns for a same-faction structure, even though CanInteractWith refuses
                // those first.
                return;
            }

            // Clears only the FromForest flag with AND NOT and keeps the other visibility flags,
            // so the unit loses forest cover when it acts on a structure.
            VisibleState &= ~Constants.VisibleStates.FromForest;

            // If it's a monolith, only melee units can capture it
            if (structure.Type == Constants.PoiType.Monolith && distanceBetweenActors ==1)
            {
                // Adjacent Monoliths are captured whatever their owner, since Capture allows
                // Monoliths from any faction.
                Capture(target as Structure);
                // Monolith capture costs one action point.
                ActionPointsRemaining--;
				// Stops here so the neutral and enemy cases below do not run as well.
				return;
            }

            // CanInteractWith already refuses non-adjacent neutral structures, so in practice this
            // branch is reached only at distance 1.
            if (structure.FactionType == Constants.FactionType.Neutral)
            {
                if (distanceBetweenActors == 1)
                {
                    // Capture turns the structure over to this actor's faction.
                    Capture(target as Structure);
                    // Neutral capture costs one action point.
                    ActionPointsRemaining--;
					return;
                }
            }
            else
            {
                // Enemy-owned structure: MapManager runs the combat, and the point is spent right
                // after it is started.
                MapManager.instance.InitiateCombat(this, structure);
                // The action point drops right after InitiateCombat is called.
                ActionPointsRemaining--;
				// Returns so the actor branch below is not considered.
				return;
            }
		} 
		
		// Is the actor trying to attack another actor?
		else if (target is Actor) 
        {
			// For Actor targets, a Monk heals same-faction units and any other type attacks
			// other-faction units.
			Actor actorTarget = target as Actor;
            
            // Is the interaction a healing action? Then heal.
            if (Type == Constants.UnitType.Monk && target.FactionType == this.FactionType)
            {
				// The heal clip plays as a 2D sound, not at the unit's position.
				AudioManager.Instance.playSound("spell/monk/heal/spell_monk_heal_01",HBAudioType.SFX);
                // The effect coroutine runs on MapManager's instance.
                MapManager.instance.StartCoroutine(ShowHealEffect(actorTarget));
                
                // A percentage of 1.0 restores MaxHitpoints worth, capped by the setter, so the
                // target ends at full health.
                actorTarget.HealPercentage(1.0f);
                // Display heal numbers
				actorTarget.Controller.CombatText.DisplayDamageText("Healed!\n", Constants.HudSpellTextColorHealing, Constants.HudSpellTextFloatySize);
                
                // Healing costs one action point.
                ActionPointsRemaining--;

				// Returns before the attack branch is considered.
				return;
            }
            // Otherwise, the interaction we want is to attack the target actor.
            else if (actorTarget.FactionType != this.FactionType)
            {
                // Attacking an actor also strips forest cover before combat starts.
                VisibleState &= ~Constants.VisibleStates.FromForest;
                // MapManager runs the combat between the two actors.
                MapManager.instance.InitiateCombat(this, actorTarget);

                // The attacker spends one action point once combat has been started.
                ActionPointsRemaining--;

                // Nothing follows in this method after combat is started.
                return;
            }
		}
        #endregion
	}

    /// <summary>
    /// Spawns the generic spell effect at the target's cell, waits 1.5 seconds, then destroys it.
    /// </summary>
    private IEnumerator ShowHealEffect(Actor target)
    {
        // Loaded from the particle effects path given in Constants.
        GameObject prefab = Resources.Load(string.Format("{0}GenericSpellEffect", Constants.ParticleEffectsPath)) as GameObject;
        // Instantiated fresh for each heal.
        GameObject vfx = UnityEngine.Object.Instantiate(prefab) as GameObject;
        // Placed at the target's cell, not at the healer's.
        vfx.transform.position = target.CellPosition._worldPosition;
        // The effect lasts 1.5 seconds before being removed.
        yield return new WaitForSeconds(1.5f);
        // Removes the instance spawned above.
        UnityEngine.Object.Destroy(vfx);
    }

    /// <summary>
    /// Neutral and None actors take nothing and show nothing, and the method returns 0. Otherwise
    /// damage × defence is applied rounded, but the unrounded value is returned. Example: 45
    /// physical against defence 0.75 gives 33.75, removes 34, shows "-34" and returns 33.75.
    /// </summary>
    public virtual float TakeDamage_Combat(float damage, Constants.DamageType damageType, bool outOfCombatDamage, bool isCrit)
    {
        // Stays 0 when the faction check below fails.
        float actualDamage = 0.0f;

        if (_faction != Constants.FactionType.Neutral && _faction != Constants.FactionType.None)
        {
            // The damage type picks which defence multiplier applies.
            switch (damageType)
            {
                case Constants.DamageType.Magical:
                    // Magical damage uses MagicalDefense.
                    actualDamage = damage * this.MagicalDefense;
                    break;
                case Constants.DamageType.Physical:
                    // Physical damage uses PhysicalDefense.
                    actualDamage = damage * this.PhysicalDefense;
                    break;
                default:
                    // Any other damage type deals 0 but still plays the hurt sound and shows "-0".
                    actualDamage = 0.0f;
                    break;
            }

			// Round the damage that is done.
            Hitpoints -= (float)Math.Round(actualDamage);

            // Checked after the setter has already run AdjustSquadSize. Since the setter puts no
            // floor under hit points, a killing blow can leave them negative.
            if (Hitpoints <= 0f)
            {
                Kill(outOfCombatDamage);
            }
            else
            {
                // Out-of-combat hits animate squad losses here; for combat hits the animation is
                // left to other code.
                if (outOfCombatDamage)
                {
                    // Runs with no completion callback.
                    AnimateSquadSizeChange(null);
                }
                // Hurt sound for any damage that leaves the unit alive.
                playSound(HurtSound, true);
            }
            // The crit text is shown before the damage number.
            if (isCrit)
            {
                Controller.CombatText.DisplayDamageText("Critical Hit!");
            }
			// Math.Round on a float rounds halves to even, e.g. 22.5 shows as "-22".
			Controller.CombatText.DisplayDamageText(string.Format("-{0}", Math.Round(actualDamage)));
        }

        // Unrounded product of damage and defence, or 0.
        return actualDamage;
    }

    /// <summary>
    /// Defaults to in-combat damage.
    /// </summary>
    public virtual float TakeDamage(float damage, Constants.DamageType damageType)
    {
        return TakeDamage(damage, damageType, false);
    }
	
    /// <summary>
    /// Never a critical hit on this path.
    /// </summary>
    public virtual float TakeDamage(float damage, Constants.DamageType damageType, bool outOfCombatDamage)
    {
        // Forwards with isCrit false.
        return TakeDamage_Combat(damage, damageType, outOfCombatDamage, false);
    }

    /// <summary>
    /// Requires adjacency. Neutral structures, Ruins and Monoliths pass to this actor's faction;
    /// any other case only logs an error.
    /// </summary>
    public virtual void Capture(Structure structure)
    {
        // Are we attempting to capture a structure that is non-adjascent?
        if (Map.instance.Distance(CellPosition, structure.CellPosition) > 1)
        {
            // Non-adjacent captures return without logging.
            return;
        }

		if (structure.FactionType == Constants.FactionType.Neutral || structure is Ruin || structure is Monolith)
        {
            // The structure's new owner is this actor's current faction.
            structure.Capture(this.FactionType);
        }
        else
        {
            // Logged as an error, and nothing changes.
            Logger.LogMessage("Attempted to capture a POI that is not neutral.", Logger.LogType.Error);
        }
    }
    #endregion

    #region Game object methods

    // Sets the game object to the correct state based off squad size.
    public void AdjustSquadSize()
    {
        // A squad of 0 is already gone and single-model units have nothing to show, so both leave
        // the method.
        if (SquadSize == 0 || MaxSquadSize < 2)
        {
            return;
        }
        // Only logs; a null list fails later when members are indexed.
        if (_squadMembers == null || _squadMembers[0] == null)
        {
            Logger.LogMessage("Squad member list is null for " + this.ToString());
        }
        // Ratio of current to maximum hit points, e.g. 30 of 60 gives 0.5.
        float remainingHealthFactor = Hitpoints/MaxHitpoints;
		
        // For MaxSquadSize 3 the exact size is 3 × ratio + 1. Full health gives 4, clamped to 3.
        // At 40 hit points of 60 it gives 3; at 20 it gives 2; at 0 it gives 1. A squad of 0 needs
        // negative hit points, since the int cast truncates toward zero.
        float exactSquadSize = MaxSquadSize * remainingHealthFactor;
            // Minimum squad size is 1.
		exactSquadSize++;

        // Records the pre-update size, so that AnimateSquadSizeChange later sees the previous
        // value in _oldSquadSize and the new one in SquadSize.
        if (_oldSquadSize != SquadSize)
        {
            _oldSquadSize = SquadSize;
        }
        int newSquadSize = (int)exactSquadSize;
        // Unchanged size returns early, skipping the clamps, activation and log.
        if (newSquadSize != _oldSquadSize)
        {
            SquadSize = newSquadSize;
        }
        else
        {
            return;
        }
        // Full health yields MaxSquadSize + 1, which is trimmed here.
        if (SquadSize > MaxSquadSize)
        {
            SquadSize = MaxSquadSize;
        }
        // Below -1 the truncated value goes negative, e.g. -60 of 60 gives -2, clamped to 0.
        if (SquadSize < 0)
        {
            SquadSize = 0;
        }
        // Only growth activates members, and only while visible. Shrinking is shown by
        // AnimateSquadSizeChange.
        if (SquadSize > _oldSquadSize && IsVisible)
        {
            // Growing to three turns all three members back on.
            if (SquadSize == 3)
            {
                _squadMembers[0].SetActiveRecursively(true);
                _squadMembers[1].SetActiveRecursively(true);
                _squadMembers[2].SetActiveRecursively(true);
            }
            // Growing to two turns on the first two members.
            if (SquadSize == 2)
            {
                if (_squadMembers == null || _squadMembers[0] == null)
                {
                    Logger.LogMessage("Squad member list is null for " + this + ". Old squad size is "+_oldSquadSize);
                }
                _squadMembers[0].SetActiveRecursively(true);
                _squadMembers[1].SetActiveRecursively(true);
            }
        }

        // Verbose log of the new size.
        Logger.LogMessage(this.FactionType.ToString() + " " + this.Name + " squad size adjusted to " + SquadSize, Bridaro.Common.Logger.LogType.Verbose);
    }

    // Animates any differences from squad size.
    public void AnimateSquadSizeChange(ActorController.AnimationFinishedCallback callback)
    {
        // Single-model units and PoiDefender have no members to animate, so the callback runs at
        // once.
        if (MaxSquadSize < 2 || Type == Constants.UnitType.PoiDefender)
        {
            if (callback != null)
            {
                callback();
            }
            return;
        }

		// Callback for the death animation of member 0. It restores paralysed looks, hides all
		// three members, then hands over to the caller's callback.
		ActorController.AnimationFinishedCallback c1 = () =>
        {
			if (Controller.IsParalyzed)
           	{
            // Undoes the paralysed look on each member before it is hidden.
            UnparalyzeOneUnit(_squadMembers[0]);
            UnparalyzeOneUnit(_squadMembers[1]);
            UnparalyzeOneUnit(_squadMembers[2]);
			}
		   // All three members are deactivated once the squad is gone.
		   _squadMembers[0].SetActiveRecursively(false);
           _squadMembers[1].SetActiveRecursively(false);
           _squadMembers[2].SetActiveRecursively(false);
            if (callback != null)
           {
                callback();
           }
		};

		// Used when members 1 and 2 die; it hides both.
		ActorController.AnimationFinishedCallback c2 = () =>
       	{
			if (Controller.IsParalyzed)
       		{
              // Members 1 and 2 get their normal look back first.
              UnparalyzeOneUnit(_squadMembers[1]);
              UnparalyzeOneUnit(_squadMembers[2]);
			}
           // Hides members 1 and 2 and keeps member 0.
           _squadMembers[1].SetActiveRecursively(false);
           _squadMembers[2].SetActiveRecursively(false);
            if (callback != null)
            {
                callback();
            }
		};

		// Used when only member 2 dies.
		ActorController.AnimationFinishedCallback c3 = () =>
        {
			if (Controller.IsParalyzed)
            {
				 // Only member 2's look is restored.
				 UnparalyzeOneUnit(_squadMembers[2]);
			}
			 // Hides member 2 only.
			 _squadMembers[2].SetActiveRecursively(false);
            if (callback != null)
            {
                callback();
            }
		};
		
		// A full squad plays no animation; all members are shown and the callback runs at once.
		if (SquadSize == 3)
        {
			// We're going from one unit to..
			_squadMembers[0].SetActiveRecursively(true);
			_squadMembers[1].SetActiveRecursively(true);
			_squadMembers[2].SetActiveRecursively(true);
			
            if (callback != null)
            {
                callback();
            }
		}
		
		else if (SquadSize == 2) {
			// We're going from three units to two units
			_squadMembers[0].SetActiveRecursively(true);
			_squadMembers[1].SetActiveRecursively(true);
			
			// From 3 to 2, member 2 dies and c3 hides it. From any other old size the callback
			// runs at once.
			if (_oldSquadSize == 3)
            {
                playSound(DeathSound, true);
                // The death animation runs on member 2 alone.
                Controller.PlaySingleAnimation(_squadMembers[2], "Death", c3);
			}
            else if(callback != null)
            {
                callback();
            }
		}
		
		else if (SquadSize == 1)
        {
			//unit size is either 1 --> 1 or 3 --> 1 or 2 --> 1
			_squadMembers[0].SetActiveRecursively(true);
			// From 3 to 1, members 2 and 1 die together. Only member 1's animation carries c2,
			// which hides both, so the caller's callback runs once.
			if (_oldSquadSize == 3)
            {
                playSound(DeathSound, true);
                // No callback here; member 1's animation below carries it.
                Controller.PlaySingleAnimation(_squadMembers[2], "Death", null);
                Controller.PlaySingleAnimation(_squadMembers[1], "Death", c2);
			} else if (_oldSquadSize == 2) {
                // From 2 to 1, only member 1 dies.
                playSound(DeathSound, true);
                Controller.PlaySingleAnimation(_squadMembers[1], "Death", c2);
			} else if (callback != null) {
                callback();
            }
		}

		else if (SquadSize == 0) {
			// The squad is wiped out: every remaining member dies, and only member 0's animation
			// carries c1.
			if (_oldSquadSize == 3) {
                playSound(DeathSound, true);
				Controller.PlaySingleAnimation(_squadMembers[2], "Death", null);
				Controller.PlaySingleAnimation(_squadMembers[1], "Death", null);
                Controller.PlaySingleAnimation(_squadMembers[0], "Death", c1);
			
			} else if (_oldSquadSize == 2) {
                // From 2 to 0, members 1 and 0 die.
                playSound(DeathSound, true);
				Controller.PlaySingleAnimation(_squadMembers[1], "Death", null);
                Controller.PlaySingleAnimation(_squadMembers[0], "Death", c1);

			} else if (_oldSquadSize == 1) {
                // From 1 to 0, only member 0 dies.
                playSound(DeathSound, true);
				Controller.PlaySingleAnimation(_squadMembers[0], "Death", c1);
			} else if (callback != null) {
                callback();
            }
		}
    }

	// Does NOT change color of mesh.
	void UnparalyzeOneUnit(GameObject go)
    {
		// Switches every primary renderer to the VertexLit shader at alpha 0.3 and keeps its
		// colour. Reading renderer.material gives each renderer its own material instance.
		List<Renderer> primaryRenderer = Utility.GetPrimaryRenderer(go);
		foreach(Renderer renderer in primaryRenderer)
        {
			// The shader is swapped on each primary renderer.
			renderer.material.shader = Shader.Find("VertexLit");
			// Keeps RGB and sets alpha to 0.3.
			renderer.material.SetColor("_Color",new Color(renderer.material.color.r, renderer.material.color.g, renderer.material.color.b,0.3f));
		}
	}

    /// <summary>
    /// Order matters: store and cap, resize the squad from the new value, then refresh the bar,
    /// then handle a zero-or-less load.
    /// </summary>
    private void SetHitpoints(float value)
    {
        // Stored before the cap so the capped value is what AdjustSquadSize reads.
        _hitpoints = value;
        if (_hitpoints > MaxHitpoints)
        {
            _hitpoints = MaxHitpoints;
        }
        // Needs the updated _hitpoints, because it derives the squad size from the ratio.
        AdjustSquadSize();

        if (HealthBar != null)
        {
            // Bar fill is the hit point ratio.
            HealthBar.Value = _hitpoints / MaxHitpoints;
            // Color.Lerp clamps its factor to [0, 1]. Half health gives (0.5, 0.5, 0), and
            // negative health gives pure red.
            HealthBar.HealthForeground.color = Color.Lerp(Color.red, Color.green, healthBar.Value);
            // The bar follows IsVisible for every type except PoiDefender.
            if(Type != Constants.UnitType.PoiDefender)
            {
                HealthBar.LogicallyVisible = IsVisible;
            }
        }

        // Only during Deserialize does a loaded value of zero or less deactivate the actor.
        if (value <= 0f && _deserializing == true)
        {

            IsActive = false;
        }
    }

    /// <summary>
    /// Deselects, then for Decay or Highborn sets the projector circle, swaps skinned mesh
    /// materials and colours the bar. Any other faction, including None, only gets the neutral bar
    /// colour.
    /// </summary>
    protected virtual void ChangeFaction()
    {
        // Deselects the unit before reskinning it.
        OnDeselected();

        // DECAY
        if (FactionType == Constants.FactionType.Decay)
        {
            // Finds the projector child by the name "UnitProjector".
            GameObject unitProjector = Utility.FindChildObject(GameObject, "UnitProjector", true);
            if (unitProjector != null)
            {
                // Decay units get the shared red circle material.
                unitProjector.GetComponent<Projector>().material = DecayCircleMaterial;
            }
            // Types with an empty material name keep their current materials.
            if (DecayMaterialName != string.Empty)
            {
                // The include-inactive flag means hidden squad members are reskinned too.
                foreach (SkinnedMeshRenderer smr in Model.GetComponentsInChildren<SkinnedMeshRenderer>(true))
                {
                    // The material is loaded again for each renderer.
                    smr.material = Resources.Load(DecayMaterialName) as Material;
                }
            }

            // set healthbar color
            if (HealthBar != null)
            {
                // Enemy colour for Decay.
                HealthBar.HealthForeground.color = Constants.EnemyHealthBarColor;
            }
        }

        // HIGHBORN
        else if (FactionType == Constants.FactionType.Highborn)
        {
            // Same projector lookup as the Decay branch.
            GameObject unitProjector = Utility.FindChildObject(GameObject, "UnitProjector", true);
            if (unitProjector != null)
            {
                // Highborn units get the shared blue circle material.
                unitProjector.GetComponent<Projector>().material = HighbornCircleMaterial;
            }
            // The material swap is skipped when the Highborn material name is empty.
            if (HighbornMaterialName != string.Empty)
            {
                // Hidden squad members are included here too.
                foreach (SkinnedMeshRenderer smr in Model.GetComponentsInChildren<SkinnedMeshRenderer>(true))
                {
                    // The material is loaded again for each renderer, as in the Decay branch.
                    smr.material = Resources.Load(HighbornMaterialName) as Material;
                }
            }

            // set healthbar color
            if (HealthBar != null)
            {
                // Friendly colour for Highborn.
                HealthBar.HealthForeground.color = Constants.FriendlyHealthBarColor;
            }
        }

        // NEUTRAL
        else // Neutral
        {
            // set healthbar color
            if (HealthBar != null)
            {
                // Any other faction, including None, gets the neutral bar colour.
                HealthBar.HealthForeground.color = Constants.NeutralHealthBarColor;
            }
        }
    }
	#endregion

	#region ToString
	// Add details about the cell itself, if applicable.
	public override string ToString()
    {
        // Faction then name, followed by the cell coordinates when the actor is placed.
        string s = this.FactionType.ToString() + " " + this.Name;
		// Reads the backing field, so unplaced actors print no coordinates.
		if (_cellPosition != null) {
			// Coordinates are appended in parentheses.
			s += string.Format(" ({0}, {1})", _cellPosition.x, _cellPosition.y);
		}
        // Used in log messages throughout the class.
        return s;
	}
    #endregion

    /// <summary>
    /// Each stat setter replaces its accessor with a new one built from the value given. Damage and
    /// defence go back to their base values, so modifiers applied through the accessors are
    /// discarded.
    /// </summary>
    public void ResetStats()
    {
        // Must run while the accessors exist, since their BaseValue seeds the replacements.
        MinDamage = MinDamageAccessor.BaseValue;
        // Same reset for maximum damage.
        MaxDamage = MaxDamageAccessor.BaseValue;
        // Runs before SquadSize is reset. AdjustSquadSize sees the old squad size here, and the
        // line resetting SquadSize then overwrites whatever it computed.
        this.Hitpoints = this.MaxHitpoints;
        // Defences are rebuilt from their base values.
        this.PhysicalDefense = PhysicalDefenseAccessor.BaseValue;
        this.MagicalDefense = MagicalDefenseAccessor.BaseValue;
        // The squad is reset to full strength.
        this.SquadSize = this.MaxSquadSize;
        // The base value is truncated to int.
        this.MovementRate = (int)MovementRateAccessor.BaseValue;
        // One action point, as CreateGameObject gives.
        ActionPointsRemaining = 1;
        // Runs after MovementRate so it picks up the reset rate.
        MovementPointsRemaining = MovementRate;
        // Both effect lists are emptied.
        SpellEffects.Clear();
        IdolEffects.Clear();

        // Rebuilds a bar only when one is missing, for example after a kill, and the model is
        // there.
        if ((this.HealthBar == null) && (this.Model != null))
        {
            this.HealthBar = UnitHealthBar.AddUnitHealthBar(this.Model);
            // Monk again shows the cross indicator.
            this.HealthBar.DisplayCrossAsActionIndicator = this.Type == Constants.UnitType.Monk;
            // Starts full, matching the reset hit points.
            this.HealthBar.Value = 1;

            // Every non-Highborn faction, Neutral included, gets the enemy colour here, unlike
            // ChangeFaction.
            if (this.FactionType == Constants.FactionType.Highborn)
            {
                // Friendly colour for Highborn.
                HealthBar.HealthForeground.color = Constants.FriendlyHealthBarColor;
            }
            else
            {
                // Enemy colour for every other faction.
                HealthBar.HealthForeground.color = Constants.EnemyHealthBarColor;
            }
        }
    }
    
    #region Inherited Methods
    /// <summary>
    /// After the base update, shows the bar, members and run animation to match IsVisible.
    /// </summary>
    protected override void UpdateVisibility()
    {
        // The base update runs first, and IsVisible is read only after it.
        base.UpdateVisibility();
        if (HealthBar != null)
        {
            // Bar visibility follows IsVisible.
            HealthBar.LogicallyVisible = IsVisible;
        }
        // Update squad member visibilities based off squad size.
        if (IsVisible && MaxSquadSize > 1 && _squadMembers != null)
        {
            // Member i is active exactly when SquadSize ≥ i + 1, e.g. SquadSize 2 shows members 0
            // and 1 and hides member 2.
            for(int i = 0; i < 3; ++i)
            {
                // Shows members up to SquadSize and hides the rest.
                _squadMembers[i].SetActiveRecursively(SquadSize >= (i + 1));
            }
        }

		// Controller is checked before IsMoving because IsMoving dereferences it.
		if (IsVisible && Controller != null && IsMoving) {
			// Resumes the run animation for a unit that becomes visible mid-move.
			Controller.PlayAnimation("Run");
		}
    }

	/// <summary>
	/// Returns a new preset Actor for each listed type, or null. In every entry MaxHitpoints is set
	/// before Hitpoints, because SetHitpoints caps at the still-zero maximum otherwise. SquadSize
	/// comes later, so AdjustSquadSize returns early during construction.
	/// </summary>
	public static Actor CreateInstance(Constants.UnitType type) {
		// Each case below is one preset.
		switch (type)
        {
			
		// Ranged at distance 1 to 2, with a projectile prefab and a score value of 500.
		case Constants.UnitType.Archer:
			// The initializers run after the protected constructor, so any values they list
			// override its defaults.
			return new Actor
            {
                Name = StringTable.GetString("SQUAD.NAME.ARCHERS"),
                Type = type,
                MovementType = Constants.MovementType.Ground,
                IsHero = false,
                VisibleState = Constants.VisibleStates.Visible,
                IsMechanical = false,
                MinAttackRange = 1,
                MaxAttackRange = 2,
                MovementRate = 6,
                TakesEnvironmentalDamage = true,
                DamageType = Constants.DamageType.Physical,
                MinDamage = 45,
                MaxDamage = 45,
                MaxHitpoints = 60f,
                Hitpoints = 60f,
                PhysicalDefense = 0.5f,
                MagicalDefense = 0.75f,
                MaxSquadSize = 3,
                SquadSize = 3,
                AttackHitTime = 0.95f,
                DialoguePortraitSpriteName = "UI/DialogPortraits/Character_01_x512",
                HUDPortraitSpriteName = "c_p_archer_b",
                HUDPortraitSpriteNameEnemy = "c_p_archer_r",
                DISPortraitSpriteName = "dis_pc_archer_x300",
                HighbornMaterialName = "Materials/Archers_Highborn",
                DecayMaterialName = "Materials/Archers_Decay",
                CombatEffectName = Constants.ParticleEffectsPath + "ArcherEffect",
                RangedAttackPrefab = "Projectiles/ArcherAttack",
                ScoreValue = 500
            };
		// MinAttackRange 2 means it cannot attack adjacent targets or capture adjacent neutral
		// structures, though it can still take ruins.
		case Constants.UnitType.Catapult:
			// Mechanical, single model, three movement points short of the fastest presets.
			return new Actor
            {
                Name = StringTable.GetString("SQUAD.NAME.CATAPULT"),
                Type = type,
                MovementType = Constants.MovementType.Ground,
                IsHero = false,
                VisibleState = Constants.VisibleStates.Visible,
                IsMechanical = true,
                MinAttackRange = 2,
                MaxAttackRange = 3,
                MovementRate = 4,
                TakesEnvironmentalDamage = true,
                DamageType = Constants.DamageType.Physical,
                MinDamage = 50,
                MaxDamage = 50,
                MaxHitpoints = 75f,
                Hitpoints = 75f,
                PhysicalDefense = 1.0f,
                MagicalDefense = 0.5f,
                MaxSquadSize = 1,
                SquadSize = 1,
                AttackHitTime = 0.95f,
                DialoguePortraitSpriteName = "UI/DialogPortraits/Character_01_x512",
                HUDPortraitSpriteName = "c_p_e_catapult_b",
                HUDPortraitSpriteNameEnemy = "c_p_e_catapult_r",
                DISPortraitSpriteName = "dis_catapult_x300",
                HighbornMaterialName = "Materials/Catapult_Highborn",
                DecayMaterialName = "Materials/Catapult_Decay",
                CombatEffectName = Constants.ParticleEffectsPath + "CatapultEffect",
                RangedAttackPrefab = "Projectiles/CatapultAttack"
            };
		// Empty material names, so ChangeFaction leaves its materials alone. It has no enemy HUD
		// portrait.
		case Constants.UnitType.Dwarf:
			// Deals magical damage in melee.
			return new Actor
            {
                Name = StringTable.GetString("SQUAD.NAME.DWARVES"),
                Type = type,
                MovementType = Constants.MovementType.Ground,
                IsHero = false,
                VisibleState = Constants.VisibleStates.Visible,
                IsMechanical = false,
                MinAttackRange = 1,
                MaxAttackRange = 1,
                MovementRate = 5,
                TakesEnvironmentalDamage = true,
                DamageType = Constants.DamageType.Magical,
                MinDamage = 55,
                MaxDamage = 55,
                MaxHitpoints = 60f,
                Hitpoints = 60f,
                PhysicalDefense = 0.75f,
                MagicalDefense = 0.5f,
                MaxSquadSize = 3,
                SquadSize = 3,
                AttackHitTime = 0.55f,
                DialoguePortraitSpriteName = "UI/DialogPortraits/c_dwarf_01",
                HUDPortraitSpriteName = "c_p_dwarf",
                DISPortraitSpriteName = "dis_pc_dwarf_x300",
                HighbornMaterialName = string.Empty,
                DecayMaterialName = string.Empty
			};
		// Flying and immune to environmental damage.
		case Constants.UnitType.Flyer:
			// Both defences at 1, so it takes damage unreduced.
			return new Actor
            {
                Name = StringTable.GetString("SQUAD.NAME.FLYERS"),
                Type = type,
                MovementType = Constants.MovementType.Flying,
                IsHero = false,
                VisibleState = Constants.VisibleStates.Visible,
                IsMechanical = false,
                MinAttackRange = 1,
                MaxAttackRange = 1,
                MovementRate = 8,
                TakesEnvironmentalDamage = false,
                DamageType = Constants.DamageType.Physical,
                MinDamage = 45,
                MaxDamage = 45,
                MaxHitpoints = 45f,
                Hitpoints = 45f,
                PhysicalDefense = 1f,
                MagicalDefense = 1f,
                MaxSquadSize = 3,
                SquadSize = 3,
                AttackHitTime = 0.65f,
                DialoguePortraitSpriteName = "UI/DialogPortraits/Character_01_x512",
                HUDPortraitSpriteName = "c_p_e_copter_b",
                HUDPortraitSpriteNameEnemy = "c_p_e_copter_r",
                DISPortraitSpriteName = "dis_copter_x300",
                HighbornMaterialName = "Materials/Flyers_Highborn",
                DecayMaterialName = "Materials/Flyers_Decay",
                RangedAttackPrefab = "Projectiles/CopterAttack"
            };
		// Female, so the gender fallback in playSound and playVoiceOver uses the female folder.
		case Constants.UnitType.Gorgon:
			// Ranged at distance 1 to 2, with a combat effect and a projectile.
			return new Actor
            {
                Name = StringTable.GetString("SQUAD.NAME.GORGONS"),
                Type = type,
                Gender = "female",
                MovementType = Constants.MovementType.Ground,
                IsHero = false,
                VisibleState = Constants.VisibleStates.Visible,
                IsMechanical = false,
                MinAttackRange = 1,
                MaxAttackRange = 2,
                MovementRate = 3,
                TakesEnvironmentalDamage = true,
                DamageType = Constants.DamageType.Physical,
                MinDamage = 55,
                MaxDamage = 55,
                MaxHitpoints = 40f,
                Hitpoints = 40f,
                PhysicalDefense = 0.75f,
                MagicalDefense = 0.5f,
                MaxSquadSize = 1,
                SquadSize = 1,
                AttackHitTime = 0.8f,
                DialoguePortraitSpriteName = "UI/DialogPortraits/C_Gorgon_01x512",
                HUDPortraitSpriteName = "c_p_gorgon_1",
                DISPortraitSpriteName = "dis_pc_gorgon_2_x300",
                HighbornMaterialName = string.Empty,
                DecayMaterialName = string.Empty,
					CombatEffectName = Constants.ParticleEffectsPath + "GorgonEffect",
					RangedAttackPrefab = "Projectiles/GorgonAttack"
                };

            // No AttackHitTime, so the constructor's 0.25 stays.
            case Constants.UnitType.Imp:
			// Movement 8, among the highest of the presets.
			return new Actor
            {
                Name = StringTable.GetString("SQUAD.NAME.IMPS"),
                Type = type,
                MovementType = Constants.MovementType.Ground,
                IsHero = false,
                VisibleState = Constants.VisibleStates.Visible,
                IsMechanical = false,
                MinAttackRange = 1,
                MaxAttackRange = 1,
                MovementRate = 8,
                TakesEnvironmentalDamage = true,
                DamageType = Constants.DamageType.Physical,
                MinDamage = 65,
                MaxDamage = 65,
                MaxHitpoints = 30f,
                Hitpoints = 30f,
                PhysicalDefense = 1f,
                MagicalDefense = 1f,
                MaxSquadSize = 3,
                SquadSize = 3,
                DialoguePortraitSpriteName = "UI/DialogPortraits/c_imp_01_x512",
                HUDPortraitSpriteName = "c_p_imp",
                DISPortraitSpriteName = "dis_pc_imp_x300",
                HighbornMaterialName = string.Empty,
                DecayMaterialName = string.Empty
            };
		// Score value 1000, the largest set by any preset.
		case Constants.UnitType.Knight:
			// Properties are listed in a different order here, but MaxHitpoints still precedes
			// Hitpoints.
			return new Actor
            {
                Name = StringTable.GetString("SQUAD.NAME.KNIGHTS"),
                Type = type,
                DamageType = Constants.DamageType.Physical,
                IsHero = false,
                VisibleState = Constants.VisibleStates.Visible,
                IsMechanical = false,
                PhysicalDefense = 0.5f,
                MagicalDefense = 0.75f,
                MaxAttackRange = 1,
                MaxDamage = 42f,
                MaxHitpoints = 70f,
                Hitpoints = 70f,
                MinAttackRange = 1,
                MinDamage = 42f,
                MovementRate = 5,
                MovementType = Constants.MovementType.Ground,
                TakesEnvironmentalDamage = true,
                MaxSquadSize = 3,
                SquadSize = 3,
                AttackHitTime = 0.35f,
                DialoguePortraitSpriteName = "UI/DialogPortraits/c_knight_01b_x512",
                HUDPortraitSpriteName = "c_p_knight_b",
                HUDPortraitSpriteNameEnemy = "c_p_knight_r",
                DISPortraitSpriteName = "dis_pc_knight_x300",
                HighbornMaterialName = "Materials/Knights_Highborn",
                DecayMaterialName = "Materials/Knights_Decay",
                ScoreValue = 1000
			};

		// Ranged magical unit with only 20 hit points and PhysicalDefense 1.25, so physical hits
		// are amplified.
		case Constants.UnitType.Wizard:
			// Single model with a combat effect and a projectile.
			return new Actor
            {
                Name = StringTable.GetString("SQUAD.NAME.WIZARD"),
                Type = type,
                MovementType = Constants.MovementType.Ground,
                IsHero = false,
                VisibleState = Constants.VisibleStates.Visible,
                IsMechanical = false,
                MinAttackRange = 1,
                MaxAttackRange = 2,
                MovementRate = 4,
                TakesEnvironmentalDamage = true,
                DamageType = Constants.DamageType.Magical,
                MinDamage = 55,
                MaxDamage = 55,
                MaxHitpoints = 20f,
                Hitpoints = 20f,
                PhysicalDefense = 1.25f,
                MagicalDefense = 1f,
                MaxSquadSize = 1,
                SquadSize = 1,
                AttackHitTime = 0.75f,
                DialoguePortraitSpriteName = "UI/DialogPortraits/c_wizard_fringe",
                HUDPortraitSpriteName = "c_p_fringe_wizard_1",
                HUDPortraitSpriteNameEnemy = "c_p_fringe_wizard_2",
                DISPortraitSpriteName = "dis_pc_wizard_fringe_x300",
                HighbornMaterialName = "Materials/FringeWizard_Highborn",
                DecayMaterialName = "Materials/FringeWizard_Decay",
                CombatEffectName = Constants.ParticleEffectsPath + "WizardEffect",
                RangedAttackPrefab = "Projectiles/FringeWizardAttack"
            };
		// playSound and CreateGameObject redirect this type to the knight sound folders.
		case Constants.UnitType.Militia:
			// Takes more magical damage (1.25) than physical (1).
			return new Actor
            {
                Name = StringTable.GetString("SQUAD.NAME.MILITIA"),
                Type = type,
                MovementType = Constants.MovementType.Ground,
                IsHero = false,
                VisibleState = Constants.VisibleStates.Visible,
                IsMechanical = false,
                MinAttackRange = 1,
                MaxAttackRange = 1,
                MovementRate = 5,
                TakesEnvironmentalDamage = true,
                DamageType = Constants.DamageType.Physical,
                MinDamage = 60,
                MaxDamage = 60,
                MaxHitpoints = 30f,
                Hitpoints = 30f,
                PhysicalDefense = 1f,
                MagicalDefense = 1.25f,
                MaxSquadSize = 3,
                SquadSize = 3,
                AttackHitTime = 0.55f,
                DialoguePortraitSpriteName = "UI/DialogPortraits/Character_01_x512",
                HUDPortraitSpriteName = "c_p_peasant_2",
                DISPortraitSpriteName = "dis_pc_peasant_x300",
                HighbornMaterialName = "Materials/Militia_Highborn",
                DecayMaterialName = "Materials/Militia_Decay"
            };
		// 150 hit points, the most of any preset, as a single model.
		case Constants.UnitType.MinotaurChampion:
			// Its name key does not use the SQUAD prefix.
			return new Actor
            {
                Name = StringTable.GetString("NAME.MINOTAUR"),
                Type = type,
                MovementType = Constants.MovementType.Ground,
                IsHero = false,
                VisibleState = Constants.VisibleStates.Visible,
                IsMechanical = false,
                MinAttackRange = 1,
                MaxAttackRange = 1,
                MovementRate = 4,
                TakesEnvironmentalDamage = true,
                DamageType = Constants.DamageType.Physical,
                MinDamage = 75,
                MaxDamage = 75,
                MaxHitpoints = 150f,
                Hitpoints = 150f,
                PhysicalDefense = 0.75f,
                MagicalDefense = 1.25f,
                MaxSquadSize = 1,
                SquadSize = 1,
                DialoguePortraitSpriteName = "UI/DialogPortraits/C_Minotaur_01_x512",
                HUDPortraitSpriteName = "c_p_minotaur",
                DISPortraitSpriteName = "dis_pc_minotaur_x300",
                HighbornMaterialName = string.Empty,
                DecayMaterialName = string.Empty
            };
		// Deals no damage, and Interact treats same-faction actors as heal targets. With 1 hit
		// point any damage that is not zeroed kills it.
		case Constants.UnitType.Monk:
			// Single model, movement 8.
			return new Actor
            {
                Name = StringTable.GetString("SQUAD.NAME.MONK"),
                Type = type,
                MovementType = Constants.MovementType.Ground,
                IsHero = false,
                VisibleState = Constants.VisibleStates.Visible,
                IsMechanical = false,
                MinAttackRange = 1,
                MaxAttackRange = 1,
                MovementRate = 8,
                TakesEnvironmentalDamage = false,
                DamageType = Constants.DamageType.Magical,
                MinDamage = 0,
                MaxDamage = 0,
                MaxHitpoints = 1f,
                Hitpoints = 1f,
                PhysicalDefense = 1f,
                MagicalDefense = 1f,
                MaxSquadSize = 1,
                SquadSize = 1,
                DialoguePortraitSpriteName = "UI/DialogPortraits/c_monk_01_x512",
                HUDPortraitSpriteName = "c_p_monk",
                DISPortraitSpriteName = "dis_pc_monk_x300",
                HighbornMaterialName = "Materials/Monk_Highborn",
                DecayMaterialName = "Materials/Monk_Decay"
            };
		// Cannot move. MaxSquadSize is 3, but CreateGameObject, AnimateSquadSizeChange and
		// SetHitpoints treat this type specially, giving it no model, no squad children and no bar
		// visibility updates.
		case Constants.UnitType.PoiDefender:
			// The initializer ends with a trailing comma, which C# allows.
			return new Actor
            {
                Name = StringTable.GetString("PoiDefender"),
                Type = type,
                MovementType = Constants.MovementType.Ground,
                IsHero = false,
                VisibleState = Constants.VisibleStates.Visible,
                IsMechanical = false,
                MinAttackRange = 1,
                MaxAttackRange = 1,
                MovementRate = 0,
                TakesEnvironmentalDamage = false,
                DamageType = Constants.DamageType.Physical,
                MinDamage = 40,
                MaxDamage = 40,
                MaxHitpoints = 52f,
                Hitpoints = 52f,
                PhysicalDefense = 0.75f,
                MagicalDefense = 0.75f,
                MaxSquadSize = 3,
                SquadSize = 3,
                DialoguePortraitSpriteName = "UI/DialogPortraits/Character_01_x512",
                HighbornMaterialName = string.Empty,
                DecayMaterialName = string.Empty,
            };
		// Ranged magical unit with a projectile.
		case Constants.UnitType.SkeletalMage:
			// Single model, range 1 to 2.
			return new Actor
            {
                Name = StringTable.GetString("SQUAD.NAME.SKELETAL_MAGES"),
                Type = type,
                MovementType = Constants.MovementType.Ground,
                IsHero = false,
                VisibleState = Constants.VisibleStates.Visible,
                IsMechanical = false,
                MinAttackRange = 1,
                MaxAttackRange = 2,
                MovementRate = 6,
                TakesEnvironmentalDamage = false,
                DamageType = Constants.DamageType.Magical,
                MinDamage = 50,
                MaxDamage = 50,
                MaxHitpoints = 30f,
                Hitpoints = 30f,
                PhysicalDefense = 1f,
                MagicalDefense = 0.5f,
                MaxSquadSize = 1,
                SquadSize = 1,
                AttackHitTime = 0.8f,
                DialoguePortraitSpriteName = "UI/DialogPortraits/c_spectre_01",
                HUDPortraitSpriteName = "c_p_spectre",
                DISPortraitSpriteName = "dis_pc_spectre_x300",
                HighbornMaterialName = string.Empty,
                DecayMaterialName = string.Empty,
					CombatEffectName = Constants.ParticleEffectsPath + "SkeletalMageEffect",
					RangedAttackPrefab = "Projectiles/SkeletonMageAttack"
                };
		// Melee squad of three with a score value of 500.
		case Constants.UnitType.Skeleton:
			// Takes half physical damage.
			return new Actor
            {
                Name = StringTable.GetString("SQUAD.NAME.SKELETONS"),
                Type = type,
                MovementType = Constants.MovementType.Ground,
                IsHero = false,
                VisibleState = Constants.VisibleStates.Visible,
                IsMechanical = false,
                MinAttackRange = 1,
                MaxAttackRange = 1,
                MovementRate = 5,
                TakesEnvironmentalDamage = false,
                DamageType = Constants.DamageType.Physical,
                MinDamage = 60,
                MaxDamage = 60,
                MaxHitpoints = 40f,
                Hitpoints = 40f,
                PhysicalDefense = 0.5f,
                MagicalDefense = 1f,
                MaxSquadSize = 3,
                SquadSize = 3,
                AttackHitTime = 0.35f,
                DialoguePortraitSpriteName = "UI/DialogPortraits/c_skeleton_01_x512",
                HUDPortraitSpriteName = "c_p_skeleton",
                DISPortraitSpriteName = "dis_pc_skeleton_x300",
                HighbornMaterialName = string.Empty,
                DecayMaterialName = string.Empty,
                ScoreValue = 500
            };
		// Female and ranged, using the fireball projectile.
		case Constants.UnitType.Sorceress:
			// AttackHitTime 1.0.
			return new Actor
            {
                Name = StringTable.GetString("SQUAD.NAME.SORCERESS"),
                Type = type,
                Gender = "female",
                MovementType = Constants.MovementType.Ground,
                IsHero = false,
                VisibleState = Constants.VisibleStates.Visible,
                IsMechanical = false,
                MinAttackRange = 1,
                MaxAttackRange = 2,
                MovementRate = 5,
                TakesEnvironmentalDamage = true,
                DamageType = Constants.DamageType.Magical,
                MinDamage = 50,
                MaxDamage = 50,
                MaxHitpoints = 60f,
                Hitpoints = 60f,
                PhysicalDefense = 0.75f,
                MagicalDefense = 0.5f,
                MaxSquadSize = 1,
                SquadSize = 1,
                AttackHitTime = 1.0f,
                DialoguePortraitSpriteName = "UI/DialogPortraits/c_sorceress_01_x512",
                HUDPortraitSpriteName = "c_p_sorceress",
                DISPortraitSpriteName = "dis_pc_sorceress_x300",
                HighbornMaterialName = "Materials/Sorceress_Highborn",
                DecayMaterialName = "Materials/Sorceress_Decay",
					CombatEffectName = Constants.ParticleEffectsPath + "SorceressEffect",
					RangedAttackPrefab = "Projectiles/DefaultAttackerFireball"
                };
		// Same 2 to 3 range window as the Catapult, so adjacent targets are out of reach.
		case Constants.UnitType.Tesla:
			// Mechanical, with magical damage.
			return new Actor
            {
                Name = StringTable.GetString("SQUAD.NAME.TESLA"),
                Type = type,
                MovementType = Constants.MovementType.Ground,
                IsHero = false,
                VisibleState = Constants.VisibleStates.Visible,
                IsMechanical = true,
                MinAttackRange = 2,
                MaxAttackRange = 3,
                MovementRate = 4,
                TakesEnvironmentalDamage = true,
                DamageType = Constants.DamageType.Magical,
                MinDamage = 50,
                MaxDamage = 50,
                MaxHitpoints = 75f,
                Hitpoints = 75f,
                PhysicalDefense = 0.5f,
                MagicalDefense = 1.25f,
                MaxSquadSize = 1,
                SquadSize = 1,
                AttackHitTime = 0.3f,
                DialoguePortraitSpriteName = "UI/DialogPortraits/Character_01_x512",
                HUDPortraitSpriteName = "c_p_e_tesla_b",
                DISPortraitSpriteName = "dis_tesla_x300",
                HighbornMaterialName = string.Empty,
                DecayMaterialName = string.Empty,
					CombatEffectName = Constants.ParticleEffectsPath + "TeslaEffect",
					RangedAttackPrefab = "Projectiles/TeslaAttack"
                };

        // PhysicalDefense 0.25, so 100 physical damage removes only 25.
        case Constants.UnitType.WarMachine:
			// 95 damage, the highest of the presets.
			return new Actor
            {
                Name = StringTable.GetString("SQUAD.NAME.WAR_MACHINE"),
                Type = type,
                MovementType = Constants.MovementType.Ground,
                IsHero = false,
                VisibleState = Constants.VisibleStates.Visible,
                IsMechanical = true,
                MinAttackRange = 1,
                MaxAttackRange = 1,
                MovementRate = 3,
                TakesEnvironmentalDamage = false,
                DamageType = Constants.DamageType.Physical,
                MinDamage = 95,
                MaxDamage = 95,
                MaxHitpoints = 125f,
                Hitpoints = 125f,
                PhysicalDefense = 0.25f,
                MagicalDefense = 1.25f,
                MaxSquadSize = 1,
                SquadSize = 1,
                AttackHitTime = 1.2f,
                DialoguePortraitSpriteName = "UI/DialogPortraits/Character_01_x512",
                HUDPortraitSpriteName = "c_p_warmachine",
                DISPortraitSpriteName = "dis_pc_warmachine_x300",
                HighbornMaterialName = string.Empty,
                DecayMaterialName = string.Empty
            };
		// playSound and CreateGameObject redirect this type to the flesh horror sound folders.
		case Constants.UnitType.WildWorm:
			// Low physical defence of 0.25.
			return new Actor
            {
                Name = StringTable.GetString("SQUAD.NAME.WILD_WORMS"),
                Type = type,
                MovementType = Constants.MovementType.Ground,
                IsHero = false,
                VisibleState = Constants.VisibleStates.Visible,
                IsMechanical = false,
                MinAttackRange = 1,
                MaxAttackRange = 1,
                MovementRate = 4,
                TakesEnvironmentalDamage = false,
                DamageType = Constants.DamageType.Physical,
                MinDamage = 70,
                MaxDamage = 70,
                MaxHitpoints = 30f,
                Hitpoints = 30f,
                PhysicalDefense = 0.25f,
                MagicalDefense = 1f,
                MaxSquadSize = 1,
                SquadSize = 1,
                DialoguePortraitSpriteName = "UI/DialogPortraits/c_worm_01_512x",
                HUDPortraitSpriteName = "c_p_worm",
                DISPortraitSpriteName = "dis_pc_worm_x300",
                HighbornMaterialName = string.Empty,
                DecayMaterialName = string.Empty
            };
		// No DIS portrait and no AttackHitTime.
		case Constants.UnitType.Worgon:
			// Magical melee squad.
			return new Actor
            {
                Name = StringTable.GetString("SQUAD.NAME.WORGONS"),
                Type = type,
                MovementType = Constants.MovementType.Ground,
                IsHero = false,
                VisibleState = Constants.VisibleStates.Visible,
                IsMechanical = false,
                MinAttackRange = 1,
                MaxAttackRange = 1,
                MovementRate = 6,
                TakesEnvironmentalDamage = true,
                DamageType = Constants.DamageType.Magical,
                MinDamage = 55,
                MaxDamage = 55,
                MaxHitpoints = 55f,
                Hitpoints = 55f,
                PhysicalDefense = 1f,
                MagicalDefense = 1f,
                MaxSquadSize = 3,
                SquadSize = 3,
                DialoguePortraitSpriteName = "UI/DialogPortraits/Character_01_x512",
                HUDPortraitSpriteName = "c_p_worgon",
                HighbornMaterialName = string.Empty,
                DecayMaterialName = string.Empty
            };
		// Flying, and takes more physical damage (1.25) than magical (0.5).
		case Constants.UnitType.Wraith:
			// Single model.
			return new Actor
            {
                Name = StringTable.GetString("SQUAD.NAME.WRAITHS"),
                Type = type,
                MovementType = Constants.MovementType.Flying,
                IsHero = false,
                VisibleState = Constants.VisibleStates.Visible,
                IsMechanical = false,
                MinAttackRange = 1,
                MaxAttackRange = 1,
                MovementRate = 5,
                TakesEnvironmentalDamage = false,
                DamageType = Constants.DamageType.Magical,
                MinDamage = 65,
                MaxDamage = 65,
                MaxHitpoints = 25f,
                Hitpoints = 25f,
                PhysicalDefense = 1.25f,
                MagicalDefense = 0.5f,
                MaxSquadSize = 1,
                SquadSize = 1,
                AttackHitTime = 0.4f,
                DialoguePortraitSpriteName = "UI/DialogPortraits/c_wraith_01",
                HUDPortraitSpriteName = "c_p_wraith",
                DISPortraitSpriteName = "dis_pc_wraith_x300",
                HighbornMaterialName = string.Empty,
                DecayMaterialName = string.Empty
            };
		// Range 0 to 0 and no movement, so against actors and structures only distance 0 passes
		// the range test.
		case Constants.UnitType.GuardianKnight:
			// 52 hit points, as a single model.
			return new Actor
            {
                Name = StringTable.GetString("SQUAD.NAME.GUARDIAN_KNIGHT"),
                Type = type,
                MovementType = Constants.MovementType.Ground,
                IsHero = false,
                VisibleState = Constants.VisibleStates.Visible,
                IsMechanical = false,
                MinAttackRange = 0,
                MaxAttackRange = 0,
                MovementRate = 0,
                TakesEnvironmentalDamage = true,
                DamageType = Constants.DamageType.Physical,
                MinDamage = 40,
                MaxDamage = 40,
                MaxHitpoints = 52f,
                Hitpoints = 52f,
                PhysicalDefense = 0.75f,
                MagicalDefense = 0.75f,
                MaxSquadSize = 1,
                SquadSize = 1,
                AttackHitTime = 0.35f,
                DialoguePortraitSpriteName = "UI/DialogPortraits/Character_01_x512",
                HighbornMaterialName = string.Empty,
                DecayMaterialName = string.Empty,
            };
        // Same stats as the guardian knight except that it has no AttackHitTime.
        case Constants.UnitType.SkeletonGuardian:
			// Cannot move or attack at range.
			return new Actor
            {
                Name = StringTable.GetString("SQUAD.NAME.SKELETON_GUARDIAN"),
                Type = type,
                MovementType = Constants.MovementType.Ground,
                IsHero = false,
                VisibleState = Constants.VisibleStates.Visible,
                IsMechanical = false,
                MinAttackRange = 0,
                MaxAttackRange = 0,
                MovementRate = 0,
                TakesEnvironmentalDamage = true,
                DamageType = Constants.DamageType.Physical,
                MinDamage = 40,
                MaxDamage = 40,
                MaxHitpoints = 52f,
                Hitpoints = 52f,
                PhysicalDefense = 0.75f,
                MagicalDefense = 0.75f,
                MaxSquadSize = 1,
                SquadSize = 1,
                DialoguePortraitSpriteName = "UI/DialogPortraits/Character_01_x512",
                HighbornMaterialName = string.Empty,
                DecayMaterialName = string.Empty
            };
		// Flying magical squad of three with 100 hit points.
		case Constants.UnitType.DragonDrake:
			// Both defences 0.5.
			return new Actor
			{
                Name = StringTable.GetString("NAME.DRAGON3"),
                Type = type,
                MovementType = Constants.MovementType.Flying,
                IsHero = false,
                VisibleState = Constants.VisibleStates.Visible,
                IsMechanical = false,
                MinAttackRange = 1,
                MaxAttackRange = 1,
                MovementRate = 6,
                TakesEnvironmentalDamage = false,
                DamageType = Constants.DamageType.Magical,
                MinDamage = 40,
                MaxDamage = 40,
                MaxHitpoints = 100f,
                Hitpoints = 100f,
                PhysicalDefense = 0.5f,
                MagicalDefense = 0.5f,
                MaxSquadSize = 3,
                SquadSize = 3,
                DialoguePortraitSpriteName = "UI/DialogPortraits/C_Monty_01x512",
                HUDPortraitSpriteName = "c_p_monty",
                DISPortraitSpriteName = "dis_pc_dragon_x300",
                HighbornMaterialName = string.Empty,
                DecayMaterialName = string.Empty
            };
            
		// Magical melee squad, movement 7.
		case Constants.UnitType.FleshHorror:
			// 30 hit points.
			return new Actor
            {
                Name = StringTable.GetString("SQUAD.NAME.FLESH_HORRORS"),
                Type = type,
                MovementType = Constants.MovementType.Ground,
                IsHero = false,
                VisibleState = Constants.VisibleStates.Visible,
                IsMechanical = false,
                MinAttackRange = 1,
                MaxAttackRange = 1,
                MovementRate = 7,
                TakesEnvironmentalDamage = false,
                DamageType = Constants.DamageType.Magical,
                MinDamage = 60,
                MaxDamage = 60,
                MaxHitpoints = 30f,
                Hitpoints = 30f,
                PhysicalDefense = 0.5f,
                MagicalDefense = 0.75f,
                MaxSquadSize = 3,
                SquadSize = 3,
                DialoguePortraitSpriteName = "UI/DialogPortraits/c_fleshhorror_01_x512",
                HUDPortraitSpriteName = "c_p_fleshhorror",
                DISPortraitSpriteName = "dis_pc_flesh_horror_x300",
                HighbornMaterialName = string.Empty,
                DecayMaterialName = string.Empty
            };
		// MagicalDefense 0.25, so magical hits are cut to a quarter.
		case Constants.UnitType.FireHorror:
			// Same movement and damage as the flesh horror.
			return new Actor
            {
                Name = StringTable.GetString("SQUAD.NAME.FIRE_HORRORS"),
                Type = type,
                MovementType = Constants.MovementType.Ground,
                IsHero = false,
                VisibleState = Constants.VisibleStates.Visible,
                IsMechanical = false,
                MinAttackRange = 1,
                MaxAttackRange = 1,
                MovementRate = 7,
                TakesEnvironmentalDamage = false,
                DamageType = Constants.DamageType.Magical,
                MinDamage = 60,
                MaxDamage = 60,
                MaxHitpoints = 45f,
                Hitpoints = 45f,
                PhysicalDefense = 0.75f,
                MagicalDefense = 0.25f,
                MaxSquadSize = 3,
                SquadSize = 3,
                DialoguePortraitSpriteName = "UI/DialogPortraits/Character_01_x512",
                HighbornMaterialName = string.Empty,
                DecayMaterialName = string.Empty
            };
		// Like the guardian knight, but with 110 hit points and 45 damage.
		case Constants.UnitType.EliteGuardianKnight:
			// Range 0, no movement.
			return new Actor
            {
                Name = StringTable.GetString("SQUAD.NAME.ELITE_GUARDIAN_KNIGHT"),
                Type = type,
                MovementType = Constants.MovementType.Ground,
                IsHero = false,
                VisibleState = Constants.VisibleStates.Visible,
                IsMechanical = false,
                MinAttackRange = 0,
                MaxAttackRange = 0,
                MovementRate = 0,
                TakesEnvironmentalDamage = true,
                DamageType = Constants.DamageType.Physical,
                MinDamage = 45,
                MaxDamage = 45,
                MaxHitpoints = 110f,
                Hitpoints = 110f,
                PhysicalDefense = 0.75f,
                MagicalDefense = 0.75f,
                MaxSquadSize = 1,
                SquadSize = 1,
                AttackHitTime = 0.35f,
                DialoguePortraitSpriteName = "UI/DialogPortraits/Character_01_x512",
                HighbornMaterialName = string.Empty,
                DecayMaterialName = string.Empty
            };
		// 85 hit points.
		case Constants.UnitType.DireWolf:
			// Melee squad of three.
			return new Actor
            {
                Name = StringTable.GetString("SQUAD.NAME.DIRE_WOLVES"),
                Type = type,
                MovementType = Constants.MovementType.Ground,
                IsHero = false,
                VisibleState = Constants.VisibleStates.Visible,
                IsMechanical = false,
                MinAttackRange = 1,
                MaxAttackRange = 1,
                MovementRate = 6,
                TakesEnvironmentalDamage = true,
                DamageType = Constants.DamageType.Physical,
                MinDamage = 55,
                MaxDamage = 55,
                MaxHitpoints = 85f,
                Hitpoints = 85f,
                PhysicalDefense = 0.75f,
                MagicalDefense = 0.95f,
                MaxSquadSize = 3,
                SquadSize = 3,
                DialoguePortraitSpriteName = "UI/DialogPortraits/Character_01_x512",
                HighbornMaterialName = string.Empty,
                DecayMaterialName = string.Empty
            };
            
		// The only preset that sets a neutral HUD portrait.
		case Constants.UnitType.SiegeTower:
			// Low damage of 10.
			return new Actor
            {
                Name = StringTable.GetString("SQUAD.NAME.SIEGE_TOWER"),
                Type = type,
                MovementType = Constants.MovementType.Ground,
                IsHero = false,
                VisibleState = Constants.VisibleStates.Visible,
                IsMechanical = false,
                MinAttackRange = 1,
                MaxAttackRange = 1,
                MovementRate = 5,
                TakesEnvironmentalDamage = true,
                DamageType = Constants.DamageType.Physical,
                MinDamage = 10,
                MaxDamage = 10,
                MaxHitpoints = 30f,
                Hitpoints = 30f,
                PhysicalDefense = 0.5f,
                MagicalDefense = 0.75f,
                MaxSquadSize = 1,
                SquadSize = 1,
                DialoguePortraitSpriteName = "UI/DialogPortraits/Character_01_x512",
                HUDPortraitSpriteName = "c_p_e_keep_b",
                HUDPortraitSpriteNameEnemy = "c_p_e_keep_r",
                HUDPortraitSpriteNameNeutral = "c_p_e_keep_y",
                HighbornMaterialName = string.Empty,
                DecayMaterialName = string.Empty
            };
        // Any type without a preset gets null, which callers must handle.
        default:
			return null;
		}
	}
	#endregion
	
	#region Serialization
	/// <summary>
	/// Raises _deserializing around the load so SetHitpoints can deactivate units saved with zero
	/// hit points. Returns true only if every step inside the try completes. A failure partway
	/// keeps the values already assigned.
	/// </summary>
	public override bool Deserialize(Dictionary<string, object> dict)
    {
		// Stays false unless the try block runs to the end.
		bool success = false;
		// Set before any hit point write so SetHitpoints sees it.
		_deserializing = true;
		
		// Serialize inherited properties
		base.Deserialize(dict);
		try
        {
			
			// Goes through Convert.ToInt32, so fractional hit points round to a whole number. The
			// cap uses the MaxHitpoints this instance already has.
			Hitpoints = Convert.ToInt32 (dict["Hitpoints"]);
			
			// These setters build new accessors from the saved base values. The accessors' own
			// state is restored further down.
			PhysicalDefense = Convert.ToSingle (dict["PhysicalDefense"]);
			MagicalDefense = Convert.ToSingle (dict["MagicalDefense"]);
			// Overwrites whatever AdjustSquadSize computed while Hitpoints was being set.
			SquadSize = Convert.ToInt32 (dict["SquadSize"]);
			// Restores the remaining movement points.
			MovementPointsRemaining = Convert.ToInt32 (dict["MovementPointsRemaining"]);
			// Damage accessors are rebuilt from the saved values.
			MaxDamage = Convert.ToInt32 (dict["MaxDamage"]);
			MinDamage = Convert.ToInt32 (dict["MinDamage"]);
			// Set while the old faction is still in place. If the faction then changes, its setter
			// recomputes the bar's action marker.
			ActionPointsRemaining = Convert.ToInt32 (dict["ActionPointsRemaining"]);
			// Restores whether the unit may cast.
			CanUseSpell = Convert.ToBoolean (dict["CanUseSpell"]);
			// The faction is stored by name. Enum.Parse throws on null or an unknown name, and the
			// general catch below handles that.
			string s = dict["Faction"] as string;
			// Assigning through the property registers with the faction and reskins the unit.
			FactionType = (Constants.FactionType)Enum.Parse(typeof(Constants.FactionType), s);
			
            // Gives units other than PoiDefender a blank cell so the coordinate branch below can
            // run. This assignment goes through the CellPosition setter.
            if (this.CellPosition == null && this.Type != Constants.UnitType.PoiDefender)
            {
                // A blank cell so that SetCellPosition has something to set.
                this.CellPosition = new Map.Cell();
            }

			// These key names match the ones Serialize writes character for character. When the X
			// key is present, the Y key must be present too.
			if (CellPosition != null && dict.ContainsKey("CellPostitionX"))
            {
				// Coordinates are stored as numbers and converted to int.
				int x = Convert.ToInt32(dict["CellPostitionX"]);
				int y = Convert.ToInt32(dict["CellPostitionY"]);
				// Places the actor at the saved coordinates.
				SetCellPosition(x,y);
			}
			
			// Each nested dictionary feeds the accessor that the matching setter just created. A
			// missing key or a wrong type throws into the catch blocks.
			Dictionary<string, object> dict1 = (Dictionary<string, object>)dict["PhysicalDefenseAccessor"];
			// Restores the physical defence accessor's own state.
			PhysicalDefenseAccessor.Deserialize(dict1);
			
			dict1 = (Dictionary<string, object>)dict["MagicalDefenseAccessor"];
			// Restores the magical defence accessor's own state.
			MagicalDefenseAccessor.Deserialize(dict1);
			
			dict1 = (Dictionary<string, object>)dict["MaxDamageAccessor"];
			// Restores the maximum damage accessor's own state.
			MaxDamageAccessor.Deserialize(dict1);
			
			dict1 = (Dictionary<string, object>)dict["MinDamageAccessor"];
			// Restores the minimum damage accessor's own state.
			MinDamageAccessor.Deserialize(dict1);
			
			// Controller state is optional: skipped when there is no controller, no key or a null
			// entry.
			if (Controller != null && dict.ContainsKey("Controller")) {
				dict1 = (Dictionary<string, object>)dict["Controller"];
                if (dict1 != null)
                {
				    // The controller restores its own state from the nested dictionary.
				    Controller.Deserialize(dict1);
                }
			}
			
			// Visibility is restored last, from its enum name.
			s = dict["VisibleState"] as string;
			// Enum.Parse throws on a null or unknown name, and the general catch handles that.
			VisibleState = (Constants.VisibleStates)Enum.Parse(typeof(Constants.VisibleStates), s);
			
			// Reached only when nothing above threw.
			success = true;
		} catch (KeyNotFoundException e) {
			// Missing keys log a warning and leave success false.
			Logger.LogMessage("An error occurred deserializing actor " + this.FactionType + " " + Name + ": " + e.Message, Logger.LogType.Warning);	
		} catch (Exception e) {
			// Any other exception is logged the same way.
			Logger.LogMessage("An error occurred deserializing actor " + this.FactionType + " " + Name + ": " + e.Message, Logger.LogType.Warning);	
		}

		// Cleared after either outcome of the try block.
		_deserializing = false;
		// False means the actor may be only partly restored.
		return success;
	}
	
	
	// Here, we must serialize all instance variables.
	public override Dictionary<string, object> Serialize()
    {
		
		// Extends the base dictionary. Dictionary.Add throws on a duplicate key, so these names
		// must not collide with keys the base writes.
		Dictionary<string, object> dict = base.Serialize();

		// Saved as a float; Deserialize reads it back through Convert.ToInt32.
		dict.Add("Hitpoints", Hitpoints);
		// Defences and damages are saved as base values, and the full accessor state is saved
		// separately below.
		dict.Add("PhysicalDefense", PhysicalDefenseAccessor.BaseValue);
		dict.Add("MagicalDefense", MagicalDefenseAccessor.BaseValue);
		// Saved as is, so Deserialize can put back the exact squad size.
		dict.Add("SquadSize", SquadSize);
		dict.Add("MovementPointsRemaining", MovementPointsRemaining);
		dict.Add("MaxDamage", MaxDamageAccessor.BaseValue);
		dict.Add("MinDamage", MinDamageAccessor.BaseValue);
		// Action and movement points are saved as they stand.
		dict.Add("ActionPointsRemaining", ActionPointsRemaining);
		dict.Add("CanUseSpell", CanUseSpell);
		dict.Add("Type", Type);
		// The faction is added as an enum value; Deserialize reads it back by name.
		dict.Add("Faction", this.FactionType);
		dict.Add("VisibleState", VisibleState);
		// The nested accessor dictionaries are restored into fresh accessors on load.
		dict.Add("PhysicalDefenseAccessor", PhysicalDefenseAccessor.Serialize());
		dict.Add("MagicalDefenseAccessor", MagicalDefenseAccessor.Serialize ());
		dict.Add("MaxDamageAccessor", MaxDamageAccessor.Serialize());
		dict.Add("MinDamageAccessor", MinDamageAccessor.Serialize ());
		
		// Spell effects are saved as type names mapped to 1. Two effects of the same type would
		// make Add throw.
		Dictionary<string, object> sDict = new Dictionary<string, object>();
		foreach (Spell s in SpellEffects) {
			// One entry per spell type.
			sDict.Add(s.Type.ToString(), 1);
		}
		// The indexer is used instead of Add, so an existing key is overwritten instead of
		// throwing.
		dict["SpellEffects"] = sDict;

		// Coordinates are written only for placed actors. Deserialize tests for the X key before
		// reading them.
		if (CellPosition != null) {
			dict.Add("CellPostitionX", CellPosition.x);
			dict.Add("CellPostitionY", CellPosition.y);
		}
		
		// Controller state is included only when a controller exists.
		if (Controller != null) {
			dict.Add("Controller", Controller.Serialize());	
		}
		
		// The base keys plus all actor keys.
		return dict;
	}
    #endregion
	#endregion
}
