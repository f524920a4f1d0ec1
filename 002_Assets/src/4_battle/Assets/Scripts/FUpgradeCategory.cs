/*
 * Builds an upgrade category from an XML element: its localized name and details are looked up by
 * keys made from the Name attribute, Upgrade children are resolved by name through the app's
 * upgrade manager, and an Icon child becomes the visual definition. The resulting upgrade list is
 * then filtered against a player's data to count or collect upgrades that are available for
 * purchase and affordable.
 */
using System.Collections.Generic;
using System.Xml;
using System.Text;

public class FUpgradeCategory
{
	protected List<FUpgrade> mUpgrades = new List<FUpgrade>();

	public FUpgradeCategory() {	}

	public string Name { get; set; }
	public string VisibleName { get; set; }
	public string Details { get; set; }
	public FVisualDefinition VisualDefinition { get; set; }
	public bool HasSex { get; set; }

	public List<FUpgrade> Upgrades
	{
		get
		{
			return mUpgrades;
		}
	}

	public string ItemType { get; set; }

	public bool LoadXml(XmlElement root)
	{
		this.Name = root.GetAttrib("Name");
		// A missing Name aborts loading before any other field is set.
		if (this.Name == null)
		{
			return false;
		}
		// For example, Name "Weapons" gives the key "UpgradeCategory.Weapons.VisibleName".
		this.VisibleName = FLoc.GetString("UpgradeCategory." + this.Name + ".VisibleName");
		this.Details = FLoc.GetString("UpgradeCategory." + this.Name + ".Details");
		this.HasSex = root.GetAttrib("HasSex", true);
		ItemType = root.GetAttrib("ItemType", string.Empty);
		foreach (XmlNode node in root.ChildNodes)
		{
			if (node.NodeType == XmlNodeType.Element)
			{
				XmlElement e = node as XmlElement;
				if (node.Name == "Upgrade")
				{
					string upgradeName = e.GetAttrib("Name", string.Empty);
					if (FUtil.Valid(upgradeName))
					{
						// Unknown names are skipped; unlike AddUpgrade, this path neither checks
						// for duplicates nor sets the upgrade's Category.
						FUpgrade upgrade = FApp.UpgradeManager.GetUpgrade(upgradeName);
						if (upgrade != null)
						{
							this.mUpgrades.Add(upgrade);
						}
					}
				}
				else if (node.Name == "Icon")
				{
					// If several Icon elements appear, the last one wins.
					this.VisualDefinition = FVisualDefinition.CreateFromXmlNode(e);
				}
			}
		}

		return true;
	}

	public FNode CreateVisual()
	{
		if (this.VisualDefinition == null)
		{
			return null;
		}

		return this.VisualDefinition.AllocateNode();
	}

	public void AddUpgrade(FUpgrade u)
	{
		// Only a newly added upgrade has its Category pointed back at this category.
		if (!this.mUpgrades.Contains(u))
		{
			this.mUpgrades.Add(u);
			u.Category = this;
		}
	}

	/// <summary>
	/// Unlike the collecting method, this count never filters locked upgrades, so it can exceed
	/// what that method returns with limitLockedItems set.
	/// </summary>
	public int GetAvailableAndAffordableUpgradeCount(FPlayerData playerData, bool includeCustomizations = true)
	{
		int count = 0;

		for(int i = 0; i < this.mUpgrades.Count; ++i)
		{
			if(!this.mUpgrades[i].AvailableForPurchase(playerData))
			{
				continue;
			}
			if (!includeCustomizations && this.mUpgrades[i].IsCustomization)
			{
				continue;
			}

			if(!this.mUpgrades[i].CanAfford(playerData))
			{
				continue;
			}

			++count;
		}

		return count;
	}

	public void GetAvailableAndAffordableUpgrades(FPlayerData playerData, List<FUpgrade> upgrades
	                                              , bool limitLockedItems = false, bool skipViewed = false, bool allowCustomizations = true)
	{
		for(int i = 0; i < this.mUpgrades.Count; ++i)
		{
			if(!this.mUpgrades[i].AvailableForPurchase(playerData))
			{
				continue;
			}

			if(!this.mUpgrades[i].CanAfford(playerData))
			{
				continue;
			}
			
			if (limitLockedItems && this.mUpgrades[i].IsLocked(playerData))
			{
				continue;
			}

			if (this.mUpgrades[i].IsCustomization && !allowCustomizations)
			{
				continue;
			}

			// Results are appended without clearing the list, so a caller can gather across
			// several categories.
			upgrades.Add(this.mUpgrades[i]);
		}
	}
}
