/*
 * Defines the hero kind of Actor, which owns a list of spells, plus a factory that turns a unit
 * type into a configured hero. CreateInstance matches the type, fills stats, movement, defenses,
 * portraits and the localized name through an object initializer, then adds the hero's spells.
 * GetSpell later looks a spell up by type. Hunter, Lycan and any type without a case yield null,
 * so callers must check the result.
 */
using System.Collections.Generic;
using Bridaro.Common;
using UnityEngine;

/// <summary>
/// The Spells list is the only state this type adds to Actor. Cabus derives from it and appends its
/// own spell in its constructor.
/// </summary>
public class Hero : Actor
{
    /// <summary>
    /// Protected, so outside code gets heroes through CreateInstance or a subclass. The list is
    /// created here so that the factory's Add calls and subclass constructors can use it at once.
    /// </summary>
    protected Hero()
    {
        Spells = new List<Spell>();
    }

    /// <summary>
    /// List of all spells available to this hero.
    /// </summary>
    public List<Spell> Spells { get; set; }

    /// <summary>
    /// A linear scan returns the first spell of the given type, or null when the hero has none. If
    /// a type appeared twice, the later entries would never be returned.
    /// </summary>
    public Spell GetSpell(SpellType type)
    {
        foreach (Spell spell in Spells)
        {
            if (spell.Type == type)
            {
                return spell;
            }
        }

        return null;
    }

