/*
 * Builds a single-unit hero that carries two child models and switches between a physical Hunter
 * form and a magical Lycan form. The constructor sets the base stats and builds the GameObject
 * with both models, then applies the Hunter form. Later, ChooseForm picks a form from a target's
 * defenses, and TakeForm swaps the active model and rewrites type, damage, defenses, portraits,
 * attack prefab and sound type.
 */
using Bridaro.Common;
using UnityEngine;

internal class Cabus : Hero
{
    private GameObject _hunterModel;

    private GameObject _lycanModel;

    public Cabus()
    {
        IsHero = true;
        IsMechanical = false;
        MinAttackRange = 1;
        MaxAttackRange = 1;
        MovementRate = 5;
        TakesEnvironmentalDamage = true;
        MaxHitpoints = 225f;
        Hitpoints = 225f;
        MaxSquadSize = 1;
        SquadSize = 1;
        AttackHitTime = 1.7f;
        MovementType = Constants.MovementType.Ground;
        VisibleState = Constants.VisibleStates.Visible;

        Name = StringTable.GetString("NAME.HUNTER");
        DialoguePortraitSpriteName = "UI/DialogPortraits/C_Hunter_01_x512";

        // The Spells list already exists here because the protected Hero constructor runs before
        // this body.
        Spells.Add(Spell.CreateInstance(SpellType.Frenzy));

        // MovementRate is set above because CreateGameObject copies it into
        // MovementPointsRemaining, giving 5. TakeForm must come after, since it toggles both
        // models that CreateGameObject creates.
        CreateGameObject();
        TakeForm(Constants.UnitType.Hunter);
    }

    public override string NormalizedClassTypeName
    {
        get { return "hero/cabus"; }
    }

    protected override void CreateGameObject()
    {
        GameObject = new GameObject(Name);
        SelectionSound = "hero/cabus/hunter/selection";
        WeaponSound = "weapon";
        WeaponHitSound = "weaponhit";
        HurtSound = "hurt";
        DeathSound = "death";

        MovementPointsRemaining = MovementRate;
        ActionPointsRemaining = 1;

        // Models, health bar, world position and visibility are set up only when Type is not
        // PoiDefender.
        if (Type != Constants.UnitType.PoiDefender)
        {
            var hunterPrefab = Resources.Load("Actors/Hunter") as GameObject;
            if (hunterPrefab == null)
            {
                Logger.LogMessage("Failed to load hunter model prefab for actor type Cabus.", Logger.LogType.Error);
            }
            else
            {
                // Each model is placed at the root's position and parented to it, so moving the
                // root moves both.
                _hunterModel = (GameObject)Object.Instantiate(hunterPrefab);
                _hunterModel.transform.position = GameObject.transform.position;
                _hunterModel.transform.parent = GameObject.transform;
            }

            var lycanPrefab = Resources.Load("Actors/Lycan") as GameObject;
            if (lycanPrefab == null)
            {
                Logger.LogMessage("Failed to load lycan model prefab for actor type Cabus.", Logger.LogType.Error);
            }
            else
            {
                _lycanModel = (GameObject)Object.Instantiate(lycanPrefab);
                _lycanModel.transform.position = GameObject.transform.position;
                _lycanModel.transform.parent = GameObject.transform;
            }

            HealthBar = UnitHealthBar.AddUnitHealthBar(GameObject);
            if(HealthBar != null)
            {
                // Set to 1 to match Hitpoints equal to MaxHitpoints from the constructor.
                HealthBar.Value = 1f;
            }

            if (CellPosition != null)
            {
                GameObject.transform.position = CellPosition._worldPosition;
            }

            UpdateVisibility();
        }

        GameObject.name = "Cabus";
        // This renaming overrides the localized Name used when the object was created. Model
        // starts as the Hunter model, which the constructor's TakeForm call then confirms.
        Model = _hunterModel;
    }

    public void ChooseForm(Actor actor, bool attacking)
    {
        if (actor == null)
        {
            TakeForm(Constants.UnitType.Hunter);
        }
        else
        {
            // Only a strictly greater magical defense selects Lycan. A target with magical 1 and
            // physical 0.25 gets Lycan, while equal values such as 0.75 and 0.75, or a null
            // target, give Hunter.
            if (actor.MagicalDefense > actor.PhysicalDefense)
            {
                TakeForm(Constants.UnitType.Lycan);
            }
            else
            {
                TakeForm(Constants.UnitType.Hunter);
            }
        }
    }

    /// <summary>
    /// Dereferences both model fields, so both prefabs must have loaded in CreateGameObject. Each
    /// form sets the same fields, so switching back fully restores the other form.
    /// </summary>
    private void TakeForm(Constants.UnitType form)
    {
        if (form == Constants.UnitType.Hunter)
        {
            Model = _hunterModel;
            _hunterModel.SetActiveRecursively(true);
            _lycanModel.SetActiveRecursively(false);

            Type = Constants.UnitType.Hunter;
            DamageType = Constants.DamageType.Physical;
            MinDamage = 85;
            MaxDamage = 85;

            PhysicalDefense = 0.25f;
            MagicalDefense = 1f;

            HUDPortraitSpriteName = "c_p_hunter";
            DISPortraitSpriteName = "dis_pc_hunter_x300";
            HighbornMaterialName = string.Empty;
            DecayMaterialName = string.Empty;
            RangedAttackPrefab = "Projectiles/HunterAttack";

            SoundType = "hunter";
        }
        else
        {
            Model = _lycanModel;
            _lycanModel.SetActiveRecursively(true);
            _hunterModel.SetActiveRecursively(false);

            Type = Constants.UnitType.Lycan;
            DamageType = Constants.DamageType.Magical;
            MinDamage = 90;
            MaxDamage = 90;

            PhysicalDefense = 0.75f;
            MagicalDefense = 0.75f;

            HUDPortraitSpriteName = "c_p_alpha_lycan";
            DISPortraitSpriteName = "dis_pc_werewolf_x300";
            HighbornMaterialName = string.Empty;
            DecayMaterialName = string.Empty;
            RangedAttackPrefab = string.Empty;

            SoundType = "lycan";
            // Only the switch to Lycan plays the transform sound, so the Hunter form applied by
            // the constructor is silent.
            playSound("transform", false);
        }
    }
}
