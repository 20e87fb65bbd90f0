using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Bridaro.Common;

/// <summary>
/// Runs the fights on the map, one at a time and over frames: the camera closes in, the attacker
/// strikes, the defender strikes back when it can reach, the structures in range give their side
/// support fire, then the dead are reported, a structure whose defenders fell is defeated and
/// taken, and CombatEnded is raised once. A structure fights through its Defenders. The sequence
/// holds at each step while the combat is paused.
/// </summary>
public class CombatManager
{
    private static CombatManager _instance = null;

    private readonly Queue<KeyValuePair<Actor, MapEntity>> _pendingCombats = new Queue<KeyValuePair<Actor, MapEntity>>();
    private bool _isRunning;

    // the fight being run, for the death handler
    private Actor _attacker;
    private Actor _defender;
    private readonly List<KeyValuePair<Actor, Actor>> _deaths = new List<KeyValuePair<Actor, Actor>>();

    private CombatManager()
    {
    }

    public static CombatManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new CombatManager();
            }

            return _instance;
        }
    }

    /// <summary>
    /// The next access to Instance creates a fresh manager with no subscribers; each map starts
    /// with one.
    /// </summary>
    public static void ClearInstance()
    {
        _instance = null;
    }

    #region Events
    /// <summary>
    /// Raised once per InitiateCombat, in a later frame: after the fight and its reports, or when
    /// nothing was fought.
    /// </summary>
    public event Action CombatEnded;
    /// <summary>
    /// Raised before the first blow: the attacker and the unit or structure it attacks.
    /// </summary>
    public event Action<Actor, MapEntity> CombatStart;
    /// <summary>
    /// A unit that died in the fight, and the unit of the other side.
    /// </summary>
    public event Action<Actor, Actor> CombatantDied;
    /// <summary>
    /// The defenders of a structure fell; the second argument is the attacker.
    /// </summary>
    public event Action<Structure, Actor> StructuredDefeated;
    #endregion

    #region Properties
    /// <summary>
    /// While set, a running fight waits before its next step.
    /// </summary>
    public bool IsPaused { get; set; }

    /// <summary>
    /// True while a fight runs or waits to run.
    /// </summary>
    public bool IsFighting { get { return _isRunning || _pendingCombats.Count > 0; } }

    /// <summary>
    /// True while the camera shows the close view of a fight.
    /// </summary>
    public bool InCombatView { get; private set; }
    #endregion

    #region Methods
    /// <summary>
    /// An attacker with an action point left may fight an active target of another side within its
    /// attack range. A neutral or unowned structure, or one without defenders, is taken instead of
    /// fought, from an adjacent cell.
    /// </summary>
    public bool CanFight(Actor attacker, MapEntity target)
    {
        if (attacker == null || target == null || attacker.Controller == null || !attacker.IsActive || !target.IsActive ||
            attacker.ActionPointsRemaining <= 0 || attacker.Type == Constants.UnitType.Monk ||
            target.FactionType == attacker.FactionType)
        {
            return false;
        }

        int distance = Map.instance.Distance(attacker.CellPosition, target.CellPosition);
        Structure structure = target as Structure;
        if (IsTakenWithoutFight(structure))
        {
            return distance == 1;
        }

        // A unit fights back through its controller; units of no side have none.
        Actor actor = target as Actor;
        if (structure == null && (actor == null || actor.Controller == null))
        {
            return false;
        }

        return distance >= attacker.MinAttackRange && distance <= attacker.MaxAttackRange;
    }

    /// <summary>
    /// Starts a fight and returns true. When there is nothing to fight it returns false: a
    /// structure that is taken without a fight is taken at once, and a target out of reach is
    /// left alone. Either way CombatEnded follows once, in a later frame, after any fight asked
    /// for earlier.
    /// </summary>
    public bool Fight(Actor attacker, MapEntity target)
    {
        bool fights = CanFight(attacker, target);
        if (fights && IsTakenWithoutFight(target as Structure))
        {
            attacker.Capture((Structure)target);
            fights = false;
        }

        if (fights)
        {
            Logger.LogMessage(attacker + " attacks " + target + ".", Logger.LogType.Combat);
        }
        _pendingCombats.Enqueue(new KeyValuePair<Actor, MapEntity>(fights ? attacker : null, fights ? target : null));
        if (!_isRunning)
        {
            _isRunning = true;
            MapManager.instance.StartCoroutine(RunCombats());
        }
        return fights;
    }

    private static bool IsTakenWithoutFight(Structure structure)
    {
        return structure != null && (structure is Monolith || structure.Defenders == null ||
            structure.FactionType == Constants.FactionType.Neutral || structure.FactionType == Constants.FactionType.None);
    }

    private IEnumerator RunCombats()
    {
        // Never finish within the call that asked for the fight: callers subscribe after it.
        yield return null;

        while (_pendingCombats.Count > 0)
        {
            KeyValuePair<Actor, MapEntity> combat = _pendingCombats.Dequeue();
            yield return RunCombat(combat.Key, combat.Value);
        }

        _isRunning = false;
    }

    private IEnumerator RunCombat(Actor attacker, MapEntity target)
    {
        // Nothing to fight, or the target fell while this fight waited for an earlier one.
        if (target == null || !IsAlive(attacker) || !target.IsActive)
        {
            OnCombatEnded();
            yield break;
        }

        Structure structure = target as Structure;
        Actor defender = structure != null ? structure.Defenders : target as Actor;
        _attacker = attacker;
        _defender = defender;
        _deaths.Clear();
        attacker.Killed += OnCombatantKilled;
        defender.Killed += OnCombatantKilled;

        if (CombatStart != null)
        {
            CombatStart(attacker, target);
        }
        attacker.OnInitiatedCombat();

        // The close view, between the two.
        MapCamera mapCamera = MapManager.instance.GetMapCamera();
        bool cameraDone = false;
        InCombatView = true;
        mapCamera.GoIntoCombatView(attacker, target, () => cameraDone = true);
        while (!cameraDone || IsPaused)
        {
            yield return null;
        }

        if (IsAlive(defender))
        {
            yield return Strike(attacker, target, defender);
        }

        // The counter-attack, from the target's cell.
        if (IsAlive(defender) && IsAlive(attacker) && CanStrikeBack(defender, target.CellPosition, attacker))
        {
            yield return Strike(defender, attacker, attacker);
        }

        // Support fire: each side's structures covering its unit fire on the other.
        foreach (Structure support in Supporters(attacker, attacker.CellPosition))
        {
            if (IsAlive(defender))
            {
                yield return SupportFire(support, target.CellPosition);
            }
        }
        foreach (Structure support in Supporters(defender, target.CellPosition))
        {
            if (IsAlive(attacker))
            {
                yield return SupportFire(support, attacker.CellPosition);
            }
        }

        // A unit killed by support fire still has to fall.
        foreach (Actor actor in new Actor[] { attacker, defender })
        {
            if (actor.Hitpoints <= 0f && actor.IsActive)
            {
                bool fallen = false;
                actor.Controller.Die(() => fallen = true);
                while (!fallen)
                {
                    yield return null;
                }
            }
        }

        attacker.Killed -= OnCombatantKilled;
        defender.Killed -= OnCombatantKilled;

        cameraDone = false;
        mapCamera.LeaveCombatView(() => cameraDone = true);
        while (!cameraDone)
        {
            yield return null;
        }
        InCombatView = false;

        foreach (KeyValuePair<Actor, Actor> death in _deaths)
        {
            Logger.LogMessage(death.Key + " was killed by " + death.Value + ".", Logger.LogType.Combat);
            if (CombatantDied != null)
            {
                CombatantDied(death.Key, death.Value);
            }
        }

        if (structure != null && defender.Hitpoints <= 0f)
        {
            Logger.LogMessage(structure + " was defeated by " + attacker + ".", Logger.LogType.Combat);
            if (StructuredDefeated != null)
            {
                StructuredDefeated(structure, attacker);
            }
            if (IsAlive(attacker))
            {
                structure.Capture(attacker.FactionType);
            }
        }

        _attacker = null;
        _defender = null;
        OnCombatEnded();
    }

    /// <summary>
    /// One blow: the striker's attack animation, the damage when it connects (rolled from the
    /// striker's damage range and type, then taken through the victim's defences), the victim's
    /// recoil or death.
    /// </summary>
    private IEnumerator Strike(Actor striker, MapEntity strikeTarget, Actor victim)
    {
        while (IsPaused)
        {
            yield return null;
        }

        bool finished = false;
        striker.Controller.Attack(strikeTarget, () =>
        {
            float damage = UnityEngine.Random.Range(striker.MinDamage, striker.MaxDamage);
            float taken = victim.TakeDamage_Combat(damage, striker.DamageType, false, false);
            Logger.LogMessage(striker + " hits " + victim + " for " + taken + ".", Logger.LogType.Combat);
        },
        () => finished = true);

        while (!finished)
        {
            yield return null;
        }
    }

    private IEnumerator SupportFire(Structure support, Map.Cell targetCell)
    {
        while (IsPaused)
        {
            yield return null;
        }

        bool finished = false;
        Spell volley = support.CombatSupport.Fire(support, targetCell, () => finished = true);
        MapManager.instance.WatchSpellCast(volley);
        while (!finished)
        {
            yield return null;
        }
    }

    /// <summary>
    /// A defender strikes back when it is able to fight and the attacker stands within its attack
    /// range of the cell it defends.
    /// </summary>
    private static bool CanStrikeBack(Actor defender, Map.Cell defenderCell, Actor attacker)
    {
        if (defender.Controller == null || defender.Controller.IsParalyzed || defender.Type == Constants.UnitType.Monk)
        {
            return false;
        }

        int distance = Map.instance.Distance(defenderCell, attacker.CellPosition);
        return distance >= defender.MinAttackRange && distance <= defender.MaxAttackRange;
    }

    /// <summary>
    /// The structures of the unit's side with support fire whose range covers the cell, while
    /// their defenders stand.
    /// </summary>
    private static List<Structure> Supporters(Actor side, Map.Cell cell)
    {
        List<Structure> supporters = new List<Structure>();
        foreach (Structure structure in MapManager.instance.GetSupportInRange(cell))
        {
            if (structure.FactionType == side.FactionType && structure.CombatSupport != null &&
                (structure.Defenders == null || structure.Defenders.Hitpoints > 0f))
            {
                supporters.Add(structure);
            }
        }

        return supporters;
    }

    /// <summary>
    /// A unit is alive while it has hitpoints; a unit on the map must also still be on it (a
    /// structure's defenders stand on no cell).
    /// </summary>
    private static bool IsAlive(Actor actor)
    {
        return actor != null && actor.Hitpoints > 0f && (actor.IsActive || actor.Type == Constants.UnitType.PoiDefender);
    }

    /// <summary>
    /// Records a death for the report at the end of the fight, once per unit: a dead unit that is
    /// hit again is killed again. The defenders of a structure are reported through
    /// StructuredDefeated instead.
    /// </summary>
    private void OnCombatantKilled(Actor victim)
    {
        if (victim.Type == Constants.UnitType.PoiDefender || _deaths.Exists(death => death.Key == victim))
        {
            return;
        }

        _deaths.Add(new KeyValuePair<Actor, Actor>(victim, victim == _attacker ? _defender : _attacker));
    }

    private void OnCombatEnded()
    {
        if (CombatEnded != null)
        {
            CombatEnded();
        }
    }
    #endregion
}
