using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using Bridaro.Common;

//! This is the base class for all spells in the game.
/*!
	As game developers add new spell types,
	this class should grow or be updated in some way to reflect changes and
	new mechanics.
*/

// ABSTRACT CLASSES ARE NOT NECESSARILY GAME-SPECIFIC. HOWEVER,
// THIS CLASS IS.  PLEASE THINK ABOUT WHERE YOU ARE PUTTING SPECIFIC
// INFORMATION.  For example: You don't want to put UnitTypes in
// an abstract class that could be used in any game.  You also don't
// want number restrictions in an abstract class, such as in the 
// "Range" property
public abstract class Spell : IJSSerializable
{
  public event System.Action<Spell> EffectFaded;

	/// <summary>
	/// Per-state event list for the casting phases. Register and UnRegister keep a count so
	/// IsRegistered can be checked without walking the delegate list.
	/// </summary>
	public class CastAction
	{
    private event System.Action<Spell,Constants.FactionType> _action;
    private int _refCount;
    
    public CastAction() {
      _action = null;
      _refCount = 0;
    }
    
    #region Action Management
    public void Register( System.Action< Spell, Constants.FactionType > handler ) {
      _action += handler;
      ++_refCount;
    }
    
    /// <summary>
    /// Removes the handler only once, and only if it is in the invocation list, so unregistering an
    /// unknown handler leaves the count unchanged.
    /// </summary>
    public void UnRegister( System.Action< Spell, Constants.FactionType > handler ) {
      if( _action == null ) {
        return;
      }
      System.Delegate[] invocationList = _action.GetInvocationList();
      foreach( System.Action<Spell,Constants.FactionType> a in invocationList ) {
        if( a == handler ) {
          _action -= handler;
          // The count never goes below zero.
          _refCount = (_refCount > 0 ? _refCount - 1 : 0 );
          break;
        }
      }
    }
    
    public void Invoke( Spell spell, Constants.FactionType faction ) {
      if( _action != null ) {
        _action(spell,faction);
      }
    }
    #endregion
    
    #region Properties
    public bool IsRegistered { get { return _refCount > 0; } }
    #endregion
  };

  //! This is the delegate for when a spell has finished casting.
  public delegate void SpellFinishedCallback();	//no return value because there is no use for it yet
  
  /// <summary>
  /// Count must stay last: its value sizes CastStateEvents, and each state's integer value is used
  /// as the index into that array.
  /// </summary>
  public enum CastState
  {
    //Start
    //v v v
    //  Charge -> Release -> Travel -> Hit -> End
    //\__________________________________________/^
    Idle = 0,
    Charge,
    Release,
    Travel,
    Hit,			//when the spell is cast onto the terrain (and affects it) or another entity
    PostHit,		//when the spell's efffect are done and lingering effects (buffs, turn effect, etc.) have finished as well
    Finished,		//when the spell has been cast onto the terrain or another entity, has ended, and can be removed from the scene
    Count,
  }
  public CastAction[] CastStateEvents;
  
  //! This is how a spell will know who to target for its effect.
  public enum TargetType
  {
  	Unspecified,
  	Self,
    Friendly,
    Enemy,
    MapLocation,

    SingleFriendly,
    MultipleFriendly,
    SingleEnemy,
    MultipleEnemy,
  };
  public TargetType IntendedTarget { get; set; }
  
  //! The Damage dealt on a hit. 
  public float Damage { get; set; }

  //! The reference to the unit that cast this Spell.
  public MapEntity Caster { get; set; }
  public Map.Cell Cell { get; set; }

  private int _durationRemaining;
  
  //this is the base function we should use to specify spell timings
  //the timings should mimic the CastState reflecting when spells can manipulate the ActionPoints of the caster
  /* 
   * Charge: This should be a long-ish event where it's preparing the spell's enegery (player can still move the Actor around in this state)
   * Release: This is a shorter event, preparing to release
   * Travel: This is the state where the spell is travelling to its desired target (no ActionPoints should be changed during this state... i.e. enemy reinforcements shouldn't be added during this state)
   * Hit: This is the state where the spell actually "hits" its designated target (i.e. this is when the "SpellEffectsName" should appear or terrain should pop up), caster's ActionPoint's or the spell's target's ActionPoints can be adjusted during this state
   * PostHit: This is the after-spell effect... gives a brief period to apply any AttributeSpell buff... might not be needed for all spells... 
   * Finished: It's essentially an Idle state
   * 
   */
  public float CastDuration { get; set; }
  public float ChargeDuration { get; set; }
  public float ReleaseDuration { get; set; }
  public float TravelDuration { get; set; }
  public float HitDuration { get; set; }

