/// <summary>
/// The physical counterpart of the magical boost, an area buff for allies in Radius 2 that share
/// the caster's faction. Each actor may get a physical defense adjustment and, if it deals physical
/// damage, multiplicative modifiers on both damage bounds, all keyed by the spell's Name.
/// AffectEntity applies these once per actor via SpellEffects and shows floating text.
/// UnaffectEntity removes the damage and defense modifiers by Name.
/// </summary>
internal class PhysicalBoost : AOESpell
{
    /// <summary>
    /// This value feeds only the tooltip and the floating text; the change actually applied is
    /// PhysicalDamageIncrease.
    /// </summary>
    private const float buffAmount = 0.5f;  // Buff to damage

    public PhysicalBoost()
    {
        IsHeroSpell = false;
        Name = StringTable.GetString("SPELL.NAME.PHYSICAL_BOOST");
        Description = StringTable.GetString("SPELL.DESCRIPTION.PHYSICAL_BOOST");
        Type = SpellType.PhysicalBoost;

        PhysicalDamageIncrease = 0.5f;
        PhysicalDefenseIncrease = 0f;

        CastDuration = 4.5f;
        CooldownTime = 3;
        CooldownTimeRemaining = 0;

        IconImage = "Spell_Physical_Boost";
        SoundFile = "spell/physicalboost/spell_physicalBoost_01";

        Radius = 2;
        EffectName = Constants.ParticleEffectsPath + "physicalBoostBase";
        IntendedTarget = TargetType.Friendly;

        BuffImage = "buff_spell_physicalboost";
        TooltipText = string.Format("+{0}% Physical Damage", buffAmount * 100);
    }

    public float PhysicalDamageIncrease { get; set; }
    public float PhysicalDefenseIncrease { get; set; }

    protected override void AffectEntity(MapEntity entity, float impact)
    {
        base.AffectEntity(entity, impact);
        var actor = entity as Actor;
        if (!actor.SpellEffects.Contains(this))
        {
            // With the default PhysicalDefenseIncrease of 0, actors with positive physical defense
            // get an additive 0 and actors at 0 get nothing.
            if (actor.PhysicalDefense > PhysicalDefenseIncrease)
            {
                actor.PhysicalDefenseAccessor.AddAdditiveModifier(Name, -PhysicalDefenseIncrease);
            }

            // Actors dealing magical damage keep their damage unchanged, but they are still
            // recorded in SpellEffects and still see the text.
            if (actor.DamageType == Constants.DamageType.Physical)
            {
                actor.MinDamageAccessor.AddMultiplicativeModifier(Name, PhysicalDamageIncrease);
                actor.MaxDamageAccessor.AddMultiplicativeModifier(Name, PhysicalDamageIncrease);
            }

            actor.SpellEffects.Add(this);
            // Spawn colored text indicating damage bonus
            actor.Controller.CombatText.DisplayDamageText(
                string.Format("+{0}% Physical Damage\n", buffAmount * 100),
                Constants.HudSpellTextColorBuff,
                Constants.HudSpellTextFloatySize);
        }
    }

    protected override void UnaffectEntity(MapEntity entity)
    {
        base.UnaffectEntity(entity);
        var actor = entity as Actor;
        actor.MinDamageAccessor.RemoveModifier(Name);
        actor.MaxDamageAccessor.RemoveModifier(Name);
        // This also clears the defense modifier under Name, which AffectEntity adds only when the
        // defense check passed.
        actor.PhysicalDefenseAccessor.RemoveModifier(Name);
        actor.SpellEffects.Remove(this);
    }

    protected override bool CellIsAffected(Map.Cell cell)
    {
        return (
            (cell != null) &&
            (cell.Actor != null) &&
            (Caster != null) &&
            (cell.Actor.FactionType == Caster.FactionType));
    }
}
