using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Gorgon elder hero spell, cast where she stands: enemy actors within radius 2 are turned to
/// stone. A petrified actor is paralyzed and gets no movement or action points on its turns until
/// the effect ends.
/// </summary>
internal class PetrifyingGaze : AOESpell, IParalyzingSpell
{
    public PetrifyingGaze() : base(true)
    {
        IsHeroSpell = true;
        Name = StringTable.GetString("SPELL.NAME.PETRIFYING_GAZE");
        Description = StringTable.GetString("SPELL.DESCRIPTION.PETRIFYING_GAZE");
        Type = SpellType.PetrifyingGaze;

        CastDuration = 4f;
        CooldownTime = 4;
        CooldownTimeRemaining = 0;
        // Counted in half turns, so the victims stay petrified through their own next turn.
        Duration = 2;
        // The gaze centres on the caster, so the AI's placement search only looks at her cell.
        Range = 0;
        Radius = 2;

        HeroIconImages = new List<string>(3)
        {
            "UI_Scorpia_Gaze_01",
            "UI_Scorpia_Gaze_02",
            "UI_Scorpia_Gaze_03",
        };

        IconImage = HeroIconImages[0];
        SoundFile = "spell/petrifyinggaze/spell_petrifyingGaze_01";

        Owner = Constants.UnitType.GorgonElderScorpia;
        EffectName = Constants.ParticleEffectsPath + "petrifyingGazeBase";
        IntendedTarget = TargetType.Enemy;
        ParalyzedShaderName = "Custom/Petrified";

        BuffImage = "buff_spell_petrifyinggaze";
        HudDisplayText = "Petrified!\n";
        TooltipText = "Petrified: cannot act";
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
    /// Runs after a side's points are reset: a petrified actor of that side gets no movement or action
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
