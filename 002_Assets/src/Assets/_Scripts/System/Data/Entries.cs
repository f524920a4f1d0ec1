using System;
using ValviLix;

#region FProductionEntry
/// <summary>
/// Data representing one entry in the production table.
/// Tells us what a building can produce. At the moment, only Villager Squads are produced from buildings.
/// </summary>
[Serializable]
public class FProductionEntry {
	public string LootTable;
	public int Frequency;

	public FProductionEntry() {}
	/// <summary>
	/// Deep copies the entry, as the building requires a deeply copied data.
	/// </summary>
	/// <returns>The copy.</returns>
	public FProductionEntry DeepCopy() {
		// The fields are a string and an int. Strings are immutable, so copying the reference
		// gives a full copy.
		FProductionEntry result = new FProductionEntry();
		result.LootTable = LootTable;
		result.Frequency = Frequency;
		return result;
	}
}
#endregion

#region FArmorEntry
/// <summary>
/// Data that represents one parameter in the armor table.
/// This tells us how much one squad will defend itself against a specific damage type.
/// 
/// Internally assumes that every armor entry is deep copied per squad.
/// If that changes, revisit this function to see if it's still safe - we are currently modifying the armor table
/// with unit-specific information on spawn (whereas once upon a time, the table was global)
/// </summary>
[Serializable]
public class FArmorEntry {
    /// <summary>
    /// Absolute minimum damage for spawns before using health captity. This is guaranteed not to change at runtime!
    /// </summary>
    public static float cMinimumDamage = 1f;

    public FDamageType DamageType;
	public float Amount;
	public bool Absolute;

	public FArmorEntry() {}
	/// <summary>
	/// Deep copies the entry, as the squad requires a deeply copied data.
	/// </summary>
	/// <returns>The copy.</returns>
	public FArmorEntry DeepCopy() {
		FArmorEntry result = new FArmorEntry();
		result.DamageType = DamageType;
		result.Amount = Amount;
		result.Absolute = Absolute;
		return result;
	}

    /// <summary>
    /// Applies the armor entry to the input damage, determining the amount of damage that can be zero but
    /// never dropping below minimum damage.
    /// </summary>
    /// <param name="input">The incoming damage</param>
    /// <returns>The result damage</returns>
    public float Apply(float input, float armorMultiplier) {
        // Absolute armor subtracts Amount scaled by armorMultiplier, while relative armor scales
        // the damage down by that fraction. For input 10, an absolute Amount of 3 with multiplier
        // 2 gives 10 - 6 = 4. A relative Amount of 0.25 with multiplier 2 gives 10 * 0.5 = 5.
        float result = input;
        if (Absolute) {
            result -= Amount * armorMultiplier;
        } else {
            // If Amount times armorMultiplier exceeds 1, this factor is negative and the result
            // drops below zero before the clamp below.
            result *= (1.0f - Amount * armorMultiplier);
        }

        // Any result below cMinimumDamage, including a negative one, is raised to cMinimumDamage.
        // With the value 1, every hit deals at least 1.
        if (result < cMinimumDamage) {
            return cMinimumDamage;
        } else if (result < 0.0f) {
            return 0.0f;
        }
        return result;
    }
}
#endregion

#region FPersistentUnitActionEntry

[Serializable]
public class FPersistentUnitActionEntry {
	public FUnitAction.Types ActionType;
	public string ToolName;
	public float Duration;

	public FPersistentUnitActionEntry() {}
	public FPersistentUnitActionEntry DeepCopy() {
		FPersistentUnitActionEntry result = new FPersistentUnitActionEntry();
		result.ActionType = ActionType;
		result.ToolName = ToolName;
		result.Duration = Duration;
		return result;
	}
	/// <summary>
	/// With no player, the tool is looked up by name among the manager's default types. Otherwise
	/// the player's own item type lookup decides.
	/// </summary>
	public FItemType GetToolType(FPlayer player) {
		if (player == null) {
			return FApp.ItemTypeManager.GetDefaultType(ToolName);
		} else {
			return player.GetItemType(ToolName);
		}
	}
}

#endregion

#region FPowerEntry

/// <summary>
/// Data representing a power the player has.
/// Used in deck lists and in-game active power slots.
/// </summary>
[Serializable]
public class FPowerEntry {

	/// <summary>
	/// The possible actions that a power can do on use.
	/// </summary>
	public enum Actions {
		None,
		/// <summary>
		/// Does damage, has impact effect
		/// </summary>
		Attack,
		/// <summary>
		/// Heals damage, has impact effect
		/// </summary>
		Heal,
		/// <summary>
		/// Can be used on a pickup, for items and power cubes. Used in two stages, initial usage begins a count, second usage resets
		/// </summary>
		Collect,
		/// <summary>
		/// Can be used to queue a building place. Then can be used near the player to start placing it. Can then be used a second time to build it.
		/// </summary>
		Build
	}
	public string Name;
	public string VisibleName;
	public string Instructions;
	public Actions Action;
	public FResourceBucket Cost;
	public int Amount;
	public int AnimationType;
	public string ToolName;
	public string TargetType;
	public FPlayer.Alliances TargetPlayerRelation;

	public FImpactEffect ImpactEffect;
	public FImpactEffect StartEffect;
	public FImpactEffect LaunchEffect;
	public FImpactEffect OngoingEffect;
	public FImpactEffect TargetEffect;

	public float ProjectileSpeed;
	public int NumberProjectiles;
	public float ProjectileSpread;
	public float HealTimer;

	public string Icon;

	public FPowerEntry() {}
	/// <summary>
	/// Same lookup rule as FPersistentUnitActionEntry.GetToolType.
	/// </summary>
	public FItemType GetToolType(FPlayer player) {
		if (player == null) {
			return FApp.ItemTypeManager.GetDefaultType(ToolName);
		} else {
			return player.GetItemType(ToolName);
		}
	}
	public FPowerEntry DeepCopy() {
		FPowerEntry result = new FPowerEntry();
		result.Name = Name;
		result.VisibleName = VisibleName;
		result.Instructions = Instructions;
		result.Action = Action;
		// A null Cost stays null in the copy. Otherwise the copy gets its own bucket, so spending
		// from it does not touch the source entry.
		if (Cost != null) {
			result.Cost = Cost.DeepCopy();
		}
		result.Amount = Amount;
		result.AnimationType = AnimationType;
		result.ToolName = ToolName;
		result.TargetType = TargetType;
		result.TargetPlayerRelation = TargetPlayerRelation;

		result.ImpactEffect = ImpactEffect;
		result.StartEffect = StartEffect;
		result.LaunchEffect = LaunchEffect;
		result.OngoingEffect = OngoingEffect;
		result.TargetEffect = TargetEffect;

		result.ProjectileSpeed = ProjectileSpeed;
		result.NumberProjectiles = NumberProjectiles;
		result.ProjectileSpread = ProjectileSpread;
		result.HealTimer = HealTimer;
		result.Icon = Icon;
		return result;
	}
}
#endregion
