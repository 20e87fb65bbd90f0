using System.Collections.Generic;

/// <summary>
/// Mage hero area spell: a cold wave chills enemy actors within radius 1 of the target cell,
/// halving their movement rate until the effect ends.
/// </summary>
internal class ChillOut : AOESpell
{
    /// <summary>
    /// The share of movement taken away; Roots of Evil takes it all.
    /// </summary>
    protected float SlowAmount = 0.5f;

    public ChillOut()
    {
        IsHeroSpell = true;
        Name = StringTable.GetString("SPELL.NAME.CHILL_OUT");
        Description = StringTable.GetString("SPELL.DESCRIPTION.CHILL_OUT");
        Type = SpellType.ChillOut;

        CastDuration = 3.5f;
        CooldownTime = 3;
        CooldownTimeRemaining = 0;
        Duration = 1;
        Radius = 1;

        HeroIconImages = new List<string>(3)
        {
            "UI_Enzo_ChillOut_01",
            "UI_Enzo_ChillOut_02",
            "UI_Enzo_ChillOut_03",
        };

        IconImage = HeroIconImages[0];
        SoundFile = "spell/ice/chillout/spell_ice_chillOut_01";

        Owner = Constants.UnitType.Mage;
        EffectName = Constants.ParticleEffectsPath + "chillOutBase";
        IntendedTarget = TargetType.Enemy;

        BuffImage = "buff_spell_chillout";
        HudDisplayText = string.Format("-{0}% Movement\n", SlowAmount * 100);
        TooltipText = string.Format("-{0}% Movement", SlowAmount * 100);
    }

    protected override void AffectEntity(MapEntity entity, float impact)
    {
        base.AffectEntity(entity, impact);
        var actor = entity as Actor;
        if (!actor.SpellEffects.Contains(this))
        {
            actor.MovementRateAccessor.AddMultiplicativeModifier(Name, -SlowAmount);
            actor.SpellEffects.Add(this);
        }
    }

    protected override void UnaffectEntity(MapEntity entity)
    {
        base.UnaffectEntity(entity);
        var actor = entity as Actor;
        actor.MovementRateAccessor.RemoveModifier(Name);
        actor.SpellEffects.Remove(this);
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
    /// Movement modifiers are not part of an actor's saved state, so a spell loaded mid-duration
    /// puts the slow back on the actors it chills.
    /// </summary>
    public override bool Deserialize(Dictionary<string, object> dict)
    {
        bool loaded = base.Deserialize(dict);
        if (loaded && DurationRemaining > 0 && _affectedEntities != null)
        {
            foreach (MapEntity entity in _affectedEntities)
            {
                (entity as Actor).MovementRateAccessor.AddMultiplicativeModifier(Name, -SlowAmount);
            }
        }
        return loaded;
    }
}
