using UnityEngine;
using System.Xml;

public class FUpgradeEffectBuildingProperty : FUpgradeEffectProperty<FBuildable>
{
	public FUpgradeEffectBuildingProperty()
	{
	}

	//Returns true if data loaded, false if bad XML
	public override bool LoadXml(XmlElement root)
	{
		if (!base.LoadXml(root))
		{
			return false;
		}

		mAggregateType = root.GetAttrib("AggregateType");
		// AggregateType is required in addition to the base property checks.
		if (mAggregateType == null)
		{
			return false;
		}

		return true;
	}

	//Applies an upgrade to update a particular property of the given
	//player's attraction type aggregate
	public override void Apply(FPlayerData player)
	{
		FBuildable buildable = null;
		// An aggregate type that BuildManager does not know makes the effect do nothing.
		if (!FApp.BuildManager.GetBuildable(mAggregateType, out buildable))
		{
			return;
		}

		Apply(buildable);
	}

	#region Internal members

	protected string mAggregateType = string.Empty;
	#endregion

	public void GetEffectInfo(out string aggregateType,
		out string propertyName, out UpgradeEffectOps op)
	{
		aggregateType = mAggregateType;
		propertyName = PropertyName;
		op = mOp;
	}
}
