using UnityEngine;
using System.Xml;

//For a specific unit (necessary currently for special
//projectile upgrades), as opposed to an item type
public class FUpgradeEffectItemProperty : FUpgradeEffectProperty<FUnit>
{
	public FUpgradeEffectItemProperty()
	{
	}

	//Returns true if data loaded, false if bad XML
	public override bool LoadXml(XmlElement root)
	{
		if (!base.LoadXml(root))
		{
			return false;
		}

		mFlyoffString = root.GetAttrib("Flyoff");

		return true;
	}

	//Works exactly like all other upgrade effects
	public override void ApplyItem(FUnit item)
	{
		if (item != null)
		{
			Apply(item);
		}

		//If the flyoff string is defined, show a flyoff, since item upgrades
		//can show on a non-item as well, and as such the item itself may not
		//react to being upgraded
		if (item != null && FUtil.Valid(mFlyoffString))
		{
			// The flyoff text is formatted with the raw loaded value, e.g. the multiplier itself
			// rather than the resulting stat.
			item.FlyoffText(FLoc.Format(mFlyoffString, mValue), Color.green);
		}
	}

	//Undo for items, works the same way as the player equivalent
	public override void UnapplyItem(FUnit item)
	{
		if (item != null)
		{
			Unapply(item);
		}
	}

	//Determines if an upgrade should be displayed as locked, depending
	//on what the upgrade affects
	public override bool IsLocked()
	{
		//The only usage is in the invasion with cannon nests,
		//so they're tied to it
		return true;
	}

	protected string mFlyoffString;
}
