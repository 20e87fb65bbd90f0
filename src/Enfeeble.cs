/// <summary>
/// An area spell that weakens enemies. For each covered cell (Radius 2) whose actor belongs to a
/// different faction from the caster, it adds a multiplicative modifier of -0.4 to both minimum and
/// maximum damage, keyed by the spell's Name. AffectEntity records the spell in the actor's
/// SpellEffects, and UnaffectEntity removes both modifiers under the same Name key.
/// </summary>
internal class Enfeeble : AOESpell
{
    public Enfeeble()
    {
        IsHeroSpell = false;
        Name = StringTable.GetString("SPELL.NAME.ENFEEBLE");
        Description = StringTable.GetString("SPELL.DESCRIPTION.ENFEEBLE");
        Type = SpellType.Enfeeble;

        // This negative value becomes a multiplicative modifier on both damage bounds, so lowering
        // it further weakens targets more.
        PhysicalDamagePenalty = -0.4f;

        CastDuration = 3f;
        CooldownTime = 2;
        CooldownTimeRemaining = 0;

        IconImage = "Icon_Spell_XploitWeakness";
        SoundFile = "spell/weaken/spell_weaken_01";

        Radius = 2;
        EffectName = Constants.ParticleEffectsPath + "exploitDefenceBase";
        IntendedTarget = TargetType.Enemy;
    }

    public float PhysicalDamagePenalty { get; set; }

    protected override void AffectEntity(MapEntity entity, float impact)
    {
        base.AffectEntity(entity, impact);

        var actor = entity as Actor;
        // The SpellEffects check stops a repeat application from stacking a second pair of
        // modifiers on the same actor.
        if (!actor.SpellEffects.Contains(this))
        {
            actor.MinDamageAccessor.AddMultiplicativeModifier(Name, PhysicalDamagePenalty);
            actor.MaxDamageAccessor.AddMultiplicativeModifier(Name, PhysicalDamagePenalty);
            actor.SpellEffects.Add(this);
        }
    }

    protected override void UnaffectEntity(MapEntity entity)
    {
        base.UnaffectEntity(entity);
        var actor = entity as Actor;
        if (actor != null)
        {
            actor.MinDamageAccessor.RemoveModifier(Name);
            actor.MaxDamageAccessor.RemoveModifier(Name);
            actor.SpellEffects.Remove(this);
        }
    }

    protected override bool CellIsAffected(Map.Cell cell)
    {
        return (
            cell != null
            && cell.Actor != null
            && Caster != null
            && cell.Actor.FactionType != Caster.FactionType);
    }
}