    /// <summary>
    /// Every created hero has IsHero true, IsMechanical false, minimum attack range 1, squad size 1
    /// of 1, equal minimum and maximum damage, hitpoints starting at their maximum, and empty
    /// Highborn and Decay material names. Fields an initializer leaves out keep Actor's defaults,
    /// and AttackHitTime is one of those in several cases.
    /// </summary>
    public static Actor CreateInstance(Constants.UnitType type)
    {
        // Each case builds a plain Hero rather than a subclass and returns it directly.
        switch (type)
        {
            case Constants.UnitType.Paladin:
                {
                    // The only case that sets GlobalString, holding the same key used for the
                    // name. Together with MinotaurChampion, it is one of the two cases that set
                    // ScoreValue, both at 5000. It deals 70 physical damage at reach 1, moves 5
                    // and has 150 hitpoints, with physical defense 0.25 and magical defense 1.
                    Hero actor =
                        new Hero
                            {
                                GlobalString = "NAME.PALADIN",
                                Name = StringTable.GetString("NAME.PALADIN"),
                                IsHero = true,
                                Type = type,
                                MovementType = Constants.MovementType.Ground,
                                VisibleState = Constants.VisibleStates.Visible,
                                IsMechanical = false,
                                MinAttackRange = 1,
                                MaxAttackRange = 1,
                                MovementRate = 5,
                                TakesEnvironmentalDamage = true,
                                DamageType = Constants.DamageType.Physical,
                                MinDamage = 70,
                                MaxDamage = 70,
                                MaxHitpoints = 150,
                                Hitpoints = 150,
                                PhysicalDefense = 0.25f,
                                MagicalDefense = 1,
                                MaxSquadSize = 1,
                                SquadSize = 1,
                                AttackHitTime = 0.35f,
                                DialoguePortraitSpriteName = "UI/DialogPortraits/C_Archie_01_x512",
                                HUDPortraitSpriteName = "c_p_archie",
                                DISPortraitSpriteName = "dis_pc_archie_x300",
                                HighbornMaterialName = string.Empty,
                                DecayMaterialName = string.Empty,
                                ScoreValue = 5000
                            };
                    // Spells are added after the initializer returns, and their Add order is the
                    // order GetSpell scans.
                    actor.Spells.Add(Spell.CreateInstance(SpellType.DivineBlessing, 1));
                    actor.Spells.Add(Spell.CreateInstance(SpellType.DivineLight, 1));
                    return actor;
                }
            case Constants.UnitType.Rogue:
                {
                    // Female, with movement 7, which only the flying WraithLord matches. It deals
                    // 65 magical damage at reach 1, has 130 hitpoints and 0.75 for both defenses,
                    // and sets no AttackHitTime.
                    Hero actor =
                        new Hero
                            {
                                Name = StringTable.GetString("NAME.ROGUE"),
                                IsHero = true,
                                Type = type,
                                Gender = "female",
                                MovementType = Constants.MovementType.Ground,
                                VisibleState = Constants.VisibleStates.Visible,
                                IsMechanical = false,
                                MinAttackRange = 1,
                                MaxAttackRange = 1,
                                MovementRate = 7,
                                TakesEnvironmentalDamage = true,
                                DamageType = Constants.DamageType.Magical,
                                MinDamage = 65,
                                MaxDamage = 65,
                                MaxHitpoints = 130,
                                Hitpoints = 130,
                                PhysicalDefense = 0.75f,
                                MagicalDefense = 0.75f,
                                MaxSquadSize = 1,
                                SquadSize = 1,
                                DialoguePortraitSpriteName = "UI/DialogPortraits/C_Trillian_01_x512",
                                HUDPortraitSpriteName = "c_p_trillian",
                                DISPortraitSpriteName = "dis_pc_trillian_x300",
                                HighbornMaterialName = string.Empty,
                                DecayMaterialName = string.Empty
                            };
                    // Two spells, each created with a second argument of 1, as in the Paladin
                    // case.
                    actor.Spells.Add(Spell.CreateInstance(SpellType.Stealth, 1));
                    actor.Spells.Add(Spell.CreateInstance(SpellType.NoMercy, 1));
                    return actor;
                }
            case Constants.UnitType.Mage:
                {
                    // Reaches up to 2 and sets a ranged attack prefab. Its defenses, physical 1
                    // and magical 0.25, reverse the Paladin's pair, and the Lich shares them. Its
                    // AttackHitTime of 1.9 is the longest set in this factory. It deals 60 magical
                    // damage with 115 hitpoints.
                    Hero actor =
                        new Hero
                            {
                                Name = StringTable.GetString("NAME.MAGE"),
                                IsHero = true,
                                Type = type,
                                MovementType = Constants.MovementType.Ground,
                                VisibleState = Constants.VisibleStates.Visible,
                                IsMechanical = false,
                                MinAttackRange = 1,
                                MaxAttackRange = 2,
                                MovementRate = 5,
                                TakesEnvironmentalDamage = true,
                                DamageType = Constants.DamageType.Magical,
                                MinDamage = 60,
                                MaxDamage = 60,
                                MaxHitpoints = 115,
                                Hitpoints = 115,
                                PhysicalDefense = 1,
                                MagicalDefense = 0.25f,
                                MaxSquadSize = 1,
                                SquadSize = 1,
                                AttackHitTime = 1.9f,
                                DialoguePortraitSpriteName = "UI/DialogPortraits/C_Enzo_01_x512",
                                HUDPortraitSpriteName = "c_p_enzo",
                                DISPortraitSpriteName = "dis_pc_enzo_x300",
                                HighbornMaterialName = string.Empty,
                                DecayMaterialName = string.Empty,
                                RangedAttackPrefab = "Projectiles/MageAttack"
                            };
                    // Adds IceStorm before ChillOut, which is the order GetSpell scans them.
                    actor.Spells.Add(Spell.CreateInstance(SpellType.IceStorm, 1));
                    actor.Spells.Add(Spell.CreateInstance(SpellType.ChillOut, 1));
                    return actor;
                }

            case Constants.UnitType.DragonMonty:
                {
                    // One of three flying cases, all of which also set TakesEnvironmentalDamage to
                    // false. It shares the dialogue, HUD and DIS portraits with Dragon but has
                    // half its damage, 60 against 120, and 140 hitpoints against 250. It sets no
                    // AttackHitTime and no ranged prefab.
                    Hero actor =
                        new Hero
                            {
                                Name = StringTable.GetString("NAME.DRAGON2"),
                                IsHero = true,
                                Type = type,
                                MovementType = Constants.MovementType.Flying,
                                VisibleState = Constants.VisibleStates.Visible,
                                IsMechanical = false,
                                MinAttackRange = 1,
                                MaxAttackRange = 1,
                                MovementRate = 4,
                                TakesEnvironmentalDamage = false,
                                DamageType = Constants.DamageType.Magical,
                                MinDamage = 60,
                                MaxDamage = 60,
                                MaxHitpoints = 140,
                                Hitpoints = 140,
                                PhysicalDefense = 0.5f,
                                MagicalDefense = 0.5f,
                                MaxSquadSize = 1,
                                SquadSize = 1,
                                DialoguePortraitSpriteName = "UI/DialogPortraits/C_Monty_01x512",
                                HUDPortraitSpriteName = "c_p_monty",
                                DISPortraitSpriteName = "dis_pc_dragon_x300",
                                HighbornMaterialName = string.Empty,
                                DecayMaterialName = string.Empty
                            };
                    // The only case that adds three spells. It passes a second argument of 1 to
                    // each, while the Dragon case adds the first two without it.
                    actor.Spells.Add(Spell.CreateInstance(SpellType.FieryBreath, 1));
                    actor.Spells.Add(Spell.CreateInstance(SpellType.DragonFear, 1));
                    actor.Spells.Add(Spell.CreateInstance(SpellType.Placeholder, 1));
                    return actor;
                }
            case Constants.UnitType.Alchemist:
                {
                    // Reaches up to 2 with its own projectile prefab. It deals 100 magical damage
                    // with 150 hitpoints, physical defense 1 and magical 0.75, and an
                    // AttackHitTime of 1.4.
                    Hero actor =
                        new Hero
                            {
                                Name = StringTable.GetString("NAME.ALCHEMIST"),
                                IsHero = true,
                                Type = type,
                                MovementType = Constants.MovementType.Ground,
                                VisibleState = Constants.VisibleStates.Visible,
                                IsMechanical = false,
                                MinAttackRange = 1,
                                MaxAttackRange = 2,
                                MovementRate = 5,
                                TakesEnvironmentalDamage = true,
                                DamageType = Constants.DamageType.Magical,
                                MinDamage = 100,
                                MaxDamage = 100,
                                MaxHitpoints = 150,
                                Hitpoints = 150,
                                PhysicalDefense = 1,
                                MagicalDefense = 0.75f,
                                MaxSquadSize = 1,
                                SquadSize = 1,
                                AttackHitTime = 1.4f,
                                DialoguePortraitSpriteName = "UI/DialogPortraits/C_foglio_01_x512",
                                HUDPortraitSpriteName = "c_p_foglio",
                                DISPortraitSpriteName = "dis_pc_foglio_x300",
                                HighbornMaterialName = string.Empty,
                                DecayMaterialName = string.Empty,
                                RangedAttackPrefab = "Projectiles/AlchemistAttack"
                            };
                    // A single spell, created through the one-argument form of
                    // Spell.CreateInstance.
                    actor.Spells.Add(Spell.CreateInstance(SpellType.Augmentation));
                    return actor;
                }

            case Constants.UnitType.BogBeast:
                {
                    // A ground unit that moves 4 and takes no environmental damage. It deals 110
                    // physical damage with 185 hitpoints, and its 0.25 physical and 1 magical
                    // defenses match the Paladin's. It sets no AttackHitTime or ranged prefab.
                    Hero actor =
                        new Hero
                            {
                                Name = StringTable.GetString("NAME.BOG_BEAST"),
                                IsHero = true,
                                Type = type,
                                MovementType = Constants.MovementType.Ground,
                                VisibleState = Constants.VisibleStates.Visible,
                                IsMechanical = false,
                                MinAttackRange = 1,
                                MaxAttackRange = 1,
                                MovementRate = 4,
                                TakesEnvironmentalDamage = false,
                                DamageType = Constants.DamageType.Physical,
                                MinDamage = 110,
                                MaxDamage = 110,
                                MaxHitpoints = 185,
                                Hitpoints = 185,
                                PhysicalDefense = 0.25f,
                                MagicalDefense = 1,
                                MaxSquadSize = 1,
                                SquadSize = 1,
                                DialoguePortraitSpriteName = "UI/DialogPortraits/C_BogBeast_01x512",
                                HUDPortraitSpriteName = "c_p_bogbeast",
                                DISPortraitSpriteName = "dis_pc_bogbeast_x300",
                                HighbornMaterialName = string.Empty,
                                DecayMaterialName = string.Empty
                            };
                    // Two spells, both through the one-argument form.
                    actor.Spells.Add(Spell.CreateInstance(SpellType.RootsOfEvil));
                    actor.Spells.Add(Spell.CreateInstance(SpellType.Sacrifice));
                    return actor;
                }

            case Constants.UnitType.ChaosSpawn:
                {
                    // Reaches up to 2 with a projectile prefab and AttackHitTime 1.2. It deals 50
                    // physical damage, tied with GorgonElderScorpia for the lowest here, with 120
                    // hitpoints, defenses of 0.25 physical and 0.5 magical, and no environmental
                    // damage.
                    Hero actor =
                        new Hero
                            {
                                Name = StringTable.GetString("NAME.CHAOS_SPAWN"),
                                IsHero = true,
                                Type = type,
                                MovementType = Constants.MovementType.Ground,
                                VisibleState = Constants.VisibleStates.Visible,
                                IsMechanical = false,
                                MinAttackRange = 1,
                                MaxAttackRange = 2,
                                MovementRate = 4,
                                TakesEnvironmentalDamage = false,
                                DamageType = Constants.DamageType.Physical,
                                MinDamage = 50,
                                MaxDamage = 50,
                                MaxHitpoints = 120,
                                Hitpoints = 120,
                                PhysicalDefense = 0.25f,
                                MagicalDefense = 0.5f,
                                MaxSquadSize = 1,
                                SquadSize = 1,
                                AttackHitTime = 1.2f,
                                DialoguePortraitSpriteName = "UI/DialogPortraits/C_Ib_01_x512",
                                HUDPortraitSpriteName = "c_p_ib",
                                DISPortraitSpriteName = "dis_pc_ib_x300",
                                HighbornMaterialName = string.Empty,
                                DecayMaterialName = string.Empty,
                                RangedAttackPrefab = "Projectiles/ChaosSpawnAttack"
                            };
                    // One spell, so GetSpell finds only Chaos on this hero.
                    actor.Spells.Add(Spell.CreateInstance(SpellType.Chaos));
                    return actor;
                }

            case Constants.UnitType.DireWolf:
                {
                    // The only case with no HUD or DIS portrait name and no spells, so GetSpell on
                    // it returns null for every type. Its 85 hitpoints are the fewest of any case.
                    // It deals 55 physical damage at reach 1 and moves 6, with defenses of 0.75
                    // physical and 0.95 magical.
                    Hero actor =
                        new Hero
                            {
                                Name = StringTable.GetString("NAME.DIRE_WOLVES"),
                                IsHero = true,
                                Type = type,
                                MovementType = Constants.MovementType.Ground,
                                VisibleState = Constants.VisibleStates.Visible,
                                IsMechanical = false,
                                MinAttackRange = 1,
                                MaxAttackRange = 1,
                                MovementRate = 6,
                                TakesEnvironmentalDamage = true,
                                DamageType = Constants.DamageType.Physical,
                                MinDamage = 55,
                                MaxDamage = 55,
                                MaxHitpoints = 85,
                                Hitpoints = 85,
                                PhysicalDefense = 0.75f,
                                MagicalDefense = 0.95f,
                                MaxSquadSize = 1,
                                SquadSize = 1,
                                DialoguePortraitSpriteName = "UI/DialogPortraits/C_Character_2_x512",
                                HighbornMaterialName = string.Empty,
                                DecayMaterialName = string.Empty
                            };
                    // Returned with the empty list created by the constructor.
                    return actor;
                }

            case Constants.UnitType.Dragon:
                {
                    // Flying and immune to environmental damage, with 250 hitpoints, the most of
                    // any case, and 120 magical damage. Its AttackHitTime of 0.6 is the shortest
                    // set here apart from the Paladin's 0.35. It uses the same portraits as
                    // DragonMonty.
                    Hero actor =
                        new Hero
                            {
                                Name = StringTable.GetString("NAME.DRAGON1"),
                                IsHero = true,
                                Type = type,
                                MovementType = Constants.MovementType.Flying,
                                VisibleState = Constants.VisibleStates.Visible,
                                IsMechanical = false,
                                MinAttackRange = 1,
                                MaxAttackRange = 1,
                                MovementRate = 4,
                                TakesEnvironmentalDamage = false,
                                DamageType = Constants.DamageType.Magical,
                                MinDamage = 120,
                                MaxDamage = 120,
                                MaxHitpoints = 250,
                                Hitpoints = 250,
                                PhysicalDefense = 0.5f,
                                MagicalDefense = 0.5f,
                                MaxSquadSize = 1,
                                SquadSize = 1,
                                AttackHitTime = 0.6f,
                                DialoguePortraitSpriteName = "UI/DialogPortraits/C_Monty_01x512",
                                HUDPortraitSpriteName = "c_p_monty",
                                DISPortraitSpriteName = "dis_pc_dragon_x300",
                                HighbornMaterialName = string.Empty,
                                DecayMaterialName = string.Empty
                            };
                    // The same first two spells as DragonMonty but without the third.
                    actor.Spells.Add(Spell.CreateInstance(SpellType.FieryBreath));
                    actor.Spells.Add(Spell.CreateInstance(SpellType.DragonFear));
                    return actor;
                }

            case Constants.UnitType.Foozle:
                {
                    // Reaches up to 2 but sets no RangedAttackPrefab, unlike the other reach-2
                    // magic users. It deals 85 physical damage with 175 hitpoints and 0.75 for
                    // both defenses. It shares the dialogue portrait C_Character_2_x512 with
                    // DireWolf, Minowife and Werewolf.
                    Hero actor =
                        new Hero
                            {
                                Name = StringTable.GetString("NAME.FOOZLE"),
                                IsHero = true,
                                Type = type,
                                MovementType = Constants.MovementType.Ground,
                                VisibleState = Constants.VisibleStates.Visible,
                                IsMechanical = false,
                                MinAttackRange = 1,
                                MaxAttackRange = 2,
                                MovementRate = 6,
                                TakesEnvironmentalDamage = true,
                                DamageType = Constants.DamageType.Physical,
                                MinDamage = 85,
                                MaxDamage = 85,
                                MaxHitpoints = 175,
                                Hitpoints = 175,
                                PhysicalDefense = 0.75f,
                                MagicalDefense = 0.75f,
                                MaxSquadSize = 1,
                                SquadSize = 1,
                                DialoguePortraitSpriteName = "UI/DialogPortraits/C_Character_2_x512",
                                HUDPortraitSpriteName = "c_p_foozle",
                                DISPortraitSpriteName = "dis_pc_foozle_x300",
                                HighbornMaterialName = string.Empty,
                                DecayMaterialName = string.Empty
                            };
                    // A single spell through the one-argument form.
                    actor.Spells.Add(Spell.CreateInstance(SpellType.VictoryBalloons));
                    return actor;
                }

            case Constants.UnitType.GorgonElderScorpia:
                {
                    // Female, with a maximum reach of 3, the longest here and shared only with
                    // GorgonElderJessica. It deals 50 magical damage with 175 hitpoints, defenses
                    // of 0.75 physical and 0.5 magical, AttackHitTime 1 and its own projectile
                    // prefab.
                    Hero actor =
                        new Hero
                            {
                                Name = StringTable.GetString("NAME.GORGON_ELDER"),
                                IsHero = true,
                                Type = type,
                                Gender = "female",
                                MovementType = Constants.MovementType.Ground,
                                VisibleState = Constants.VisibleStates.Visible,
                                IsMechanical = false,
                                MinAttackRange = 1,
                                MaxAttackRange = 3,
                                MovementRate = 5,
                                TakesEnvironmentalDamage = true,
                                DamageType = Constants.DamageType.Magical,
                                MinDamage = 50,
                                MaxDamage = 50,
                                MaxHitpoints = 175,
                                Hitpoints = 175,
                                PhysicalDefense = 0.75f,
                                MagicalDefense = 0.5f,
                                MaxSquadSize = 1,
                                SquadSize = 1,
                                AttackHitTime = 1,
                                DialoguePortraitSpriteName = "UI/DialogPortraits/C_Gorgon_Elder_01x512",
                                HUDPortraitSpriteName = "c_p_gorgon_elder",
                                DISPortraitSpriteName = "dis_pc_gorgon_elder_x300",
                                HighbornMaterialName = string.Empty,
                                DecayMaterialName = string.Empty,
                                RangedAttackPrefab = "Projectiles/GorgonElderAttack"
                            };
                    // The same spell that GorgonElderJessica receives.
                    actor.Spells.Add(Spell.CreateInstance(SpellType.PetrifyingGaze));
                    return actor;
                }

            case Constants.UnitType.GorgonElderJessica:
                {
                    // It matches GorgonElderScorpia in reach, gender, defenses, portraits and
                    // spell. It differs with 70 damage instead of 50 and 130 hitpoints instead of
                    // 175, and it sets neither an AttackHitTime nor a projectile prefab.
                    Hero actor =
                        new Hero
                            {
                                Name = StringTable.GetString("NAME.GORGON_ELDER2"),
                                IsHero = true,
                                Type = type,
                                Gender = "female",
                                MovementType = Constants.MovementType.Ground,
                                VisibleState = Constants.VisibleStates.Visible,
                                IsMechanical = false,
                                MinAttackRange = 1,
                                MaxAttackRange = 3,
                                MovementRate = 5,
                                TakesEnvironmentalDamage = true,
                                DamageType = Constants.DamageType.Magical,
                                MinDamage = 70,
                                MaxDamage = 70,
                                MaxHitpoints = 130,
                                Hitpoints = 130,
                                PhysicalDefense = 0.75f,
                                MagicalDefense = 0.5f,
                                MaxSquadSize = 1,
                                SquadSize = 1,
                                DialoguePortraitSpriteName = "UI/DialogPortraits/C_Gorgon_Elder_01x512",
                                HUDPortraitSpriteName = "c_p_gorgon_elder",
                                DISPortraitSpriteName = "dis_pc_gorgon_elder_x300",
                                HighbornMaterialName = string.Empty,
                                DecayMaterialName = string.Empty
                            };
                    actor.Spells.Add(Spell.CreateInstance(SpellType.PetrifyingGaze));
                    return actor;
                }

            // Hunter and Lycan yield null. The Cabus type is constructed directly and sets these
            // types on itself when it switches form.
            case Constants.UnitType.Hunter:
                {
                    return null;
                }

            case Constants.UnitType.Lycan:
                {
                    return null;
                }

            case Constants.UnitType.Jessica:
                {
                    // Female ground unit with reach up to 2 and movement 6, dealing 75 physical
                    // damage with 150 hitpoints. It uses the gorgon elder HUD and DIS portraits
                    // with a separate dialogue portrait, and sets no ranged prefab.
                    Hero actor =
                        new Hero
                            {
                                Name = StringTable.GetString("NAME.JESSICA"),
                                IsHero = true,
                                Type = type,
                                Gender = "female",
                                MovementType = Constants.MovementType.Ground,
                                VisibleState = Constants.VisibleStates.Visible,
                                IsMechanical = false,
                                MinAttackRange = 1,
                                MaxAttackRange = 2,
                                MovementRate = 6,
                                TakesEnvironmentalDamage = true,
                                DamageType = Constants.DamageType.Physical,
                                MinDamage = 75,
                                MaxDamage = 75,
                                MaxHitpoints = 150,
                                Hitpoints = 150,
                                PhysicalDefense = 0.75f,
                                MagicalDefense = 0.75f,
                                MaxSquadSize = 1,
                                SquadSize = 1,
                                DialoguePortraitSpriteName = "UI/DialogPortraits/C_Gorgon_01x512",
                                HUDPortraitSpriteName = "c_p_gorgon_elder",
                                DISPortraitSpriteName = "dis_pc_gorgon_elder_x300",
                                HighbornMaterialName = string.Empty,
                                DecayMaterialName = string.Empty
                            };
                    // DivineBlessing, the spell the Paladin case also adds, created here through
                    // the one-argument form.
                    actor.Spells.Add(Spell.CreateInstance(SpellType.DivineBlessing));
                    return actor;
                }

            case Constants.UnitType.Lich:
                {
                    // Reaches up to 2 with a projectile prefab and AttackHitTime 1, and takes no
                    // environmental damage. It deals 100 magical damage with 160 hitpoints, using
                    // the Mage's defense pair of 1 physical and 0.25 magical.
                    Hero actor =
                        new Hero
                            {
                                Name = StringTable.GetString("NAME.LICH1"),
                                IsHero = true,
                                Type = type,
                                MovementType = Constants.MovementType.Ground,
                                VisibleState = Constants.VisibleStates.Visible,
                                IsMechanical = false,
                                MinAttackRange = 1,
                                MaxAttackRange = 2,
                                MovementRate = 6,
                                TakesEnvironmentalDamage = false,
                                DamageType = Constants.DamageType.Magical,
                                MinDamage = 100,
                                MaxDamage = 100,
                                MaxHitpoints = 160,
                                Hitpoints = 160,
                                PhysicalDefense = 1,
                                MagicalDefense = 0.25f,
                                MaxSquadSize = 1,
                                SquadSize = 1,
                                AttackHitTime = 1,
                                DialoguePortraitSpriteName = "UI/DialogPortraits/C_Lich_01_x512",
                                HUDPortraitSpriteName = "c_p_lich",
                                DISPortraitSpriteName = "dis_pc_lich_x300",
                                HighbornMaterialName = string.Empty,
                                DecayMaterialName = string.Empty,
                                RangedAttackPrefab = "Projectiles/LichAttack"
                            };
                    // One spell, LifeTap, the only case that adds it.
                    actor.Spells.Add(Spell.CreateInstance(SpellType.LifeTap));
                    return actor;
                }
            case Constants.UnitType.MinotaurChampion:
                {
                    // Deals 125 physical damage, the highest of any case, with 215 hitpoints and
                    // ScoreValue 5000. Its magical defense of 1.75 is the largest defense value in
                    // this factory. It moves 4 with AttackHitTime 1.15.
                    Hero actor =
                        new Hero
                            {
                                Name = StringTable.GetString("NAME.MINOTAUR"),
                                IsHero = true,
                                Type = type,
                                MovementType = Constants.MovementType.Ground,
                                VisibleState = Constants.VisibleStates.Visible,
                                IsMechanical = false,
                                MinAttackRange = 1,
                                MaxAttackRange = 1,
                                MovementRate = 4,
                                TakesEnvironmentalDamage = true,
                                DamageType = Constants.DamageType.Physical,
                                MinDamage = 125,
                                MaxDamage = 125,
                                MaxHitpoints = 215,
                                Hitpoints = 215,
                                PhysicalDefense = 0.75f,
                                MagicalDefense = 1.75f,
                                MaxSquadSize = 1,
                                SquadSize = 1,
                                AttackHitTime = 1.15f,
                                DialoguePortraitSpriteName = "UI/DialogPortraits/C_Minotaur_01_x512",
                                HUDPortraitSpriteName = "c_p_minotaur",
                                DISPortraitSpriteName = "dis_pc_minotaur_x300",
                                HighbornMaterialName = string.Empty,
                                DecayMaterialName = string.Empty,
                                ScoreValue = 5000
                            };
                    // Trample with a second argument of 1, while the Minowife case adds Trample
                    // without it.
                    actor.Spells.Add(Spell.CreateInstance(SpellType.Trample, 1));
                    return actor;
                }

            case Constants.UnitType.Minowife:
                {
                    // Melee unit that moves 4 and deals 100 magical damage with 200 hitpoints. Its
                    // magical defense of 1.25 is one of three defense values above 1, along with
                    // the Minotaur's 1.75 and the WraithLord's 1.25 physical.
                    Hero actor =
                        new Hero
                            {
                                Name = StringTable.GetString("NAME.MINOWIFE"),
                                IsHero = true,
                                Type = type,
                                MovementType = Constants.MovementType.Ground,
                                VisibleState = Constants.VisibleStates.Visible,
                                IsMechanical = false,
                                MinAttackRange = 1,
                                MaxAttackRange = 1,
                                MovementRate = 4,
                                TakesEnvironmentalDamage = true,
                                DamageType = Constants.DamageType.Magical,
                                MinDamage = 100,
                                MaxDamage = 100,
                                MaxHitpoints = 200,
                                Hitpoints = 200,
                                PhysicalDefense = 0.75f,
                                MagicalDefense = 1.25f,
                                MaxSquadSize = 1,
                                SquadSize = 1,
                                DialoguePortraitSpriteName = "UI/DialogPortraits/C_Character_2_x512",
                                HUDPortraitSpriteName = "c_p_minowife",
                                DISPortraitSpriteName = "dis_pc_minowife_x300",
                                HighbornMaterialName = string.Empty,
                                DecayMaterialName = string.Empty
                            };
                    // Shares Trample with MinotaurChampion.
                    actor.Spells.Add(Spell.CreateInstance(SpellType.Trample));
                    return actor;
                }

            case Constants.UnitType.Werewolf:
                {
                    // Its 225 hitpoints, alpha lycan HUD portrait, 0.75 for both defenses and
                    // Frenzy spell all match the Cabus hero in its Lycan form. Damage here is 100
                    // magical against that form's 90.
                    Hero actor =
                        new Hero
                            {
                                Name = StringTable.GetString("NAME.WEREWOLF"),
                                IsHero = true,
                                Type = type,
                                MovementType = Constants.MovementType.Ground,
                                VisibleState = Constants.VisibleStates.Visible,
                                IsMechanical = false,
                                MinAttackRange = 1,
                                MaxAttackRange = 1,
                                MovementRate = 5,
                                TakesEnvironmentalDamage = true,
                                DamageType = Constants.DamageType.Magical,
                                MinDamage = 100,
                                MaxDamage = 100,
                                MaxHitpoints = 225,
                                Hitpoints = 225,
                                PhysicalDefense = 0.75f,
                                MagicalDefense = 0.75f,
                                MaxSquadSize = 1,
                                SquadSize = 1,
                                DialoguePortraitSpriteName = "UI/DialogPortraits/C_Character_2_x512",
                                HUDPortraitSpriteName = "c_p_alpha_lycan",
                                DISPortraitSpriteName = "dis_pc_lola_x300",
                                HighbornMaterialName = string.Empty,
                                DecayMaterialName = string.Empty
                            };
                    // Frenzy through the one-argument form, as the Cabus constructor also adds it.
                    actor.Spells.Add(Spell.CreateInstance(SpellType.Frenzy));
                    return actor;
                }

            case Constants.UnitType.WraithLord:
                {
                    // Flying, immune to environmental damage and moving 7, tied with the Rogue for
                    // the fastest. It deals 120 magical damage with 175 hitpoints and
                    // AttackHitTime 1.2, and its physical defense of 1.25 is above 1.
                    Hero actor =
                        new Hero
                            {
                                Name = StringTable.GetString("NAME.WRAITH_LORD"),
                                IsHero = true,
                                Type = type,
                                MovementType = Constants.MovementType.Flying,
                                VisibleState = Constants.VisibleStates.Visible,
                                IsMechanical = false,
                                MinAttackRange = 1,
                                MaxAttackRange = 1,
                                MovementRate = 7,
                                TakesEnvironmentalDamage = false,
                                DamageType = Constants.DamageType.Magical,
                                MinDamage = 120,
                                MaxDamage = 120,
                                MaxHitpoints = 175,
                                Hitpoints = 175,
                                PhysicalDefense = 1.25f,
                                MagicalDefense = 0.5f,
                                MaxSquadSize = 1,
                                SquadSize = 1,
                                AttackHitTime = 1.2f,
                                DialoguePortraitSpriteName = "UI/DialogPortraits/c_wraithlord_01",
                                HUDPortraitSpriteName = "c_p_wraith_lord",
                                DISPortraitSpriteName = "dis_pc_wraith_lord_x300",
                                HighbornMaterialName = string.Empty,
                                DecayMaterialName = string.Empty
                            };
                    // ExploitDefense, added by no other case.
                    actor.Spells.Add(Spell.CreateInstance(SpellType.ExploitDefense));
                    return actor;
                }
        }

        // Reached by any type without a case, giving the same null result as Hunter and Lycan.
        return null;
    }
}
