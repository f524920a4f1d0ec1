using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Xml;
using UnityEngine;
using Xunit;

// The data layer: what FApp.Init loads, and the caller jobs that rest on it (loot, saves and profiles, lives,
// upgrades, achievements, stats and experiments).
public class DataTests
{
	static readonly List<string> sBootProblems = new List<string>();

	// what the boot logs: any error, and any warning while FApp.Init loads the data (before it takes the HUD)
	[ModuleInitializer]
	internal static void RecordBootLog()
	{
		Application.logMessageReceived += (text, trace, type) =>
		{
			if (FApp.HUD != null && FApp.HUD.Initialized && FApp.HUD.TopPage != null)
				return;
			if (type != LogType.Log && (type != LogType.Warning || FApp.HUD == null))
				sBootProblems.Add(type + ": " + text);
		};
	}

	// every entry of a data file is held by its manager, looked up by its key attribute
	static void HoldsEachEntry(string file, Func<string, object> lookup, string key = "Name")
	{
		XmlElement root = FUtil.LoadXmlAsset(file);
		Assert.NotNull(root);
		foreach (XmlElement element in root.Elements())
		{
			if (element.HasAttribute(key))
				Assert.True(lookup(element.GetAttribute(key)) != null, file + " lost " + element.OuterXml);
		}
	}

	static int CountEntries(string file, string name)
	{
		return FUtil.LoadXmlAsset(file).SelectNodes("//" + name).Count;
	}

	[Fact]
	public void BootLoadsEveryDataFileWithNoError()
	{
		Player.Boot();
		Assert.Empty(sBootProblems);

		HoldsEachEntry("Data/Resources", name => FApp.ResourceManager.GetType(name));
		Assert.Equal(FApp.ResourceManager.GetID("Gems"), FApp.ResourceManager.ResourceIDs.Gems);
		HoldsEachEntry("Data/DamageTypes", name => FApp.DamageTypeManager.GetType(name));
		HoldsEachEntry("Data/SoundSets", name => FApp.SoundManager.GetSoundSet(name));
		HoldsEachEntry("Data/StoreItems", name => FApp.StoreManager.StoreItems.Get(name));
		HoldsEachEntry("Data/ItemTypes", name => FApp.ItemTypeManager.GetDefaultType(name));
		Assert.NotNull(FApp.ItemTypeManager.WildcardItemType);
		HoldsEachEntry("Data/Aggregates", name => FApp.PlayerAggregateManager.GetAggregates().Find(a => a.Name == name));
		HoldsEachEntry("Data/Cards", name => FApp.CardManager.GetCard(name));
		HoldsEachEntry("Data/TerrainTypes", name => FApp.TerrainTypeManager.GetType(name) ?? (object)FApp.TerrainTypeManager.GetBlendSet(name));
		HoldsEachEntry("Data/Loot", name => FApp.LootTableManager.GetLootTable(name));
		Assert.Equal(CountEntries("Data/Campaign", "Region"), FApp.CampaignManager.Regions.Count);
		Assert.Equal(CountEntries("Data/Campaign", "Region/Level"), FApp.CampaignManager.NumberLevels);
		HoldsEachEntry("Data/Consumables", name => FApp.ConsumableManager.GetConsumableProto(name));
		Assert.NotNull(FApp.ShaderReplacementManager);
		Assert.Equal(CountEntries("Data/PlayerVariables", "PlayerLevels/Level"), FApp.PlayerVariables.MaxLevel);
		HoldsEachEntry("Data/Upgrades", name => FApp.UpgradeManager.GetUpgrade(name) ?? (object)FApp.UpgradeManager.GetUpgradeCategory(name));
		HoldsEachEntry("Data/Civs", name => FApp.CivManager.GetCiv(name));
		HoldsEachEntry("Data/Defenses", name => { FDefense defense; FApp.DefenseManager.GetDefense(name, out defense); return defense; });
		Assert.Equal(CountEntries("Data/Buildables", "Buildable"), FApp.BuildManager.Buildables.Count);
		HoldsEachEntry("Data/Recipes", name => FApp.RecipeManager.GetRecipe(name));
		HoldsEachEntry("Data/PrefabPool", name => FApp.PrefabPool.GetPrefab(name));
		HoldsEachEntry("Data/AnimDefs", name => FAnimDefManager.GetAnimDef(name));
		HoldsEachEntry("Data/Experiments", name => FExperimentManager.GetExperimentValue(name, null));
		HoldsEachEntry("Data/Customizations", name => FCustomizationManager.GetCustomization(name));
		HoldsEachEntry("Data/ImpactEffects", name => FImpactEffectManager.GetImpactEffect(name));
		HoldsEachEntry("Data/IAPPacks", name => FIAPManager.GetPack(name));
		HoldsEachEntry("Data/AdPlacements", name => FAdManager.GetAdPlacement(name));
		Assert.True(FApp.PlayerData.HasLoaded);
	}
}
