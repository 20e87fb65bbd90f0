/*
 * Drives one map unit's on-screen behaviour and its AI choices. Callers start an action through
 * Die, Attack, OnAttacked or Move. Each stores the callbacks and target it needs in fields and
 * then switches a five-state machine, which the per-frame Update advances before freezing
 * animations while the unit is paralysed. Moving walks the stored path cell by cell, spending
 * movement points and applying swamp damage and forest hiding. Attacking waits for a hit time,
 * hands the target its recoil or death, and returns to idle once both sides' animations end. The
 * AI part scores cells for attack positions and spell placement from path costs, nearby structures
 * and faction proximity.
 */
using Bridaro.Common;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ActorController : MonoBehaviour, IJSSerializable, IPathAgent<Map.Cell>
{
    /// <summary>
    /// Fraction of one cell crossed per second when lerping in UpdateMoving. At 2.5 a single step
    /// between two cells takes 0.4 seconds.
    /// </summary>
    private const float MoveSpeed = 2.5f;

    // members
    private Actor _actor;
    /// <summary>
    /// Holds the current ActorState. Every public action works by storing its arguments and then
    /// assigning CurrentState, so those fields must be set before the switch.
    /// </summary>
    private StateMachine<ActorState> _stateMachine;
    /// <summary>
    /// Set while a squad-size animation triggered by swamp damage is running. EnterIdle checks it
    /// so that the Idle clip does not override that animation; the animation's callback clears it.
    /// </summary>
    private bool _dyingToSwampDamage;

    // move state
    private MoveFinishedCallback _onMoveFinished;
    /// <summary>
    /// The caller's list, not a copy. Index 0 is the cell the unit is leaving and index 1 the cell
    /// it is entering, and UpdateMoving removes index 0 after each step, so the list passed to Move
    /// is consumed.
    /// </summary>
    private List<Map.Cell> _path;
    /// <summary>
    /// Progress from _path[0] to _path[1] in the range 0 to 1. It resets to 0 at each cell
    /// boundary.
    /// </summary>
    private float _movePercent;
    /// <summary>
    /// UpdateMoving does nothing while this is false, which holds an enemy in place until the
    /// camera has finished focusing on it.
    /// </summary>
    private bool _focused;

    // attack state
    AnimationFinishedCallback _onAttackFinished;
    AnimationFinishedCallback _onAttackConnected;
    MapEntity _targetEntity;
    /// <summary>
    /// Seconds left before the hit lands. UpdateAttacking fires the connect logic once, on the
    /// frame this crosses from positive to zero or below.
    /// </summary>
    float _timeUntilHit = 0.0f;
    /// <summary>
    /// The attack state ends only when both flags are true. This one is set by this unit's own
    /// attack clip finishing, the other by the target's recoil or death callback.
    /// </summary>
    bool _attackFinished;
    bool _recoilFinished;

    // being attacked state
    AnimationFinishedCallback _onRecoilFinished;

    // dying state
    AnimationFinishedCallback _onDeathFinished;

    // combat text
    public CombatText CombatText { get; private set; }

    /// <summary>
    /// apply the swamp damage to the actor
    /// after any move operation
    /// </summary>
    private void CheckSwampDamage()
    {
        // Runs right after the unit arrives in _path[1] and before index 0 is removed, so _path[1]
        // is the cell just entered. Example: max 100 HP gives 20 damage per swamp step.
        if (this._path.Count > 1 &&
            this._path[1]._terrainType == Map.TerrainType.Swamp &&
            this.Actor.TakesEnvironmentalDamage)
        {
            // Captured before the hitpoint change so that a squad loss caused by the new hitpoints
            // can be detected below.
            var currentSquadSize = this.Actor.SquadSize;
            //apply 20% damage
            var dmg = this.Actor.MaxHitpoints * 0.2f;

            //adjust the hitpoints
            var lastHp = this.Actor.Hitpoints;
            // Clamp range is [10% of max or current HP if lower, current HP]: a hit never kills
            // and never heals. Example: max 100, HP 15 -> 15-20 = -5 clamps to 10, so 5 is shown.
            this.Actor.Hitpoints = Mathf.Clamp(this.Actor.Hitpoints - dmg,
                Mathf.Min(this.Actor.MaxHitpoints * 0.1f, this.Actor.Hitpoints), //limit to 10% remaining
                this.Actor.Hitpoints);

            //display the number as a delta
            var delta = lastHp - this.Actor.Hitpoints;
            // The delta is measured after clamping, so the text shows the damage actually taken,
            // not the nominal 20 percent.
            this.CombatText.DisplayDamageText(string.Format("-{0}",
            System.Math.Round(delta)));

            //if the unit gets (or got) a squad member kill-off, play the death anim
            if (this.Actor.SquadSize != currentSquadSize)
            {
                // Passed to the squad-size animation. When it finishes, EnterIdle may play the
                // Idle clip again.
                var callback = new AnimationFinishedCallback(() =>
                {
                    //once this callback has executed, we're done trying to 
                    //handle special idle state
                    this._dyingToSwampDamage = false;
                });

                //we got damage all right
                this._dyingToSwampDamage = true;
                this.Actor.AnimateSquadSizeChange(callback);
            }
        }
    }

    /// <summary>
    /// Expects _path to have at least two cells, because it reads _path[1] without a bounds check.
    /// </summary>
    private bool PlayerInForest()
    {
        // -1 means the cell has no forest. An enemy entering a non-forest cell never counts as
        // sharing a forest with a player unit.
        if (this._path[1]._forest == -1)
        {
            return false;
        }

        var inForest = false;
        // Scans the player's actors for any that stand in the same forest group as the destination
        // cell. The first match ends the loop.
        foreach (Actor actor in MapManager.instance.PlayerFaction.Actors)
        {
            if (!actor.IsActive || actor.Type == Constants.UnitType.PoiDefender)
            {
                continue;
            }
            // Compares against the forest id of _path[1], the cell being entered. Inactive units
            // and POI defenders do not reveal a forest.
            if (actor.CellPosition._forest == this._path[1]._forest)
            {
                inForest = true;
                break;
            }
        }
        return inForest;
    }

    #region externals
    /// <summary>
    /// Stores the caller's callback before switching state, because EnterDying chains it through
    /// OnDeathFinished.
    /// </summary>
    public void Die(AnimationFinishedCallback onFinished)
    {
        this._onDeathFinished = onFinished;
        this._stateMachine.CurrentState = ActorState.Dying;
    }

    /// <summary>
    /// onAttackConnected is invoked without a null check when the hit time elapses, so callers must
    /// pass a non-null delegate.
    /// </summary>
    public void Attack(MapEntity entity, AnimationFinishedCallback onAttackConnected, AnimationFinishedCallback onFinished)
    {
        this._targetEntity = entity;
        this._onAttackFinished = onFinished;
        this._onAttackConnected = onAttackConnected;
        this._stateMachine.CurrentState = ActorState.Attacking;
    }

    /// <summary>
    /// Entered on the target's controller from UpdateAttacking. The entity stored here is the
    /// attacker, which EnterBeingAttacked turns to face.
    /// </summary>
    public void OnAttacked(MapEntity entity, AnimationFinishedCallback onFinished)
    {
        this._targetEntity = entity;
        this._onRecoilFinished = onFinished;
        this._stateMachine.CurrentState = ActorState.BeingAttacked;
    }

    public void Move(List<Map.Cell> path)
    {
        Move(path, null);
    }

    /// <summary>
    /// Replaces any previous path and callback. A null callback is allowed because every call site
    /// checks it.
    /// </summary>
    public void Move(List<Map.Cell> path, MoveFinishedCallback onMoveFinished)
    {
        this._onMoveFinished = onMoveFinished;
        this._path = path;
        this._stateMachine.CurrentState = ActorState.Moving;
    }

    /// <summary>
    /// Cuts a move short by snapping the unit into the cell it was heading for, or into the only
    /// cell if the path has one entry. The callback then runs before the switch to Idle. Calls
    /// outside the Moving state are ignored.
    /// </summary>
    public void StopMoving()
    {
        if (this._stateMachine.CurrentState != ActorState.Moving)
        {
            return;
        }

        if (this._path.Count > 1)
        {
            this.Actor.CellPosition = this._path[1];
        }
        else if (this._path.Count > 0)
        {
            this.Actor.CellPosition = this._path[0];
        }

        if (this._onMoveFinished != null)
        {
            this._onMoveFinished();
        }
        this._stateMachine.CurrentState = ActorState.Idle;
    }

    /// <summary>
    /// A single-model unit plays its Death clip with the death sound. For a squad, dying is shown
    /// as the squad-size change animation instead.
    /// </summary>
    public void PlayDeathAnimation(AnimationFinishedCallback callback)
    {
        if (this.Actor.MaxSquadSize == 1)
        {
            this.Actor.playSound(this.Actor.DeathSound, true);
            //actor dies here
            PlayAnimation("Death", callback);
        }
        else
        {
            //squad member dies here
            this.Actor.AnimateSquadSizeChange(callback);
        }
    }

    /// <summary>
    /// Used for squad attacks so that each member swings and plays its weapon sound at a slightly
    /// different moment.
    /// </summary>
    public IEnumerator PlayAnimationDelayed(string animationName, Animation animation, float delay)
    {
        yield return new WaitForSeconds(delay);
        this.Actor.playSound(this.Actor.WeaponSound, true);
        animation.CrossFade(animationName);
    }

    public void PlayAnimation(string animationName)
    {
        PlayAnimation(animationName, null);
    }

    /// <summary>
    /// Applies the clip to every Animation component under this object, one per squad member model.
    /// With no components the callback still runs at once, so callers waiting on it are not left
    /// hanging.
    /// </summary>
    public void PlayAnimation(string animationName, AnimationFinishedCallback callback)
    {
        var lastClipTime = 0.0f;
        var animations = this.gameObject.GetComponentsInChildren<Animation>();

        if (animations == null || animations.Length == 0)
        {
            //continue for safety when no animation assigned
            if (callback != null)
            {
                callback();
            }
            return;
        }

        // Staggers squad members. It grows by 0.15 for each component that has the clip, so a
        // multi-member attack delay is drawn from 0.2–0.3 s for the first member, 0.35–0.45 s for
        // the second, and so on.
        var audDelay = 0.1f;

        foreach (var anim in animations)
        {
            var animState = anim.animation[animationName];
            if (animState != null)
            {
                //attack and rocket sound wait a bit
                float delay;
                if (animationName == "Attack" && this.Actor.SquadSize > 1)
                {
                    delay = UnityEngine.Random.Range(0.1f + audDelay, 0.2f + audDelay);
                }
                else
                {
                    delay = 0.0f;
                }

                audDelay += 0.15f;

                // grab duration of this clip
                var clipLength = animState.clip.length + delay;
                // A WaitForAnimation coroutine is started each time a component's clip plus delay
                // is longer than any seen before in this loop.
                if (clipLength > lastClipTime && callback != null)
                {
                    lastClipTime = clipLength;
                    this.StartCoroutine(WaitForAnimation(anim.animation, callback));
                }

                // Starting each Idle at a random point and half speed keeps squad members from
                // moving in lockstep.
                if (animState.name == "Idle")
                {
                    // random idle statuses
                    animState.time = UnityEngine.Random.Range(0, animState.length);
                    animState.speed = 0.5f;
                }

                //start the Attack animation but wait for a little time (OK here)
                if (animationName == "Attack" && this.Actor.SquadSize > 1)
                {
                    // Squad attacks are started through the delayed coroutine instead of
                    // crossfading immediately.
                    this.StartCoroutine(PlayAnimationDelayed(animationName, anim, delay));
                }
                else
                {
                    //and start the animation
                    anim.CrossFade(animationName);
                }
            }
            else
            {
                // animation did not exist on actor
                if (callback != null)
                {
                    // A component without this clip invokes the callback immediately, once per
                    // such component.
                    callback();
                }
            }
        }
    }

    /// <summary>
    /// Works on one given object's first Animation in its children rather than on every squad
    /// member. A missing clip logs a warning and completes the callback at once.
    /// </summary>
    public void PlaySingleAnimation(GameObject go, string clipName, AnimationFinishedCallback callback)
    {
        var anim = go.GetComponentInChildren<Animation>();
        AnimationState animState = null;
        if (anim != null)
        {
            animState = anim[clipName];
        }

        if (animState != null)
        {
            if (clipName == "Death")
            {
                // Death is started with Play rather than CrossFade, so it takes over immediately
                // instead of blending in.
                anim.Play("Death");
            }
            else
            {
                anim.CrossFade(clipName);
            }
            if (callback != null)
            {
                StartCoroutine(WaitForAnimation(anim, callback));
            }
        }
        else
        {
            Logger.LogFormattedMessage(Logger.LogType.Warning, "PlaySingleAnimation did not find state for {0}", clipName);
            if (callback != null)
            {
                callback();
            }
        }
    }

    /// <summary>
    /// Snaps the transform to the new cell's world position with no interpolation, unlike the lerp
    /// in UpdateMoving.
    /// </summary>
    public void OnActorMoved(Map.Cell oldCell, Map.Cell newCell)
    {
        this.transform.position = newCell._worldPosition;
    }

    #endregion

    /// <summary>
    /// The state update runs before UpdateParalyzation, so any animation a state starts this frame
    /// is stopped again while paralysed.
    /// </summary>
    public virtual void Update()
    {
        this._stateMachine.Update();
        UpdateParalyzation();
    }

    /// <summary>
    /// Polls once per frame until the clip stops or the actor is deactivated, and then fires the
    /// callback. Deactivation therefore also releases a waiting caller.
    /// </summary>
    private IEnumerator WaitForAnimation(Animation anim, AnimationFinishedCallback callback)
    {
        while (anim.isPlaying && this.Actor.IsActive)
        {
            yield return new WaitForEndOfFrame();
        }

        if (callback != null)
        {
            callback();
        }
    }

    // states
    enum ActorState
    {
        Idle,
        Moving,
        Attacking,
        BeingAttacked,
        Dying
    }

    /// <summary>
    /// Reports the controller state, not the pathfinding result. It stays true while an enemy waits
    /// for the camera focus.
    /// </summary>
    public bool IsMoving
    {
        get
        {
            return this._stateMachine.CurrentState == ActorState.Moving;
        }
    }

    /// <summary>
    /// Raised by ConsiderSpells just before a non-combat spell is cast, after the actor's own
    /// CastingSpell event.
    /// </summary>
    protected Action<Spell> SpellCast
    {
        get;
        set;
    }

    #region Awake

    /// <summary>
    /// Registers one handler set per ActorState and then enters Idle. Idle's onEnter therefore
    /// calls Actor.OnWentIdle here, so Actor must already be assigned when Awake runs.
    /// </summary>
    protected virtual void Awake()
    {
        // setup state machine
        _stateMachine = new StateMachine<ActorState>();

        // add states
        _stateMachine.AddState(new StateMachine<ActorState>.State
        {
            onEnter = EnterIdle,
            onUpdate = UpdateIdle,
            onExit = ExitIdle
        }
        );
        _stateMachine.AddState(new StateMachine<ActorState>.State
        {
            id = ActorState.Moving,
            onEnter = EnterMoving,
            onUpdate = UpdateMoving,
            onExit = ExitMoving
        }
        );
        _stateMachine.AddState(new StateMachine<ActorState>.State
        {
            id = ActorState.Attacking,
            onEnter = EnterAttacking,
            onUpdate = UpdateAttacking,
            onExit = ExitAttacking
        }
        );
        _stateMachine.AddState(new StateMachine<ActorState>.State
        {
            id = ActorState.BeingAttacked,
            onEnter = EnterBeingAttacked,
            onUpdate = UpdateBeingAttacked,
            onExit = ExitBeingAttacked
        }
        );
        _stateMachine.AddState(new StateMachine<ActorState>.State
        {
            id = ActorState.Dying,
            onEnter = EnterDying,
            onUpdate = UpdateDying,
            onExit = ExitDying
        }
        );

        // set initial state
        _stateMachine.CurrentState = ActorState.Idle;

        // create combat text (specify the anchor, if it exists)
        var anchorObject = Utility.FindChildObject(this.gameObject, "HealthBarAnchor", true);
        // Units without a HealthBarAnchor child get the combat text on their root object.
        if (anchorObject == null)
        {
            anchorObject = this.gameObject;
        }
        this.CombatText = anchorObject.AddComponent<CombatText>();
    }

    #endregion

    #region Idle state

    /// <summary>
    /// Actor.OnWentIdle is called on every entry to Idle, including after death and after a
    /// swamp-damage squad loss.
    /// </summary>
    private void EnterIdle(ActorState prevState)
    {
        if (!_dyingToSwampDamage)
        {
            PlayAnimation("Idle");
        }
        this.Actor.OnWentIdle();
    }

    private void UpdateIdle()
    {
    }

    private void ExitIdle(ActorState nextState)
    {
    }

    #endregion

    #region Moving state

    void EnterMoving(ActorState prevState)
    {
        // Quicksaving stays disabled until ExitMoving re-enables it.
        MapManager.instance.CanQuicksave = false;
        _focused = true;
        this.transform.localEulerAngles = new Vector3(0, 0, 0);
        // Only units outside the player faction get the camera treatment. Player units start
        // running immediately.
        if (this.Actor.FactionType != MapManager.instance.PlayerFaction.FactionType)
        {
            // no animations if both cells are in a forest or you're trying to move in a circle
            if (_path[0]._forest != -1 && _path[_path.Count - 1]._forest != -1 || _path[0] == _path[_path.Count - 1])
            {
                // Returns before OnStartedMovement and without the Run clip. _focused is already
                // true, so UpdateMoving still steps the unit along its path.
                return;
            }
            // enemies followed by camera
            _focused = false;
            // Movement is held back until the camera reaches the unit. The callback then resets
            // progress, starts running and has the camera follow the actor.
            MapManager.instance.GetMapCamera().FocusOn(this.Actor.CellPosition, 1.0f, delegate
            {
                _focused = true;
                _movePercent = 0.0f;
                //playing the animation from a completion callback is causing "frozen actors",
                //so we remove the wait-for-finish for the time being
                this.PlayAnimation("Run");
                MapManager.instance.GetMapCamera().FollowEntity(this.Actor);
            });
        }
        else
        {
            this.PlayAnimation("Run");
        }
        this.Actor.OnStartedMovement();
    }

    /// <summary>
    /// Each frame advances one segment of the path. A segment ends exactly at 1.0, because Clamp01
    /// caps the sum at 1.0 and the equality test relies on that.
    /// </summary>
    void UpdateMoving()
    {
        if (!_focused)
        {
            return;
        }
        // dropped back to idle before fully reaching the destiniation, due to movement point boundaries
        var stopMoving = false;
        if (_path == null)
        {
            this._stateMachine.CurrentState = ActorState.Idle;
            return;
        }
        else
        {
            // Stops when the path has no next cell or the next cell costs more than the points
            // left. Example: 3 points left and a Rough next cell, cost 3, still moves; 2 points
            // left does not.
            if (_path.Count <= 1 ||
                this.Actor.MovementPointsRemaining < NodeCost(_path[1]))
            {
                //stop!
                this.Actor.CellPosition = _path[0];
                this._stateMachine.CurrentState = ActorState.Idle;

                if (_onMoveFinished != null)
                {
                    _onMoveFinished();
                }
                stopMoving = true;
            }
        }

        if (!stopMoving)
        {
            // update the move percentage
            _movePercent = Mathf.Clamp01(_movePercent + (Time.deltaTime * MoveSpeed));

            // update position by lerping between cell positions
            this.transform.position = Vector3.Lerp(_path[0]._worldPosition, _path[1]._worldPosition, _movePercent);

            // update orientation
            var vecDif = _path[1]._worldPosition - _path[0]._worldPosition;
            // Atan2(x, z) yields the yaw about the Y axis, so the model faces along the segment on
            // the ground plane.
            this.transform.localEulerAngles = new Vector3(0, Mathf.Rad2Deg * Mathf.Atan2(vecDif.x, vecDif.z), 0);

            // did we finish the leftover move into the next cell?
            if (_movePercent == 1.0f)
            {
                // Notified with the entered cell before swamp damage and before the path is
                // shortened, because both of those read _path[1].
                this.Actor.OnMoving(_path[1]);

                //check swamp damage hit
                this.CheckSwampDamage();

                if (this.Actor.FactionType == MapManager.instance.EnemyFaction.FactionType)
                {
                    // enemies hide in forests
                    if (this._path.Count > 1)
                    {
                        // Entering a forest cell hides a hidden enemy as Forest only when no
                        // player unit shares that forest. Leaving forest turns a Forest-hidden
                        // enemy Visible.
                        if (this._path[1]._forest != -1 &&
                            this.Actor.VisibleState == Constants.VisibleStates.Hidden &&
                            !PlayerInForest())
                        {
                            this.Actor.VisibleState = Constants.VisibleStates.Forest;
                        }
                        if (this._path[1]._forest == -1 &&
                            this.Actor.VisibleState == Constants.VisibleStates.Forest)
                        {
                            this.Actor.VisibleState = Constants.VisibleStates.Visible;
                        }
                    }
                }

                // reduce mvmt pts
                this.Actor.MovementPointsRemaining -= NodeCost(_path[1]);
                // reset move %
                _movePercent = 0.0f;
                // remove the cell we've already traveled over
                _path.RemoveAt(0);
            }
        }
    }

    /// <summary>
    /// Runs on every exit from Moving, whichever path led there.
    /// </summary>
    void ExitMoving(ActorState nextState)
    {
        MapManager.instance.CanQuicksave = true;
        this.Actor.OnEndedMovement();
    }

    #endregion

    #region Attacking state

    /// <summary>
    /// Resets both completion flags so that a leftover true value from an earlier attack cannot end
    /// this one early.
    /// </summary>
    void EnterAttacking(ActorState prevState)
    {
        //have a look at the actor in the loadgame cb of this object
        if (this.Actor.CellPosition == null)
        {
            // Without a cell position the unit skips facing, animation and projectile. The hit
            // fires on the next update.
            this._timeUntilHit = 0.01f;
            this._attackFinished = false;
            this._recoilFinished = false;
            return;
        }

        // face the target
        var vecDif = this._targetEntity.CellPosition._worldPosition - this.Actor.CellPosition._worldPosition;
        this.transform.localEulerAngles = new Vector3(0, Mathf.Rad2Deg * Mathf.Atan2(vecDif.x, vecDif.z), 0);
        var animName = "Attack";
        this._attackFinished = false;
        this._recoilFinished = false;

        PlayAnimation(animName, OnAttackFinished);

        // Starts the countdown to the hit moment that UpdateAttacking uses.
        this._timeUntilHit = this.Actor.AttackHitTime;

        // An empty prefab path means a melee unit. Otherwise the projectile is purely visual, and
        // the damage moment is still decided by _timeUntilHit.
        if (this.Actor.RangedAttackPrefab.Length > 0)
        {
            var rangedAttackPrefab = Resources.Load(this.Actor.RangedAttackPrefab) as GameObject;
            Vector3 origin = Vector3.zero, target = Vector3.zero;

            if (rangedAttackPrefab != null)
            {
                // The projectile starts at a Launcher child if the unit has one and otherwise at
                // the unit's root.
                var launcher = Utility.FindChildObject(this.gameObject, "Launcher");
                if (launcher != null)
                {
                    origin = launcher.transform.position;
                }
                else
                {
                    origin = this.gameObject.transform.position;
                }
                var lander = Utility.FindChildObject(this._targetEntity.GameObject, "Lander");
                if (lander != null)
                {
                    target = lander.transform.position;
                }
                else
                {
                    //some units don't have landers, use a default
                    target = this._targetEntity.GameObject.transform.position + new Vector3(0, 1.0f, 0);
                }
                //and shoot to kill
                var goRangedAttack = GameObject.Instantiate(rangedAttackPrefab) as GameObject;
                var projectile = goRangedAttack.GetComponent<Projectile>();
                projectile.Shoot(origin, target, null);
            }
            else
            {
                var err = "Ranged attack prefab is null for " + Actor.Type + ".";
                Logger.LogMessage(err, Logger.LogType.Warning);
            }
        }

        this.Actor.OnAttacking();
    }

    /// <summary>
    /// Runs the hit exactly once. After that it waits each frame for both flags before returning to
    /// Idle.
    /// </summary>
    void UpdateAttacking()
    {
        if (this._timeUntilHit > 0.0f)
        {
            this._timeUntilHit -= Time.deltaTime;
            if (this._timeUntilHit <= 0.0f)
            {
                // The target's controller is given OnEnemyRecoilFinished, so this attack ends only
                // after the target's recoil or death animation completes.
                this._onAttackConnected();

                if (this._targetEntity is Actor)
                {
                    var targetActor = this._targetEntity as Actor;

                    if (targetActor.Hitpoints > 0.0f)
                    {
                        targetActor.Controller.OnAttacked(this.Actor, OnEnemyRecoilFinished);
                    }
                    else
                    {
                        // targetActor died
                        targetActor.Controller.Die(OnEnemyRecoilFinished);
                    }

                    // handle POI defenders attacking once. exits the FSM for now
                    if (this.Actor.Type == Constants.UnitType.PoiDefender)
                    {
                        // A POI defender marks its attack done at the hit, without waiting for its
                        // attack clip to finish.
                        this._attackFinished = true;
                    }
                }
                else
                {
                    // skip over enemy recoil animation, it's not an actor.
                    OnEnemyRecoilFinished();
                }
            }
        }

        if (this._attackFinished && this._recoilFinished)
        {
            this._stateMachine.CurrentState = ActorState.Idle;
        }
    }

    /// <summary>
    /// AttackingOver is raised before the caller's onFinished.
    /// </summary>
    void ExitAttacking(ActorState nextState)
    {
        if (this.Actor != null &&
            this.Actor.AttackingOver != null)
        {
            this.Actor.AttackingOver(this.Actor);
        }
        if (this._onAttackFinished != null)
        {
            this._onAttackFinished();
        }
    }

    void OnEnemyRecoilFinished()
    {
        this._recoilFinished = true;
    }

    void OnAttackFinished()
    {
        this._attackFinished = true;
    }

    #endregion

    #region BeingAttacked state

    /// <summary>
    /// Falls back to an unrotated recoil when either unit has no cell. This happens around loading.
    /// </summary>
    void EnterBeingAttacked(ActorState prevState)
    {
        if (this.Actor.CellPosition == null || this._targetEntity.CellPosition == null)
        {
            this.PlayAnimation("Recoil", OnRecoilFinished);
            return;
        }

        // face the target
        var vecDif = this._targetEntity.CellPosition._worldPosition - this.Actor.CellPosition._worldPosition;

        // A paralysed unit neither turns nor recoils, but still completes the recoil chain so the
        // attacker's state can end.
        if (!IsParalyzed)
        {
            this.transform.localEulerAngles = new Vector3(0, Mathf.Rad2Deg * Mathf.Atan2(vecDif.x, vecDif.z), 0);
            // recoil animation
            this.PlayAnimation("Recoil", OnRecoilFinished);
        }
        else
        {
            OnRecoilFinished();
        }
    }

    void UpdateBeingAttacked()
    {

    }

    void ExitBeingAttacked(ActorState nextState)
    {
    }

    /// <summary>
    /// End of the recoil chain: the attacker's callback runs first, and only then does this unit
    /// return to Idle.
    /// </summary>
    void SquadMemberDeathAnimationDone()
    {
        if (this._onRecoilFinished != null)
        {
            this._onRecoilFinished();
        }
        this._stateMachine.CurrentState = ActorState.Idle;
    }

    /// <summary>
    /// Every recoil is followed by the squad-size animation, which handles any squad members lost
    /// to the hit.
    /// </summary>
    void OnRecoilFinished()
    {
        this.Actor.AnimateSquadSizeChange(SquadMemberDeathAnimationDone);
    }

    #endregion

    #region Dying state

    void EnterDying(ActorState prevState)
    {
        // For a squad unit this plays the squad-size change animation instead of a Death clip.
        PlayDeathAnimation(OnDeathFinished);
    }

    void UpdateDying()
    {

    }

    void ExitDying(ActorState nextState)
    {

    }

    /// <summary>
    /// Runs the caller's callback before deactivating, so the callback still sees the actor as
    /// active.
    /// </summary>
    void OnDeathFinished()
    {
        if (this._onDeathFinished != null)
        {
            this._onDeathFinished();
        }
        this.Actor.IsActive = false;
        this._stateMachine.CurrentState = ActorState.Idle;
    }

    #endregion

    #region AI

    /// <summary>
    /// Returns the smaller of the two axis differences. Example: from (0,0) to (5,2) it returns 2.
    /// </summary>
    public int Heuristic(Map.Cell start, Map.Cell end)
    {
        // simple x/y hueristic
        return Mathf.Min(Mathf.Abs(start.x - end.x), Mathf.Abs(start.y - end.y));
    }

    /// <summary>
    /// Movement point price of entering a cell. Flyers pay 1 everywhere, and any terrain type not
    /// listed costs 10.
    /// </summary>
    public int NodeCost(Map.Cell node)
    {
        // flying actors can fly over everything
        if (this.Actor.MovementType == Constants.MovementType.Flying)
        {
            return 1;
        }

        switch (node._terrainType)
        {
            case Map.TerrainType.Plains: return 1;
            case Map.TerrainType.Water: return 1;
            case Map.TerrainType.Forest: return 2;
            case Map.TerrainType.Rough: return 3;
            case Map.TerrainType.Swamp: return 2;
            case Map.TerrainType.Quicksand: return 2;
            default: return 10;
        }
    }

    /// <summary>
    /// Used for the final cell of a path.
    /// </summary>
    public bool CanLandOn(Map.Cell node)
    {
        // Impassible cells are blocked for every mover. Water is allowed only for flyers. Inactive
        // occupants and the actor itself don't block.
        return node._terrainType != Map.TerrainType.Impassible &&
            (node._terrainType != Map.TerrainType.Water || this.Actor.MovementType == Constants.MovementType.Flying) &&
            (node.Entity == null || !node.Entity.IsActive || node.Entity == this.Actor);
    }

    /// <summary>
    /// Differs from CanLandOn only in letting the actor pass through a cell held by an actor of its
    /// own faction.
    /// </summary>
    public bool CanPassThrough(Map.Cell node)
    {
        return node._terrainType != Map.TerrainType.Impassible &&
            (node._terrainType != Map.TerrainType.Water || this.Actor.MovementType == Constants.MovementType.Flying) &&
            (node.Entity == null || !node.Entity.IsActive || node.Entity == this.Actor || (node.Actor != null && node.Actor.FactionType == this.Actor.FactionType));
    }

    /// <summary>
    /// Exposes the actor's remaining points to the pathfinding agent interface.
    /// </summary>
    public int MovementPointsRemaining
    {
        get
        {
            return this.Actor.MovementPointsRemaining;
        }
    }

    /// <summary>
    /// Picks the cell with the highest positive weight. Ties keep the first cell enumerated, and
    /// null is returned when no cell scores above zero.
    /// </summary>
    public Map.Cell FindBestAttackPosition(MapEntity target, bool onlyOneTurn)
    {
        var inRange = GetCellsInRangeOfTarget(target);

        Map.Cell bestAttack = null;
        var bestWeight = 0.0f;
        foreach (var cell in inRange)
        {
            var weight = WeighCell(target, cell, onlyOneTurn);
            if (weight > bestWeight)
            {
                bestWeight = weight;
                bestAttack = cell;
            }
        }

        return bestAttack;
    }

    /// <summary>
    /// Scores a cell as a place to attack from. Example: reachable in one turn, no structures
    /// nearby and attack allowed gives 0.75·0.5 + 0.5·0.3 + 1·0.2 = 0.725.
    /// </summary>
    float WeighCell(MapEntity target, Map.Cell cell, bool onlyOneTurn)
    {
        var w1 = 0.5f; // how close to the target is this actor
        var w2 = 0.3f; // how many structures are nearby
        var w3 = 0.2f; // are we going to attack

        // only consider cells within attack range
        var targetDist = Map.instance.Distance(target.CellPosition, cell);

        // Outside this actor's own attack range, or more than one cell from a Monolith, the cell
        // is rejected with 0.
        if (targetDist > this.Actor.MaxAttackRange ||
            targetDist < this.Actor.MinAttackRange ||
            (target is Monolith && targetDist > 1))
        {
            return 0.0f;
        }

        // only consider positions we can physically get to
        var activePath = Map.instance.pathfinder.FindPath(this.Actor.Controller, this.Actor.CellPosition, cell, false);
        if (activePath == null)
        {
            return 0.0f;
        }

        // how many turns will it take to arrive here
        var mvmtPts = activePath[activePath.Count - 1]._gCost;
        var numTurnsAway = Mathf.CeilToInt((float)mvmtPts / this.Actor.MovementRate);

        if (onlyOneTurn &&
            numTurnsAway > 1)
        {
            return 0.0f;
        }

        // clamp distance weight 3 turns, it's useless to consider cells beyond that
        var w1t = 1 - Mathf.Min(4.0f, numTurnsAway) / 4.0f;

        // how many structures will we be within support range
        var w2t = 0.5f;
        var structures = MapManager.instance.GetSupportInRange(cell);
        if (structures.Count != 0)
        {
            // With n structures of which e are enemies, this ends as 0.5 − e/n clamped to 0..1.
            // One friendly and one enemy structure gives 0, while no structures or only friendly
            // ones give 0.5.
            w2t = (structures.Count / 2.0f);

            foreach (var structure in structures)
            {
                if (structure.FactionType == Constants.FactionType.Neutral)
                {
                    continue;
                }

                // support from friends, weakness from enemies
                w2t += (structure.FactionType == this.Actor.FactionType) ? 0 : -1;
            }

            w2t /= structures.Count;
            w2t = Mathf.Min(1.0f, Mathf.Max(0.0f, w2t));
        }

        // cannot attack if too close
        var w3t = 1.0f;

        if (target != null && target is Actor)
        {
            var actor = target as Actor;
            var dist = Map.instance.Distance(target.CellPosition, cell);
            // The attack term is zeroed when this cell sits within the target actor's own minimum
            // range.
            if (dist <= actor.MaxAttackRange &&
                dist <= actor.MinAttackRange)
            {
                w3t = 0.0f;
            }
        }
        // don't attack natives from a close position
        else if (target != null && target is PointOfInterest)
        {
            var dist = Map.instance.Distance(target.CellPosition, cell);
            // A non-neutral point of interest adjacent to the cell zeroes the attack term.
            if (dist == 1 &&
                target.FactionType != Constants.FactionType.Neutral)
            {
                w3t = 0.0f;
            }
        }

        return (w1t * w1) + (w2t * w2) + (w3t * w3);
    }

    /// <summary>
    /// Returns a ready combat spell, from the hero first and then from the faction's POI spells,
    /// for the caller to cast. When neither has one, the overload may cast a non-combat POI spell
    /// instead, and this method still returns null.
    /// </summary>
    public Spell ConsiderSpells()
    {
        // first try to cast battlefield spells
        Spell spell = null;

        if (this.Actor is Hero)
        {
            // heroes, but open up to other actors later
            var hero = this.Actor as Hero;
            spell = hero.Spells.Where(s => s.IsReady && s is CombatSpell).FirstOrDefault<Spell>();
        }

        if (spell == null)
        {
            // POI spells
            spell = MapManager.instance.GetFaction(this.Actor.FactionType).POISpells.Values.Where(s => s.IsReady && s is CombatSpell).FirstOrDefault<Spell>();
        }

        if (spell == null)
        {
            ConsiderSpells(() =>
            {
                if (this.Actor.CastedSpell != null)
                {
                    this.Actor.CastedSpell(this.Actor, spell);
                }
            });
        }

        return spell;
    }

    /// <summary>
    /// onFinished is always handed on: to Spell.Cast when a target is found, and called directly
    /// otherwise. Monks never cast from here.
    /// </summary>
    public void ConsiderSpells(Spell.SpellFinishedCallback onFinished)
    {
        var spell = MapManager.instance.GetFaction(this.Actor.FactionType).POISpells.Values.Where(s => s.IsReady && !(s is CombatSpell)).FirstOrDefault<Spell>();

        if (this.Actor.Type == Constants.UnitType.Monk)
        {
            spell = null;
        }

        // weigh the cells we can target; with none worth a cast, nothing is cast
        var targetCell = spell != null ? FindBestTargetOfSpell(this.Actor, spell) : null;
        if (targetCell != null)
        {

            // focus on it
            var cam = MapManager.instance.GetMapCamera();
            // The camera focus uses an empty completion callback, so the cast below starts without
            // waiting for it.
            cam.FocusOn(targetCell, 0.0f, cam.DefaultZoom, delegate
            {
            });

            if (this.Actor.CastingSpell != null)
            {
                this.Actor.CastingSpell(this.Actor, spell);
            }

            if (this.SpellCast != null)
            {
                this.SpellCast(spell);
            }

            // cast it
            spell.Cast(this.Actor, targetCell, onFinished);
        }
        else
        {
            if (onFinished != null)
            {
                onFinished();
            }
        }
    }

    /// <summary>
    /// Floods outward from the target between distance 1 and the attack range using this actor's
    /// movement rules. The target's own cell passes both tests so the flood can start from the
    /// occupied cell.
    /// </summary>
    List<Map.Cell> GetCellsInRangeOfTarget(MapEntity enemy)
    {
        var max = this.Actor.MaxAttackRange;

        // monoliths cannot be routed through
        if (enemy is PointOfInterest && enemy.FactionType == Constants.FactionType.Neutral)
        {
            // Neutral points of interest can only be attacked from adjacent cells.
            max = 1;
        }

        // find all valid attack positions
        return Map.instance.pathfinder.FloodOutwards(
            enemy.CellPosition,
            1, // 0 will enable self-targeting
            max,

            // valid test NODE
            cell =>
            {
                if (cell == enemy.CellPosition)
                {
                    return true;
                }
                return CanPassThrough(cell);
            },

            // valid test LANDING
            cell =>
            {
                if (cell == enemy.CellPosition)
                {
                    return true;
                }
                return CanLandOn(cell);
            },

            // the cost callback for gcost accumulation
            NodeCost
        );
    }

    /// <summary>
    /// AOE spells are placed by their summed area score. Other spells pick the single cell within
    /// range that scores highest above zero, or null if none does.
    /// </summary>
    public Map.Cell FindBestTargetOfSpell(Actor caster, Spell spell)
    {
        if (spell is AOESpell)
        {
            return FindBestAOESpellPlacement(caster, spell as AOESpell);
        }
        else
        {
            // find all valid positions
            var validPositions = Map.instance.pathfinder.FloodOutwards(
                caster.CellPosition,
                0, // 0 will enable self-targeting
                spell.Range
            );

            // accumulate all the values of valid spell positions by cost
            Map.Cell bestPlacement = null;
            var bestPlacementWeight = 0.0f;

            foreach (var cell in validPositions)
            {
                // Calls the spell overload of WeighCell, not the attack-position one above.
                var weightOfCell = WeighCell(cell, caster, spell);
                if (weightOfCell > bestPlacementWeight)
                {
                    bestPlacementWeight = weightOfCell;
                    bestPlacement = cell;
                }
            }

            return bestPlacement;
        }
    }

    /// <summary>
    /// For each candidate centre, sums the scores of every cell within the spell radius. Example: a
    /// centre whose area holds two wounded enemies beats one holding a single wounded enemy.
    /// </summary>
    public Map.Cell FindBestAOESpellPlacement(Actor caster, AOESpell spell)
    {
        // find all valid positions
        var validPositions = Map.instance.pathfinder.FloodOutwards(
            caster.CellPosition,
            0, // 0 will enable self-targeting
            spell.Range
        );

        // accumulate all the values of valid spell positions by cost
        Map.Cell bestPlacement = null;
        var bestPlacementWeight = 0.0f;

        foreach (var cell in validPositions)
        {
            var weightOfRipple = 0.0f;

            // go through each cell in the potential AOE ripple
            var rippleCells = Map.instance.pathfinder.FloodOutwards(
                cell,
                0, // 0 will enable self-targeting
                spell.Radius
            );

            foreach (var rippleCell in rippleCells)
            {
                weightOfRipple += WeighCell(rippleCell, caster, spell as Spell);
            }

            if (weightOfRipple > bestPlacementWeight)
            {
                bestPlacementWeight = weightOfRipple;
                bestPlacement = cell;
            }
        }

        return bestPlacement;
    }

    /// <summary>
    /// Adds the temperature of the area to a value term for the unit standing on the cell. Example:
    /// an enemy hero with 30 HP hit by 40 damage gives 30 × 5 × 2 = 300.
    /// </summary>
    public float WeighCell(Map.Cell cell, Actor caster, Spell spell)
    {
        // gets more useful as we get close to a closing victory
        var w1 = TakeTemperature(cell, caster);

        // only AOE has an impact for now
        var w2 = 0.0f;

        // modifier for hitting a Hero (inverse for friendlies)
        var heroMod = 2.0f;

        // if an enemy can be killed by it
        var deathMod = 5.0f;

        var damagedActor = cell.Entity as Actor;
        if (damagedActor != null &&
            damagedActor.IsActive)
        {
            if (spell.IntendedTarget == Spell.TargetType.Friendly)
            {
                if (damagedActor.FactionType == caster.FactionType)
                {
                    // give more weight to healing an ally's hitpoints
                    w2 += damagedActor.Hitpoints;
                }
            }
            else if (spell.IntendedTarget == Spell.TargetType.Enemy)
            {
                if (damagedActor.FactionType != caster.FactionType &&
                    damagedActor.FactionType != Constants.FactionType.Neutral)
                {
                    // damaging a real enemy is worth more
                    w2 += damagedActor.Hitpoints;
                }

                // award a bonus for killing a unit, more of one for Heroes
                if (spell.Damage >= damagedActor.Hitpoints)
                {
                    // Only enemy hitpoints were added above, so for an ally or a neutral unit this
                    // multiplies 0 and adds nothing.
                    w2 *= deathMod;
                }
            }

            if (damagedActor is Hero)
            {
                w2 *= heroMod;
            }
        }

        return w2 + w1;
    }

    /// <summary>
    /// Sums a value per active non-neutral actor within 8 cost units, split into same-faction
    /// warmth and other-faction coldness. The result is nonzero only when both sides are present.
    /// </summary>
    public float TakeTemperature(Map.Cell cell, Actor caster)
    {
        var weight = 0.0f;

        var radius = 8; // max forecasting, should be farther than anyone can move in a place

        // compute and balance my temperature
        var temperatureValues = new float[] { 3.0f, 2.7f, 2.4f, 2.0f, 1.6f, 1.1f, 0.7f, 0.4f };
        var warmth = 0.0f;
        var coldness = 0.0f;

        foreach (var radiatedCell in Map.instance.pathfinder.FloodOutwards(cell, 0, radius))
        {
            // am I generating heat?
            var actor = radiatedCell.Entity as Actor;
            if (actor != null &&
                actor.FactionType != Constants.FactionType.Neutral &&
                actor.IsActive)
            {
                // cancel out trivial closeness
                var closeness = Mathf.Clamp(radius - radiatedCell._gCost, 0, radius - 1);
                if (actor.FactionType == caster.FactionType)
                {
                    warmth += temperatureValues[closeness];
                }
                else
                {
                    coldness += temperatureValues[closeness];
                }
            }
        }

        if (warmth != 0 && coldness != 0)
        {
            // The average of the two totals. Example: warmth 3.0 and coldness 1.0 give 2.0.
            weight = (warmth / 2.0f + coldness / 2.0f);
        }
        return weight;
    }

#endregion

    #region Actor
    public Actor Actor
    {
        get
        {
            return this._actor;
        }
        set
        {
            this._actor = value;
        }
    }

    #endregion

    #region IJSSerializable implementation
    public DeserializationPass DeserializationPass
    {
        get;
        set;
    }

    public virtual bool Deserialize(Dictionary<string, object> dict)
    {
        return true;
    }

    public virtual Dictionary<string, object> Serialize()
    {
        var dict = new Dictionary<string, object>();

        return dict;
    }
    #endregion
    #region paralyzation
    public delegate void AnimationFinishedCallback();
    public delegate void MoveFinishedCallback();

    public bool IsParalyzed
    {
        get;
        private set;
    }

    /// <summary>
    /// Swaps the shader on the primary renderers and forces _Saturation to 1. UpdateParalyzation
    /// then freezes animations every frame until Unparalyze.
    /// </summary>
    public void Paralyze(Shader shader)
    {
        this.IsParalyzed = true;
        var renderers = Utility.GetPrimaryRenderer(this.gameObject);
        foreach (var render in renderers)
        {
            render.material.shader = shader;
            //override the saturation, because it's already been set on the original material
            render.material.SetFloat("_Saturation", 1);
        }
    }

    /// <summary>
    /// Clears the flag before playing Idle, so the next Update does not stop that clip.
    /// </summary>
    public void Unparalyze()
    {
        this.IsParalyzed = false;
        PlayAnimation("Idle");

        var renderers = Utility.GetPrimaryRenderer(this.gameObject);
        foreach (var render in renderers)
        {
            // Resets the renderers to the VertexLit shader while keeping each material's RGB and
            // setting its alpha to 0.3.
            render.material.shader = Shader.Find("VertexLit");
            render.material.SetColor("_Color", new Color(render.material.color.r, render.material.color.g, render.material.color.b, 0.3f));
        }
    }

    /// <summary>
    /// While paralysed, any playing clip other than Death is stopped each frame. Death animations
    /// therefore still finish.
    /// </summary>
    private void UpdateParalyzation()
    {
        if (this.IsParalyzed == true)
        {
            foreach (var anim in this.Actor.GameObject.GetComponentsInChildren<Animation>(true))
            {
                if (anim.isPlaying == true &&
                    anim.IsPlaying("Death") == false)
                {
                    anim.Stop();
                }
            }
        }
    }
    #endregion
}
