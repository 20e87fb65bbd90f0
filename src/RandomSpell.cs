/*
 * A hero instant spell for the ChaosSpawn with a 5.5-second cast, a Duration of 1 and a chaos
 * particle effect. Invoke adds nothing to what InstantSpell already does.
 */
using System;

internal class RandomSpell : InstantSpell
{
    public RandomSpell()
    {
        IsHeroSpell = true;
        Name = StringTable.GetString("SPELL.NAME.RANDOM");
        Description = StringTable.GetString("SPELL.DESCRIPTION.RANDOM");
        Type = SpellType.Random;

        CastDuration = 5.5f;

        CooldownTime = 2;
        CooldownTimeRemaining = 0;
        Duration = 1;

        IconImage = "Spell_Chaos";
        SoundFile = "spell/ibrandom/spell_iBRandom_01";

        Owner = Constants.UnitType.ChaosSpawn;
        EffectName = Constants.ParticleEffectsPath + "chaosBase";
    }

    /// <summary>
    /// This only forwards to the base, so every effect of casting comes from InstantSpell.
    /// </summary>
    protected override void Invoke(MapEntity caster, Map.Cell target)
    {
        base.Invoke(caster, target);
    }
}
