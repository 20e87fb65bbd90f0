using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Non-hero area spell: enemy actors within radius 1 of the target cell are frozen. A frozen actor
/// is paralyzed and gets no movement or action points on its turns until the effect ends.
/// </summary>
internal class Freeze : AOESpell, IParalyzingSpell
{
    public Freeze() : this(false)
    {
    }

    /// <summary>
    /// Petrifying Gaze holds its victims the same way, cast where its caster stands.
    /// </summary>
    protected Freeze(bool isInstant) : base(isInstant)
    {
        IsHeroSpell = false;
        Name = StringTable.GetString("SPELL.NAME.FREEZE");
        Description = StringTable.GetString("SPELL.DESCRIPTION.FREEZE");
        Type = SpellType.Freeze;

        CastDuration = 4f;
        CooldownTime = 4;
        CooldownTimeRemaining = 0;
        // Counted in half turns, so the enemy stays frozen through its own next turn.
        Duration = 2;

        IconImage = "Spell_Freeze";
        SoundFile = "spell/freeze/spell_freeze_01";

        Radius = 1;
        EffectName = Constants.ParticleEffectsPath + "freezeBase";
        IntendedTarget = TargetType.Enemy;
        ParalyzedShaderName = "Custom/Frozen";

        BuffImage = "buff_spell_freeze";
        HudDisplayText = "Frozen!\n";
        TooltipText = "Frozen: cannot act";
    }

    public string ParalyzedShaderName { get; set; }

    public bool IsDurationInHalfTurns { get { return true; } }

    /// <summary>
    /// The base paralyzes the actor and shows the text.
    /// </summary>
    protected override void AffectEntity(MapEntity entity, float impact)
    {
        base.AffectEntity(entity, impact);
        var actor = entity as Actor;
        if (!actor.SpellEffects.Contains(this))
        {
            actor.SpellEffects.Add(this);
        }
        HoldAtTurnStart();
    }

    protected override void UnaffectEntity(MapEntity entity)
    {
        base.UnaffectEntity(entity);
        MapManager.instance.TurnBegan -= OnTurnBegan;
        var actor = entity as Actor;
        actor.SpellEffects.Remove(this);
    }

    private void HoldAtTurnStart()
    {
        MapManager.instance.TurnBegan -= OnTurnBegan;
        MapManager.instance.TurnBegan += OnTurnBegan;
    }

    /// <summary>
    /// Runs after a side's points are reset: a frozen actor of that side gets no movement or action
    /// points for the turn.
    /// </summary>
    private void OnTurnBegan(Constants.FactionType faction, int turn)
    {
        foreach (MapEntity entity in _affectedEntities)
        {
            var actor = entity as Actor;
            if (actor.FactionType == faction)
            {
                actor.MovementPointsRemaining = 0;
                actor.ActionPointsRemaining = 0;
            }
        }
    }

    /// <summary>
    /// Only actors of a different faction from the caster are affected.
    /// </summary>
    protected override bool CellIsAffected(Map.Cell cell)
    {
        return (
            cell != null
            && cell.Actor != null
            && Caster != null
            && cell.Actor.FactionType != Caster.FactionType);
    }

    /// <summary>
    /// Paralysis is not part of an actor's saved state, so a spell loaded mid-duration puts it back
    /// on the actors it holds.
    /// </summary>
    public override bool Deserialize(Dictionary<string, object> dict)
    {
        bool loaded = base.Deserialize(dict);
        if (loaded && DurationRemaining > 0 && _affectedEntities != null && _affectedEntities.Count > 0)
        {
            foreach (MapEntity entity in _affectedEntities)
            {
                (entity as Actor).Controller.Paralyze(Shader.Find(ParalyzedShaderName));
            }
            HoldAtTurnStart();
        }
        return loaded;
    }
}