  /// <summary>
  /// CastDuration is the sum of the four phases. For example, the defaults 0.75, 0, 0, 0.75 give
  /// 1.5 seconds, which PostHit measures from the start of Charge.
  /// </summary>
  protected void SetCastingDurations( float chargeDuration, float releaseDuration, float travelDuration, float hitDuration )
  {
  	ChargeDuration = chargeDuration;
    ReleaseDuration = releaseDuration;
    TravelDuration = travelDuration;
    HitDuration = hitDuration;
    CastDuration = ChargeDuration + ReleaseDuration + TravelDuration + HitDuration;
  }

  // Who will be able to cast this spell
  public Constants.UnitType Owner { get; set; }
  
  //! The range (in tiles) of the spell. 
  /*!
   Summoning spells should have a range of 0. 
  */
  public virtual int Range { get; set; }
  public virtual int GetRange( MapEntity potentialCaster ) { return Range; }

  public virtual bool CanCast( MapEntity potentialCaster )
  {
    Actor actor = potentialCaster as Actor;
    if( actor != null && actor.Type == Constants.UnitType.Monk )
    {
      return false;
    }
    return true;
  }

  //! The amount of turns before you can cast the spell again
  public int CooldownTime { get; set; }

	//! How many turns remain until the spell can be cast again
	int _cooldownTimeRemaining;
	public int CooldownTimeRemaining
	{
		get{ return _cooldownTimeRemaining; }
		// The value is clamped to 0..CooldownTime, so a saved value above the current CooldownTime
		// is cut down on load.
		set{ _cooldownTimeRemaining = Mathf.Clamp( value, 0, CooldownTime ); }
	}

  //! The descpription of the Spell's effect   
  public string Description { get; set; }

  //! The amount of time the spell lasts
  public int Duration { get; set; }
  //! The amount of turns left on the spell that has been cast (mainly used for buffs)
  public int DurationRemaining
  {
  	get { return _durationRemaining; }
  	set
  	{
  		// RemoveEffects fires only on the change from non-zero to zero, so setting zero twice, or
  		// setting zero from zero, does not remove effects again.
  		int durationRemaining = _durationRemaining;
  		// The value is clamped to 0..Duration. When Duration is 0, any assignment yields 0.
  		_durationRemaining = Mathf.Clamp( value, 0, Duration );
  		if( durationRemaining != 0 && _durationRemaining == 0 )
  		{
  			RemoveEffects();
  		}
  	}
  }

  protected List< MapEntity > _affectedEntities;
  
  //! The animation/visual effects of the spell.
  public string EffectName { get; protected set; }

  //! Is a hero-only spell
  public bool IsHeroSpell { get; set; }

  //! Can the spell currently be cast (not on cooldown)
  public bool IsReady { get { return ( CooldownTimeRemaining == 0 ); } }
  
  int _levelKnown = 1;
  public int LevelKnown
  {
  	get { return _levelKnown; }
  	set { _levelKnown = value; }
  }

  //! The name of the spell used to identify the spell's effect
  public string Name { get; protected set; }

  //! A defined type identifing the spell
  public SpellType Type { get; set; }

  public string HudDisplayText { get; set; }

  //! A description of the spell displayed in the tooltip.
  public string TooltipText { get; set; }

  //! Link to the icon image that represents the spell.
  public string IconImage { get; set; }

  //! Many different kinds of images.
  public List< string > HeroIconImages { get; set; }

  //! The image representing the spell if it is a beneficial buff, or a representation of the spell affecting the player. (with lightning, etc).
  public string BuffImage { get; protected set; }

  //! Path to the sound effect On cast.
  public string SoundFile { get; set; }

  //! Call this method to invoke the spell's effect.
  /*!
You'll have to read the documentation for the individual
spell's invoke method for more information.
  */
  protected virtual void Invoke( MapEntity caster, Map.Cell cell )
  {
  	// Starting the effect resets the remaining turns to the full Duration.
  	DurationRemaining = Duration;
  }

  protected SpellFinishedCallback _CastFinished;
  protected float _castStartTime, _delayTime;
  
  /// <summary>
  /// The cooldown is charged here, before the cast runs, so IsReady is false during the whole cast.
  /// </summary>
  public void Cast( MapEntity caster, Map.Cell cell, SpellFinishedCallback onFinished )
  { 
  	Caster = caster;
  	Cell = cell;
  	_CastFinished = onFinished;
    CooldownTimeRemaining = CooldownTime;
  	SpellCastController.Instance.Cast( this );
  }
  

