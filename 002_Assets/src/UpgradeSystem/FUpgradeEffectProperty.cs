using UnityEngine;
using System.Xml;
using System.Reflection;

/// <summary>
/// Effect that changes one public property of T by reflection, using the loaded op and value.
/// </summary>
public class FUpgradeEffectProperty<T> : FUpgradeEffect
{
	public FUpgradeEffectProperty()
	{
	}

	public string PropertyName
	{
		get;
		set;
	}

	public object Value
	{
		get
		{
			return mValue;
		}
	}

	//Returns true if data loaded, false if bad XML
	public override bool LoadXml(XmlElement root)
	{
		//Load operator and make sure we have one
		string op = root.GetAttrib("Op");
		// Op must parse into UpgradeEffectOps or the load fails.
		if (!FUtil.EnumTryParse<UpgradeEffectOps>(op, ref mOp))
		{
			return false;
		}

		//Load property name and make sure we have one
		PropertyName = root.GetAttrib("Property");
		if (PropertyName == null)
		{
			return false;
		}

		//Load reflection metadata so we can get/set the property more
		//quickly and easily later, at update time
		PropertyInfo pi = typeof(T).GetProperty(PropertyName);
		if (pi == null)
		{
			return false;
		}

		// GetGetMethod and GetSetMethod without arguments return only public accessors, so the
		// property needs a public getter and a public setter.
		mGetMethodInfo = pi.GetGetMethod();
		if (mGetMethodInfo == null)
		{
			return false;
		}

		mSetMethodInfo = pi.GetSetMethod();
		if (mSetMethodInfo == null)
		{
			return false;
		}

		// stash values, if present, for later use

		float valueFloat = 0.0f;
		// Later attributes overwrite earlier ones: ValueString beats ValueBool, which beats
		// ValueInt, which beats ValueFloat.
		if (root.GetAttrib("ValueFloat", ref valueFloat))
		{
			mValue = valueFloat;
		}

		int valueInt = 0;
		if (root.GetAttrib("ValueInt", ref valueInt))
		{
			mValue = valueInt;
		}

		bool valueBool = false;
		if (root.GetAttrib("ValueBool", ref valueBool))
		{
			mValue = valueBool;
		}

		string valueString = root.GetAttrib("ValueString");
		if (valueString != null)
		{
			mValue = valueString;
		}

		if (mValue == null)
		{
			return false;
		}

		//Value type must match property type unless op is "set" or
		//ints and floats are being used
		if (mOp == UpgradeEffectOps.Set)
		{
			// Set needs the exact type, e.g. ValueInt on a float property fails here.
			if (mValue.GetType() != mGetMethodInfo.ReturnType)
			{
				return false;
			}
		}
		else
		{
			// Arithmetic ops need an int or float property and an int or float value, the only
			// pairs CalculateNewPropertyValue computes.
			if ((mGetMethodInfo.ReturnType != typeof(int)) && (mGetMethodInfo.ReturnType != typeof(float)))
			{
				return false;
			}

			if ((mValue.GetType() != typeof(int)) && (mValue.GetType() != typeof(float)))
			{
				return false;
			}
		}

		return true;
	}

	//Applies an upgrade to update a particular property of a target object
	public virtual void Apply(T target)
	{
		ApplyOperation(target, mOp);
	}

	//Undoes an upgrade to restore a particular property of a target object
	public virtual void Unapply(T target)
	{
		//Determine the inverse operation based on the original operation passed
		//in here at the time of Apply()
		UpgradeEffectOps invOp = mOp;
		switch (mOp)
		{
			// Set keeps its op, so undoing a Set writes the loaded value again rather than an
			// earlier one.
			case UpgradeEffectOps.Set:
			{
				break;
			}

			case UpgradeEffectOps.Add:
			{
				invOp = UpgradeEffectOps.Subtract;
				break;
			}

			case UpgradeEffectOps.Subtract:
			{
				invOp = UpgradeEffectOps.Add;
				break;
			}

			case UpgradeEffectOps.Multiply:
			{
				invOp = UpgradeEffectOps.Divide;
				break;
			}

			case UpgradeEffectOps.Divide:
			{
				invOp = UpgradeEffectOps.Multiply;
				break;
			}
		}

		//Apply the inverse operation determined above
		ApplyOperation(target, invOp);
	}

	//Helper method that applies an operation
	protected void ApplyOperation(T target, UpgradeEffectOps op)
	{
		object origValue = null;
		// Set does not read the current value, so origValue stays null.
		if (op != UpgradeEffectOps.Set)
		{
			origValue = GetProperty(target);
		}

		object newValue = CalculateNewPropertyValue(op, origValue, mValue, mGetMethodInfo.ReturnType);
		if (newValue == null)
		{
			return ;
		}

		SetProperty(target, newValue);
	}

	public void SetProperty(object target, object value)
	{
		FUtil.SafeInvoke(mSetMethodInfo, target, new object[]{value});
	}

	public object GetProperty(object target)
	{
		return FUtil.SafeInvoke(mGetMethodInfo, target, null);
	}

	#region Internal members

	protected MethodInfo mGetMethodInfo;
	protected MethodInfo mSetMethodInfo;
	protected object mValue;
	protected UpgradeEffectOps mOp;
	#endregion
}
