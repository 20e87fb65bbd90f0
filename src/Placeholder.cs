/// <summary>
/// Inert filler for an unused hero spell slot. It is never shown, and casting it only runs the
/// cast phases.
/// </summary>
internal class Placeholder : Spell
{
    public Placeholder()
    {
        IsHeroSpell = true;
        Name = StringTable.GetString("SPELL.NAME.PLACEHOLDER");
        Description = StringTable.GetString("SPELL.DESCRIPTION.PLACEHOLDER");
        Type = SpellType.Placeholder;

        CooldownTime = 0;
        CooldownTimeRemaining = 0;
        Duration = 0;
        Range = 0;

        HeroIconImages = new System.Collections.Generic.List<string>(3)
        {
            "Hero_Placeholder",
            "Hero_Placeholder",
            "Hero_Placeholder",
        };

        IconImage = HeroIconImages[0];
        SoundFile = string.Empty;
        IntendedTarget = TargetType.Self;
    }
}
