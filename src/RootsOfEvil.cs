using System.Collections.Generic;

/// <summary>
/// Bog beast hero spell: roots burst from the target cell and hold the enemy actor on it. A
/// rooted actor's movement rate drops to zero until the effect ends, as a full Chill Out; it can
/// still fight.
/// </summary>
internal class RootsOfEvil : ChillOut
{
    public RootsOfEvil()
    {
        SlowAmount = 1f;
        Name = StringTable.GetString("SPELL.NAME.ROOTS_OF_EVIL");
        Description = StringTable.GetString("SPELL.DESCRIPTION.ROOTS_OF_EVIL");
        Type = SpellType.RootsOfEvil;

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

        BuffImage = "buff_spell_rootsofevil";
        HudDisplayText = "Rooted!\n";
        TooltipText = "Rooted: cannot move";
    }
}
