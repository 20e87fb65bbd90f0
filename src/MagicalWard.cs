/// <summary>
/// An area buff for allies. For each covered actor (Radius 2) that shares the caster's faction, it
/// adjusts magical defense through one additive modifier keyed by the spell's Name. AffectEntity
/// applies it once per actor, uses SpellEffects as the guard, and shows floating text.
/// UnaffectEntity removes the modifier by Name and takes the spell out of SpellEffects.
/// </summary>
internal class MagicalWard : AOESpell
{
    private const float buffAmount = 0.5f;

    public MagicalWard()
    {
        IsHeroSpell = false;
        Name = StringTable.GetString("SPELL.NAME.MAGICAL_WARD");
        Description = StringTable.GetString("SPELL.DESCRIPTION.MAGICAL_WARD");
        Type = SpellType.MagicalWard;

        CastDuration = 5f;
        CooldownTime = 3;
        CooldownTimeRemaining = 0;

        IconImage = "Spell_Magical_Ward";
        SoundFile = "spell/magicalward/spell_magicalWard_01";

        Radius = 2;
        EffectName = Constants.ParticleEffectsPath + "protectBase";
        IntendedTarget = TargetType.Friendly;

        BuffImage = "buff_spell_magicalward";
        TooltipText = string.Format("2x Magical Defense", buffAmount * 100);
    }

    protected override void AffectEntity(MapEntity entity, float impact)
    {
        base.AffectEntity(entity, impact);
        var actor = entity as Actor;
        if (!actor.SpellEffects.Contains(this))
        {
            // The amount is derived from BaseValue, so modifiers already on the accessor do not
            // feed into it.
            var DefenseBase = actor.MagicalDefenseAccessor.BaseValue;
            var DefenseBonus = (actor.MagicalDefenseAccessor.BaseValue * buffAmount);
            var DefenseAccuiredBonus = DefenseBonus - DefenseBase;
            actor.MagicalDefenseAccessor.AddAdditiveModifier(Name, DefenseAccuiredBonus);

            actor.SpellEffects.Add(this);
            actor.Controller.CombatText.DisplayDamageText(
                string.Format("2x Magical Defense\n", buffAmount * 100),
                Constants.HudSpellTextColorBuff, 
                Constants.HudSpellTextFloatySize);
        }
    }

    protected override void UnaffectEntity(MapEntity entity)
    {
        base.UnaffectEntity(entity);
        var actor = entity as Actor;
        // This removes the modifier registered under this spell's Name, matching the key
        // AffectEntity used.
        actor.MagicalDefenseAccessor.RemoveModifier(Name);
        actor.SpellEffects.Remove(this);
    }

    /// <summary>
    /// Only occupied cells whose actor shares the caster's faction qualify, and with no caster no
    /// cell qualifies.
    /// </summary>
    protected override bool CellIsAffected(Map.Cell cell)
    {
        return (
            (cell != null) &&
            (cell.Actor != null) &&
            (Caster != null) &&
            (cell.Actor.FactionType == Caster.FactionType));
    }
}
