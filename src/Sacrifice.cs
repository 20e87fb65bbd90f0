/*
 * A hero spell for the BogBeast that kills the friendly actor in the target cell and then rewards
 * the caster's side. Invoke runs the base logic first. It then deals magical damage exceeding the
 * target's current hitpoints, and for each active actor in the caster's faction it calls
 * HealPercentage and shows the rounded result. A cell without an actor gets only the base call.
 */
using UnityEngine;

internal class Sacrifice : TargetedSpell
{
    public Sacrifice()
    {
        IsHeroSpell = true;
        Name = StringTable.GetString("SPELL.NAME.SACRIFICE");
        Description = StringTable.GetString("SPELL.DESCRIPTION.SACRIFICE");
        Type = SpellType.Sacrifice;

        HeroHealPercentage = 0.25f;

        CooldownTime = 2;
        CooldownTimeRemaining = 0;
        Duration = 0;

        IconImage = "Hero_Placeholder";
        SoundFile = "spell/sacrifice/execute/spell_sacrifice_execute_01";

        Owner = Constants.UnitType.BogBeast;
        IntendedTarget = TargetType.Friendly;
    }

    public float HeroHealPercentage { get; set; }

    protected override void Invoke(MapEntity caster, Map.Cell target)
    {
        base.Invoke(caster, target);
        var cellActor = target.Entity as Actor;

        if (cellActor != null)
        {
            // Sacrifice ally, kill it:
            cellActor.TakeDamage(cellActor.Hitpoints + 100, Constants.DamageType.Magical, true);

            // Heal heroes
            foreach (var a in MapManager.instance.GetFaction(Caster.FactionType).Actors)
            {
                if (a.IsActive)
                {
                    // HeroHealPercentage is 0.25 here. Mathf.RoundToInt turns a returned 12.6 into
                    // +13, and that number is shown in blue.
                    int healAmount = Mathf.RoundToInt(a.HealPercentage(HeroHealPercentage));
                    a.Controller.CombatText.DisplayDamageText(
                        string.Format("+{0}", healAmount),
                        Color.blue,
                        Constants.HudSpellTextFloatySize);
                }
            }
        }
    }
}
