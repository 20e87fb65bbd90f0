/// <summary>
/// Non-hero spell: the enemy unit in the target cell is bent to the caster's will and joins the
/// caster's faction for good. Heroes resist it.
/// </summary>
internal class MindControl : AOESpell
{
    public MindControl()
    {
        IsHeroSpell = false;
        Name = StringTable.GetString("SPELL.NAME.MIND_CONTROL");
        Description = StringTable.GetString("SPELL.DESCRIPTION.MIND_CONTROL");
        Type = SpellType.MindControl;

        CastDuration = 4f;
        CooldownTime = 5;
        CooldownTimeRemaining = 0;
        // The conversion is permanent, so there is nothing to remove later.
        Duration = 0;
        Range = 4;
        Radius = 0;

        IconImage = "Spell_Mind_Control";
        SoundFile = "spell/mindcontrol/spell_mindControl_01";

        EffectName = Constants.ParticleEffectsPath + "mindControlBase";
        IntendedTarget = TargetType.Enemy;
    }

    /// <summary>
    /// As MapManager.ConvertActor does for the player's side, but for the caster's: setting the
    /// faction moves the actor to that faction's list with its controller, and adding it again
    /// gives it the faction's idol effects.
    /// </summary>
    protected override void AffectEntity(MapEntity entity, float impact)
    {
        base.AffectEntity(entity, impact);
        var actor = entity as Actor;
        actor.FactionType = Caster.FactionType;
        MapManager.instance.OnActorAdded(actor);
        actor.Controller.CombatText.DisplayDamageText(
            "Mind Controlled!\n",
            Constants.HudSpellTextColorStateChange,
            Constants.HudSpellTextFloatySize);
    }

    /// <summary>
    /// Only enemy units that are not heroes can be taken over.
    /// </summary>
    protected override bool CellIsAffected(Map.Cell cell)
    {
        return (
            cell != null
            && cell.Actor != null
            && Caster != null
            && cell.Actor.FactionType != Caster.FactionType
            && !cell.Actor.IsHero);
    }
}
