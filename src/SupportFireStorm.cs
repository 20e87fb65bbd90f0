/*
 * Fire storm support spell dealing 25 magical damage, shown as 5 fireball projectiles scattered up
 * to 0.75 units and released 0.25 to 0.5 seconds apart.
 */
using System;
using System.Text;

class SupportFireStorm : CombatSupportProjectileSpell
{
  public SupportFireStorm()
  {
    Damage = 25.0f;
    DamageType = Constants.DamageType.Magical;
    Name = StringTable.GetString("SUPPORT.NAME.FIRESTORM");
    Description = StringTable.GetString("SUPPORT.DESCRIPTION.FIRESTORM");
    Type = SpellType.CombatSupportFireballs;
    IconImage = "Spell_Support_Tower";
    SoundFile = "spell/towersupport/spell_towerSupport_01";
    EffectName = Constants.ParticleEffectsPath+"fireStormBase";
    
    PrefabName = "Projectiles/Fireball";
    // Index 2 (5 / 2), the third fireball, triggers the hit; it launches 0.5 to 1.0 seconds after
    // the first.
    NumProjectiles = 5;
    MaxProjectileOffset = 0.75f;
    MinProjectileInterval = 0.25f;
    MaxProjectileInterval = 0.50f;
  }
}
