/*
 * Support spell that, during its release state, fires NumProjectiles copies of PrefabName from the
 * caster's "Launcher" child toward the target cell, at most one per frame and spaced by random
 * intervals. On arrival, only the projectile with the middle index moves the casting state machine
 * to Hit; when the target is an actor, this waits for the actor's attacked reaction. After the
 * last projectile fires, the spell enters Travel, which does no per-frame work and waits for that
 * Hit. Release and travel durations are measured on exit and written back through
 * SetCastingDurations.
 */
using System;
using UnityEngine;

using Bridaro.Common;

public class CombatSupportProjectileSpell : CombatSupportSpell
{
  private int _projectileIndex;
  private float _projectileDelayTime;
  private float _releaseStartTime;
  private float _travelStartTime;

  protected GameObject _prefab;

  public CombatSupportProjectileSpell() {
  }

  public string PrefabName { get; protected set; }

  public int NumProjectiles { get; set; }
  public float MaxProjectileOffset { get; set; }
  public float MinProjectileInterval { get; set; }
  public float MaxProjectileInterval { get; set; }

  protected override void EnterCharge(CastState previousState)
  {
    AudioManager.Instance.playSound(SoundFile, HBAudioType.SFX);
    CastStateEvents[Convert.ToInt32(CastState.Charge)].Invoke(this, Caster.FactionType);
    _castStartTime = _delayTime = Time.time;
  }

  protected override void EnterRelease(CastState previousState)
  {
    _delayTime = _releaseStartTime = Time.time;

    CastStateEvents[Convert.ToInt32(CastState.Release)].Invoke(this, Caster.FactionType);

    _prefab = Resources.Load(PrefabName) as GameObject;

    _projectileIndex = 0;
    // Zero is already in the past, so the first projectile leaves on the first release update.
    _projectileDelayTime = 0f;
  }

  protected override void UpdateRelease()
  {
    if (_projectileIndex < NumProjectiles) {
      // The callback captures this local copy, because the field keeps changing as later
      // projectiles fire.
      int projectileIndex = _projectileIndex;

      if (Time.time >= _projectileDelayTime) {
        GameObject arrowObj = (GameObject)GameObject.Instantiate(_prefab);
        Projectile projectile = arrowObj.GetComponent<Projectile>();
        Vector3 launchPosition = Utility.FindChildObject(CasterPosition.Entity.GameObject, "Launcher", true).transform.position;

        projectile.Shoot(
          launchPosition,
          Cell._worldPosition + new Vector3(
            UnityEngine.Random.Range(0f, MaxProjectileOffset),
            0f,
            UnityEngine.Random.Range(-MaxProjectileOffset, 0f)
          ),
          delegate() {
            // Integer division picks the middle projectile: 15 gives index 7 and 5 gives index 2.
            // With NumProjectiles at zero, no projectile fires, so none of these callbacks ever
            // sets Hit.
            if (projectileIndex == NumProjectiles / 2) {
              Actor actor = Cell.Entity as Actor;

              if (actor != null) {
                actor.Controller.OnAttacked(CasterPosition.Entity, delegate {
                  CastingStateMachine.CurrentState = CastState.Hit;
                });
              } else {
                CastingStateMachine.CurrentState = CastState.Hit;
              }
            }
          }
        );

        ++_projectileIndex;
        // The next shot waits a fresh random interval after this frame's time; for example, 0.01
        // to 0.1 seconds for arrows.
        _projectileDelayTime = Time.time + UnityEngine.Random.Range(MinProjectileInterval, MaxProjectileInterval);
      }
    }
    else {
      CastingStateMachine.CurrentState = CastState.Travel;
    }
  }

  protected override void ExitRelease(CastState nextState)
  {
    // Replaces the release duration with the real elapsed release time and keeps the other three
    // durations.
    SetCastingDurations(this.ChargeDuration, Time.time-_releaseStartTime, this.TravelDuration, this.HitDuration);
  }

  protected override void EnterTravel(CastState previousState)
  {
    _travelStartTime = Time.time;
    CastStateEvents[Convert.ToInt32(CastState.Travel)].Invoke(this, Caster.FactionType);
  }

  /// <summary>
  /// Intentionally empty: Travel ends when the middle projectile's callback sets Hit.
  /// </summary>
  protected override void UpdateTravel()
  {
  }

  protected override void ExitTravel(CastState nextState)
  {
    SetCastingDurations(this.ChargeDuration, this.ReleaseDuration, Time.time - _travelStartTime, this.HitDuration);
  }
}
