/*
 * Lightning support spell: one 25-point magical hit on the target through CombatSupportSpell,
 * shown with the lightning bolt effect and fired without projectiles.
 */
using System;
using System.Text;

using Bridaro.Common;

class SupportLightning : CombatSupportSpell
{
  public SupportLightning()
  {
    Damage = 25.0f;
    DamageType = Constants.DamageType.Magical;
    IsHeroSpell = false;
    Name = StringTable.GetString("SPELL.NAME.LIGHTNING");
    Description = StringTable.GetString("SPELL.DESCRIPTION.LIGHTNING");
    Type = SpellType.CombatSupportLightning;
    IconImage = "Icon_Spell_Lightning";
    SoundFile = string.Empty;
    EffectName = Constants.ParticleEffectsPath+"lightningBoltBase";
  }
}