	public void Register( CastState state, Action< Spell, Constants.FactionType > handler )
	{
    // The state's integer value indexes the per-state event array built in the constructor.
    CastStateEvents[ System.Convert.ToInt32( state ) ].Register( handler );
	}

  public virtual bool CanAICastOn( Map.Cell targetCell )
  {
    return true;
  }

	protected GameObject _vfxGameObject = null;

  public StateMachine< CastState > CastingStateMachine;

  protected Spell()
  {
    Owner = Constants.UnitType.None;
    Range = 5;
    Damage = 0;
    EffectName = string.Format( "{0}GenericSpellEffect", Constants.ParticleEffectsPath );
    SetCastingDurations( 0.75f, 0, 0, 0.75f );
    CastingStateMachine = new StateMachine< CastState >();
    // This state sets no id, so it takes the default enum value, which is Idle (0).
    CastingStateMachine.AddState( new StateMachine< CastState >.State()
                                 {
                                    onEnter = EnterIdle,
                                    onUpdate = UpdateIdle,
                                    onExit = ExitIdle
                                 } );

    CastingStateMachine.AddState( new StateMachine< CastState >.State()
                                 {
                                   id = CastState.Charge,
                                   onEnter = EnterCharge,
                                   onUpdate = UpdateCharge,
                                   onExit = ExitCharge
                                 } );

    CastingStateMachine.AddState( new StateMachine< CastState >.State()
                                 {
                                   id = CastState.Release,
                                   onEnter = EnterRelease,
                                   onUpdate = UpdateRelease,
                                   onExit = ExitRelease
                                 } );

    CastingStateMachine.AddState( new StateMachine< CastState >.State()
                                 {
                                   id = CastState.Travel,
                                   onEnter = EnterTravel,
                                   onUpdate = UpdateTravel,
                                   onExit = ExitTravel
                                 } );

    CastingStateMachine.AddState( new StateMachine< CastState >.State()
                                 {
                                   id = CastState.Hit,
                                   onEnter = EnterHit,
                                   onUpdate = UpdateHit,
                                   onExit = ExitHit
                                 } );

    CastingStateMachine.AddState( new StateMachine< CastState >.State()
                                 {
                                   id = CastState.PostHit,
                                   onEnter = EnterPostHit,
                                   onUpdate = UpdatePostHit,
                                   onExit = ExitPostHit
                                 } );

    CastingStateMachine.AddState( new StateMachine< CastState >.State()
                                 {
                                   id = CastState.Finished,
                                   onEnter = EnterFinished,
                                   onUpdate = UpdateFinished
                                 } );


    // InitializeState is called after every state is added, so the machine starts in Idle.
    CastingStateMachine.InitializeState( CastState.Idle );

    // The array gets one slot per CastState value below Count, and every slot is filled, so Invoke
    // never sees a null entry.
    CastStateEvents = new CastAction[ System.Convert.ToInt32( CastState.Count ) ];
    for( int i = 0; i < CastStateEvents.Length; ++i )
    {
      CastStateEvents[i] = new CastAction();
    }

    IntendedTarget = TargetType.Unspecified;
    HudDisplayText = string.Empty;
    TooltipText = string.Empty;
  }

	protected virtual void EnterIdle( CastState previousState ) {}
	protected virtual void UpdateIdle() {}
	protected virtual void ExitIdle( CastState nextState ) {}

	protected virtual void EnterCharge( CastState previousState )
	{
		AudioManager.Instance.playSound( SoundFile, HBAudioType.SFX );
    
    // Caster and Cell must be set, normally by Cast, before Charge is entered. Otherwise this line
    // and the effect placement below dereference null.
    CastStateEvents[ System.Convert.ToInt32( CastState.Charge ) ].Invoke( this, Caster.FactionType );

    GameObject effect = Resources.Load( EffectName ) as GameObject;
    _vfxGameObject = GameObject.Instantiate( effect ) as GameObject;
    _vfxGameObject.transform.position = Cell._worldPosition;

    // _castStartTime marks the start of the whole cast for PostHit. _delayTime is restarted at
    // each phase.
    _castStartTime = _delayTime = Time.time;
	}
	
	protected virtual void UpdateCharge()
	{
		if( Time.time - _delayTime >= ChargeDuration )
		{
			CastingStateMachine.CurrentState = CastState.Release;
		}
	}
	
	protected virtual void ExitCharge( CastState nextState ) {}
	
	protected virtual void EnterRelease( CastState previousState )
	{
		_delayTime = Time.time;
		CastStateEvents[ System.Convert.ToInt32( CastState.Release ) ].Invoke( this, Caster.FactionType );
	}
	
