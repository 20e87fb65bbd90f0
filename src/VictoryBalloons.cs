/// <summary>
/// Foozle hero spell with no effect on play: balloons rise from the caster and it cheers.
/// </summary>
internal class VictoryBalloons : InstantSpell
{
    public VictoryBalloons()
    {
        IsHeroSpell = true;
        Name = StringTable.GetString("SPELL.NAME.VICTORY_BALLOONS");
        Description = StringTable.GetString("SPELL.DESCRIPTION.VICTORY_BALLOONS");
        Type = SpellType.VictoryBalloons;

        CastDuration = 3f;
        CooldownTime = 2;
        CooldownTimeRemaining = 0;
        Duration = 0;

        HeroIconImages = new System.Collections.Generic.List<string>(3)
        {
            "UI_Foozle_Balloons_01",
            "UI_Foozle_Balloons_02",
            "UI_Foozle_Balloons_03",
        };

        IconImage = HeroIconImages[0];
        SoundFile = "spell/victoryballoons/spell_victoryBalloons_01";

        Owner = Constants.UnitType.Foozle;
        EffectName = Constants.ParticleEffectsPath + "victoryBalloonsBase";
        // Matches the floating text Invoke shows, but without its trailing line break.
        TooltipText = "Victory!";
    }

    protected override void Invoke(MapEntity caster, Map.Cell target)
    {
        // The base Invoke runs first, and the floating text follows it.
        base.Invoke(caster, target);
        // The as cast gives null for a caster that is not an Actor. Such a caster shows no text,
        // since the text goes through an actor's Controller.
        var actor = caster as Actor;
        if (actor != null)
        {
            // Shown through the damage-text call with the buff colour and floaty size constants,
            // although no damage is dealt.
            actor.Controller.CombatText.DisplayDamageText(
                "Victory!\n",
                Constants.HudSpellTextColorBuff,
                Constants.HudSpellTextFloatySize);
        }
    }
}
