/*
 * Siege tower support spell: one 30-point physical hit on the target through CombatSupportSpell,
 * reusing the tower support sound and a placeholder icon.
 */
using System;

internal class SupportSiegeTower : CombatSupportSpell
{
  public SupportSiegeTower()
  {
    Damage = 30.0f;
    DamageType = Constants.DamageType.Physical;
    Name = StringTable.GetString("SUPPORT.NAME.SIEGETOWER");
    Description = StringTable.GetString("SUPPORT.DESCRIPTION.SIEGETOWER");
    Type = SpellType.CombatSupportSiegeTower;
    IconImage = "Hero_Placeholder";
    SoundFile = "spell/towersupport/spell_towerSupport_01";
  }
}