	protected virtual void UpdateRelease()
	{
		if( Time.time - _delayTime >= ReleaseDuration )
		{
			CastingStateMachine.CurrentState = CastState.Travel;
		}
	}
	
	protected virtual void ExitRelease( CastState nextState ) {}
	
	protected virtual void EnterTravel( CastState previousState )
	{
		_delayTime = Time.time;
		CastStateEvents[ System.Convert.ToInt32( CastState.Travel ) ].Invoke( this, Caster.FactionType );
	}
	
	protected virtual void UpdateTravel()
	{
		if( Time.time - _delayTime >= TravelDuration )
		{
			CastingStateMachine.CurrentState = CastState.Hit;
		}
	}
	
	protected virtual void ExitTravel( CastState nextState ) {}
	
	protected virtual void EnterHit( CastState previousState )
	{
		_delayTime = Time.time;
		// The spell's effect is applied before Hit listeners are notified, so they see its result.
		Invoke( Caster, Cell );
		CastStateEvents[ System.Convert.ToInt32( CastState.Hit ) ].Invoke( this, Caster.FactionType );
	}
	
	protected virtual void UpdateHit()
	{
		if( Time.time - _delayTime >= HitDuration )
		{
			CastingStateMachine.CurrentState = CastState.PostHit;
		}
	}
	
	protected virtual void ExitHit( CastState nextState ) {}
	
	protected virtual void EnterPostHit( CastState previousState )
	{
		CastStateEvents[ System.Convert.ToInt32( CastState.PostHit ) ].Invoke( this, Caster.FactionType );
	}
	
	protected virtual void UpdatePostHit()
	{
		// PostHit ends when the total cast time has passed since Charge began. It has no duration
		// of its own and may last zero frames.
		if( Time.time - _castStartTime >= CastDuration )
		{
			CastingStateMachine.CurrentState = CastState.Finished;
		}
	}
	
	protected virtual void ExitPostHit( CastState nextState ) {}
	
	protected virtual void EnterFinished( CastState previousState )
	{
		//Notify registered the spell was finished
		CastStateEvents[ System.Convert.ToInt32( CastState.Finished ) ].Invoke( this, Caster.FactionType );
		// The callback is cleared after it runs, so it fires at most once per Cast.
		if( _CastFinished != null )
		{
		  _CastFinished();
		  _CastFinished = null;
		}
    GameObject.Destroy( _vfxGameObject );
    
		// This changes state from inside the Finished enter handler, so UpdateFinished only runs
		// if the state machine still lands in Finished.
		CastingStateMachine.CurrentState = CastState.Idle;
	}
	
	void UpdateFinished()
	{
    SpellCastController.Instance.FinishSpellCast( this );
	  FollowUp();
	}

  protected virtual void FollowUp() {}
	
	public virtual void Update()
	{
		CastingStateMachine.Update();
	}

	public virtual void StartCast()
	{
		CastingStateMachine.CurrentState = CastState.Charge;
	}

  protected void OnEffectFaded() {
    if( EffectFaded != null ) {
      EffectFaded( this );
    }
  }

  protected virtual void RemoveEffects() {}

  public static Spell CreateInstance( SpellType type, int level )
  {
		Spell spell = Spell.CreateInstance( type );

		spell.LevelKnown = level;
		return spell;
  }

