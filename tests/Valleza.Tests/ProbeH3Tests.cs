using System;
using System.Collections;
using System.Reflection;
using Xunit;
using Xunit.Abstractions;

public class ProbeH3Tests
{
	readonly ITestOutputHelper mOut;
	public ProbeH3Tests(ITestOutputHelper o) { mOut = o; }

	void Dump(string label, object o, int depth = 0)
	{
		if (o == null) { mOut.WriteLine(new string(' ', depth * 2) + label + " = null"); return; }
		System.Text.StringBuilder sb = new System.Text.StringBuilder();
		for (Type t = o.GetType(); t != null && t != typeof(object); t = t.BaseType)
		foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
		{
			object v = f.GetValue(o);
			if (v is string || v is ValueType) { if (v != null && !(v is bool b && !b) && !(v is int i && i == 0) && !(v is float fl && fl == 0) && !(v is string s && s == "")) sb.Append(f.Name.Replace("k__BackingField","") + "=" + v + " "); }
			else if (v is ICollection c) sb.Append(f.Name + "[" + c.Count + "] ");
			else if (v != null) sb.Append(f.Name + ":" + v.GetType().Name + " ");
		}
		mOut.WriteLine(new string(' ', depth * 2) + label + " " + o.GetType().Name + ": " + sb);
	}

	[Fact]
	public void Probe()
	{
		Player.Boot();
		for (int i = 0; i < FApp.CampaignManager.NumberLevels; i++) Dump("level", FApp.CampaignManager.GetLevel(i));
		foreach (var kv in FApp.BuildManager.Buildables) { Dump("buildable " + kv.Key, kv.Value); }
		foreach (var kv in FApp.RecipeManager.GetAllRecipes()) Dump("recipe", kv.Value);
		foreach (var kv in FApp.UpgradeManager.Upgrades) Dump("upgrade", kv.Value);
		foreach (var kv in FApp.LootTableManager.LootTables) Dump("loot " + kv.Key, kv.Value.Root);
		foreach (var c in new[]{"Swordsman","Archer","Brute"}) Dump("card", FApp.CardManager.GetCard(c));
		foreach (var c in new[]{"Realm","Corrupted"}) Dump("civ", FApp.CivManager.GetCiv(c));
		foreach (var t in FApp.ItemTypeManager.ItemTypes) Dump("itemtype", t);
		Dump("playervars", FApp.PlayerVariables);
		Dump("consumable", FApp.ConsumableManager.ConsumableProtos[0]);
		foreach (var kv in FApp.StoreManager.StoreItems) foreach (var it in kv.Value) Dump("store " + kv.Key, it);
	}
}
