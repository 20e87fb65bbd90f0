using System.Collections.Generic;

/// <summary>
/// Bog beast hero spell: roots burst from the target cell and hold the enemy actor on it. A
/// rooted actor's movement rate drops to zero until the effect ends; it can still fight.
/// </summary>
internal class RootsOfEvil : AOESpell
{
    public RootsOfEvil()
    {
        IsHeroSpell = true;
        Name = StringTable.GetString("SPELL.NAME.ROOTS_OF_EVIL");
        Description = StringTable.GetString("SPELL.DESCRIPTION.ROOTS_OF_EVIL");
        Type = SpellType.RootsOfEvil;

        CastDuration = 3.5f;
        CooldownTime = 3;
        CooldownTimeRemaining = 0;
        Duration = 1;
        Range = 4;
        Radius = 0;

        HeroIconImages = new List<string>(3)
        {
            "UI_Icky_Roots_01",
            "UI_Icky_Roots_02",
            "UI_Icky_Roots_03",
        };

        IconImage = HeroIconImages[0];
        SoundFile = "spell/rootsofevil/spell_rootsOfEvil_01";

        Owner = Constants.UnitType.BogBeast;
        EffectName = Constants.ParticleEffectsPath + "rootsOfEvilBase";
        IntendedTarget = TargetType.Enemy;

        BuffImage = "buff_spell_rootsofevil";
        HudDisplayText = "Rooted!\n";
        TooltipText = "Rooted: cannot move";
    }

    protected override void AffectEntity(MapEntity entity, float impact)
    {
        base.AffectEntity(entity, impact);
        var actor = entity as Actor;
        if (!actor.SpellEffects.Contains(this))
        {
            actor.MovementRateAccessor.AddMultiplicativeModifier(Name, -1f);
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
    /// puts the hold back on the actors it roots.
    /// </summary>
    public override bool Deserialize(Dictionary<string, object> dict)
    {
        bool loaded = base.Deserialize(dict);
        if (loaded && DurationRemaining > 0 && _affectedEntities != null)
        {
            foreach (MapEntity entity in _affectedEntities)
            {
                (entity as Actor).MovementRateAccessor.AddMultiplicativeModifier(Name, -1f);
            }
        }
        return loaded;
    }
}