  // This is the factory method for the classes that descend from this Spell Class.
  // If you add a spell type, you need to add it here.
  public static Spell CreateInstance( SpellType type )
  {
  	// A spell already held by MapManager under this type's name is returned as the same shared
  	// object, not a new one.
  	if( MapManager.instance != null && MapManager.instance.Spells.ContainsKey(type.ToString()) ) 
		{
        return MapManager.instance.Spells[type.ToString()];
		}
	  switch( type )
  	{
  	case SpellType.Enfeeble:
  		return new Enfeeble();
  	case SpellType.IceStorm:
  		return new IceStorm();
  	case SpellType.Lightning:
  		return new Lightning();
  	case SpellType.MagicalBoost:
  		return new MagicalBoost();
  	case SpellType.MagicalWard:
  		return new MagicalWard();
  	case SpellType.PhysicalBoost:
  		return new PhysicalBoost();
  	case SpellType.PhysicalWard:
  		return new PhysicalWard();
  	case SpellType.MeteorStrike:
  		return new MeteorStrike();
  	case SpellType.Augmentation:
  		return new Augmentation();
  	case SpellType.Chaos:
  		return new Chaos();
  	case SpellType.DivineBlessing:
  		return new DivineBlessing();
  	case SpellType.ExploitDefense:
  		return new ExploitDefense();
  	case SpellType.FieryBreath:
  		return new FieryBreath();
  	case SpellType.Freeze:
  		return new Freeze();
  	case SpellType.Frenzy:
  		return new Frenzy();
  	case SpellType.LifeTap:
  		return new LifeTap();
  	case SpellType.NoMercy:
  		return new NoMercy();
  	case SpellType.PetrifyingGaze:
  		return new PetrifyingGaze();
  	case SpellType.RootsOfEvil:
  		return new RootsOfEvil();
  	case SpellType.Trample:
  		return new Trample();
  	case SpellType.Placeholder:
  		return new Placeholder();
  	case SpellType.ChillOut:
  		return new ChillOut();
  	case SpellType.DivineLight:
  		return new DivineLight();
  	case SpellType.DragonFear:
  		return new DragonFear();
  	case SpellType.Stealth:
  		return new Stealth();
  	case SpellType.MindControl:
  		return new MindControl();
  	case SpellType.Sacrifice:
  		return new Sacrifice();
  	case SpellType.Random:
  		return new RandomSpell();
  	case SpellType.VictoryBalloons:
  		return new VictoryBalloons();
  	case SpellType.SummonDireWolf:
  		return new SummonDireWolf();
    case SpellType.CombatSupportLightning:
      return new SupportLightning();
    case SpellType.CombatSupportArrows:
      return new SupportArrows();
    case SpellType.CombatSupportFireballs:
      return new SupportFireStorm();
    case SpellType.CombatSupportSiegeTower:
      return new SupportSiegeTower();

  	// Types not listed here return null, so callers must check for it.
  	default:
  		return null;
  	}
  }

  public static IEnumerable SpellList()
  {
    foreach( SpellType spellType in Enum.GetValues( typeof( SpellType ) ) )
    {
      // Enum values from CutSpellsBelow onward are never listed. This depends on the declared
      // order of SpellType.
      if( spellType == SpellType.CutSpellsBelow ) { break; }
      if( spellType != SpellType.Count )
      {
        // CreateInstance can return null, so the sequence may contain nulls.
        yield return Spell.CreateInstance( spellType );
      }
    }
  }

  #region IJSSerializable
  // deserializes all spells.
  public virtual bool Deserialize( Dictionary<string, object> dict ) {
    // Any missing key or bad value ends the load with false. Fields assigned before the failure
    // keep their new values.
    try {
      string spellTypeString = dict["Type"] as string;
      this.Type = (SpellType)Enum.Parse( typeof( SpellType ), spellTypeString );
      this.CooldownTimeRemaining = Convert.ToInt32( dict["CooldownTimeRemaining"] );
      // DurationRemaining is clamped against the current Duration and can trigger RemoveEffects
      // when it drops from non-zero to zero.
      this.DurationRemaining = Convert.ToInt32( dict["DurationRemaining"] );

      if( dict.ContainsKey( "AffectedEntities" ) )
      {
      	_affectedEntities = new List< MapEntity >();

        Dictionary<string, object> entities = (Dictionary<string, object>)dict["AffectedEntities"];
        // Only the keys are used. Actors that cannot be found by tag are dropped silently.
        foreach( string key in entities.Keys )
        {
          Actor actor = MapManager.instance.FindActorByTag( key );
          if( actor != null )
          {
            _affectedEntities.Add( actor );
          }
        }
      }

      if( dict.ContainsKey( "Caster" ) )
      {
        this.Caster = MapManager.instance.FindActorByTag( (string)dict["Caster"] );
      }
    }
    catch( System.Exception ex ) {
      Logger.LogMessage( "An error occurred deserializing spell " + this.Name + ": " + ex.Message, Logger.LogType.Warning );
      return false;
    }
    return true;
  }

  // serializes all basic spell information.
  public virtual Dictionary<string, object> Serialize() {
    Dictionary<string, object> dict = new Dictionary<string, object>();
    // Type is stored as the enum value. Deserialize reads it back with Enum.Parse on a string, so
    // the writer must emit the name.
    dict.Add( "Type", this.Type );
    dict.Add( "CooldownTimeRemaining", this.CooldownTimeRemaining );
    dict.Add( "DurationRemaining", this.DurationRemaining );

    if( _affectedEntities != null )
    {
    	Dictionary< string, object > affectedEntities = new Dictionary< string, object >();

      foreach( MapEntity entity in _affectedEntities )
      {
        // Tags are dictionary keys, so two entities with the same tag throw here.
        affectedEntities.Add( entity.Tag, 1 );
      }

      dict.Add( "AffectedEntities", affectedEntities );
    }

    if( Caster != null )
    {
      dict.Add( "Caster", Caster.Tag );
    }

    return dict;
  }
  #endregion  //IJSSerializable
}
