using System.Collections.Generic;

/// <summary>
/// Gorgon elder hero spell, cast where she stands: enemy actors within radius 2 are turned to
/// stone. A petrified actor is paralyzed and gets no movement or action points on its turns until
/// the effect ends, as with Freeze.
/// </summary>
internal class PetrifyingGaze : Freeze
{
    public PetrifyingGaze() : base(true)
    {
        IsHeroSpell = true;
        Name = StringTable.GetString("SPELL.NAME.PETRIFYING_GAZE");
        Description = StringTable.GetString("SPELL.DESCRIPTION.PETRIFYING_GAZE");
        Type = SpellType.PetrifyingGaze;

        CastDuration = 4f;
        CooldownTime = 4;
        CooldownTimeRemaining = 0;
        // Counted in half turns, so the victims stay petrified through their own next turn.
        Duration = 2;
        // The gaze centres on the caster, so the AI's placement search only looks at her cell.
        Range = 0;
        Radius = 2;

        HeroIconImages = new List<string>(3)
        {
            "UI_Scorpia_Gaze_01",
            "UI_Scorpia_Gaze_02",
            "UI_Scorpia_Gaze_03",
        };

        IconImage = HeroIconImages[0];
        SoundFile = "spell/petrifyinggaze/spell_petrifyingGaze_01";

        Owner = Constants.UnitType.GorgonElderScorpia;
        EffectName = Constants.ParticleEffectsPath + "petrifyingGazeBase";
        ParalyzedShaderName = "Custom/Petrified";

        BuffImage = "buff_spell_petrifyinggaze";
        HudDisplayText = "Petrified!\n";
        TooltipText = "Petrified: cannot act";
    }
}
