using System.Collections.Generic;

/// <summary>
/// Dragon hero spell, a roar cast where it stands: enemy actors within radius 5 are terrified and
/// deal half their min and max damage until the effect ends.
/// </summary>
internal class DragonFear : AOESpell
{
    private const float fearAmount = 0.5f;

    public DragonFear() : base(true)
    {
        IsHeroSpell = true;
        Name = StringTable.GetString("SPELL.NAME.DRAGON_FEAR");
        Description = StringTable.GetString("SPELL.DESCRIPTION.DRAGON_FEAR");
        Type = SpellType.DragonFear;

        CastDuration = 4f;
        CooldownTime = 4;
        CooldownTimeRemaining = 0;
        Duration = 1;
        // The roar centres on the caster, so the AI's placement search only looks at its cell.
        Range = 0;
        Radius = 5;

        HeroIconImages = new List<string>(3)
        {
            "UI_Monty_Fear_01",
            "UI_Monty_Fear_02",
            "UI_Monty_Fear_03",
        };

        IconImage = HeroIconImages[0];
        SoundFile = "spell/dragonfear/spell_dragonFear_01";

        Owner = Constants.UnitType.Dragon;
        EffectName = Constants.ParticleEffectsPath + "dragonFearBase";
        IntendedTarget = TargetType.Enemy;

        BuffImage = "buff_spell_dragonfear";
        HudDisplayText = string.Format("-{0}% Damage\n", fearAmount * 100);
        TooltipText = string.Format("Terrified: -{0}% Damage", fearAmount * 100);
    }

    protected override void AffectEntity(MapEntity entity, float impact)
    {
        base.AffectEntity(entity, impact);
        var actor = entity as Actor;
        if (!actor.SpellEffects.Contains(this))
        {
            actor.MinDamageAccessor.AddMultiplicativeModifier(Name, -fearAmount);
            actor.MaxDamageAccessor.AddMultiplicativeModifier(Name, -fearAmount);
            actor.SpellEffects.Add(this);
        }
    }

    protected override void UnaffectEntity(MapEntity entity)
    {
        base.UnaffectEntity(entity);
        var actor = entity as Actor;
        actor.MinDamageAccessor.RemoveModifier(Name);
        actor.MaxDamageAccessor.RemoveModifier(Name);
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
}
