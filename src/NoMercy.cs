/// <summary>
/// A hero area buff for the Rogue that raises allies' damage, with Range 12, Radius 1 and a
/// Duration of 1. AffectEntity shows floating text, adds a multiplicative modifier of
/// AllDamageIncrease to both damage bounds under the spell's Name, and records the spell in
/// SpellEffects. UnaffectEntity removes both modifiers by Name and drops the spell again. Only
/// actors sharing the caster's faction are affected.
/// </summary>
internal class NoMercy : AOESpell
{
    /// <summary>
    /// This value is used only for the tooltip and the floating text. The applied modifier comes
    /// from AllDamageIncrease, so changing one leaves the other as it was.
    /// </summary>
    private const float buffAmount = 2f;

    public NoMercy()
    {
        IsHeroSpell = true;
        Name = StringTable.GetString("SPELL.NAME.NO_MERCY");
        Description = StringTable.GetString("SPELL.DESCRIPTION.NO_MERCY");
        Type = SpellType.NoMercy;

        AllDamageIncrease = 1f;

        CastDuration = 5f;
        CooldownTime = 4;
        CooldownTimeRemaining = 0;
        Duration = 1;
        Radius = 1;
        Range = 12;

        HeroIconImages = new System.Collections.Generic.List<string>(3)
        {
            "UI_Trill_Poison_01",
            "UI_Trill_Poison_02",
            "UI_Trill_Poison_03",
        };

        IconImage = HeroIconImages[0];
        SoundFile = "spell/nomercy/spell_noMercy_01";

        Owner = Constants.UnitType.Rogue;
        EffectName = Constants.ParticleEffectsPath + "frenzyBase";
        IntendedTarget = TargetType.Friendly;

        BuffImage = "buff_spell_nomercy";
        TooltipText = string.Format("{0}x Damage!", buffAmount);
    }

    public float AllDamageIncrease { get; set; }

    protected override void AffectEntity(MapEntity entity, float impact)
    {
        base.AffectEntity(entity, impact);
        var actor = entity as Actor;
        // Entities that are not actors are skipped here rather than being dereferenced.
        if (actor != null)
        {
            // Spawn colored text indicating damage bonus
            actor.Controller.CombatText.DisplayDamageText(
                string.Format("{0}x Damage!\n", buffAmount),
                Constants.HudSpellTextColorBuff,
                Constants.HudSpellTextFloatySize);

            actor.MinDamageAccessor.AddMultiplicativeModifier(Name, AllDamageIncrease);
            actor.MaxDamageAccessor.AddMultiplicativeModifier(Name, AllDamageIncrease);
            actor.SpellEffects.Add(this);
        }
    }

    protected override void UnaffectEntity(MapEntity entity)
    {
        base.UnaffectEntity(entity);
        var actor = entity as Actor;
        // The same null check as in AffectEntity applies, so non-actors are ignored on removal
        // too.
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
            (cell != null) &&
            (cell.Actor != null) &&
            (Caster != null) &&
            (cell.Actor.FactionType == Caster.FactionType));
    }
}
