/*
 * Arrow volley support spell dealing 25 physical damage, shown as 15 arrow projectiles scattered
 * up to 1.5 units and released 0.01 to 0.1 seconds apart.
 */
using System;
using System.Text;
using Bridaro.Common;

class SupportArrows : CombatSupportProjectileSpell
{
  public SupportArrows()
  {
    Damage = 25.0f;
    DamageType = Constants.DamageType.Physical;
    Name = StringTable.GetString("SUPPORT.NAME.ARROWS");
    Description = StringTable.GetString("SUPPORT.DESCRIPTION.ARROWS");
    Type = SpellType.CombatSupportArrows;
    IconImage = "Spell_Support_Catapult";
    SoundFile = "spell/keepsupport/spell_keepSupport_01";
    EffectName = Constants.ParticleEffectsPath+"lightningBoltBase";
    
    PrefabName = "Projectiles/Arrow";
    // Index 7 (15 / 2) triggers the hit; it launches 7 intervals after the first arrow, that is
    // 0.07 to 0.7 seconds plus frame timing.
    NumProjectiles = 15;
    MaxProjectileOffset = 1.5f;
    MinProjectileInterval = 0.01f;
    MaxProjectileInterval = 0.1f;
  }
}
