using UnityEngine;

/// <summary>
/// Lich hero strike: drains 35 magical damage from the entity in the target cell and heals the
/// caster by the damage actually dealt, then the lich attacks it.
/// </summary>
internal class LifeTap : CombatSpell
{
    public const Constants.DamageType DamageType = Constants.DamageType.Magical;

    public LifeTap()
    {
        Damage = 35;
        IsHeroSpell = true;
        Name = StringTable.GetString("SPELL.NAME.LIFE_TAP");
        Description = StringTable.GetString("SPELL.DESCRIPTION.LIFE_TAP");
        Type = SpellType.LifeTap;

        CooldownTime = 3;
        CooldownTimeRemaining = 0;
        SoundFile = "spell/lifetap/spell_lifeTap_01";

        EffectName = Constants.ParticleEffectsPath + "lifeTapBase";
        HeroIconImages = new System.Collections.Generic.List<string>(3)
        {
            "UI_Floyd_LifeTap_01",
            "UI_Floyd_LifeTap_02",
            "UI_Floyd_LifeTap_03",
        };

        IconImage = HeroIconImages[0];

        Owner = Constants.UnitType.Lich;
        IntendedTarget = TargetType.Enemy;
    }

    protected override void Invoke(MapEntity caster, Map.Cell cell)
    {
        base.Invoke(caster, cell);

        // Structures are drained through their Defenders; any other entity or an empty cell gives
        // nothing.
        var target = cell.Entity as Actor;
        if (cell.Entity is Structure)
        {
            target = (cell.Entity as Structure).Defenders;
        }

        var actor = caster as Actor;
        if (target != null && actor != null)
        {
            // The target loses the rounded damage, so the caster gains the same amount.
            float drained = Mathf.Round(target.TakeDamage(Damage, DamageType, true));
            if (drained > 0)
            {
                actor.Heal(drained);
                actor.Controller.CombatText.DisplayDamageText(
                    string.Format("+{0}", drained),
                    Constants.HudSpellTextColorHealing,
                    Constants.HudSpellTextFloatySize);
            }
        }
    }
}
