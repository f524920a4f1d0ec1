using UnityEngine;
using System;
using System.Collections.Generic;
using System.Xml;
using System.Reflection;

/// <summary>
/// Base of all upgrade effects. Instances are built from XML through a name-to-constructor
/// registry, and every hook is a no-op default for children to override.
/// </summary>
public class FUpgradeEffect
{
	public FUpgradeEffect()
	{
	}

	static FUpgradeEffect()
	{
		// Keys are the values of the XML Type attribute. Dictionary.Add throws on a duplicate
		// name, so each name can be registered only once.
		mEffectConstructors = new Dictionary<string, ConstructorInfo>();

		AddConstructorInfo("BuildingProperty", typeof(FUpgradeEffectBuildingProperty));
		AddConstructorInfo("ItemTypeProperty", typeof(FUpgradeEffectItemTypeProperty));
		AddConstructorInfo("ItemProperty", typeof(FUpgradeEffectItemProperty));
		AddConstructorInfo("PlayerProperty", typeof(FUpgradeEffectPlayerProperty));
		AddConstructorInfo("Customization", typeof(FUpgradeEffectCustomization));
		AddConstructorInfo("SpawnItem", typeof(FUpgradeEffectSpawnItem));
		AddConstructorInfo("ResearchProperty", typeof(FUpgradeEffectResearchProperty));
		AddConstructorInfo("PlayerVariableProperty", typeof(FUpgradeEffectPlayerVariableProperty));
	}

	public static void AddConstructorInfo(string name, Type type)
	{
		// A type without a public parameterless constructor is skipped silently, so its name stays
		// unregistered and effects of that type load as null.
		ConstructorInfo ci = type.GetConstructor(Type.EmptyTypes);
		if (ci == null)
		{
			return ;
		}

		mEffectConstructors.Add(name, ci);
	}

	public static FUpgradeEffect AllocateForXmlNode(XmlElement root)
	{
		string type = root.GetAttrib("Type");
		if (type == null)
		{
			return null;
		}

		ConstructorInfo ci;
		// A missing or unregistered Type yields null rather than throwing.
		if (!mEffectConstructors.TryGetValue(type, out ci))
		{
			return null;
		}

		FUpgradeEffect effect = ci.Invoke(null) as FUpgradeEffect;

		return effect;
	}

	public static FUpgradeEffect CreateFromXmlNode(XmlElement root)
	{
		//Allocate an object of the correct type
		FUpgradeEffect effect = AllocateForXmlNode(root);
		if (effect == null)
		{
			return null;
		}

		//Load data and return the created object (if things went well)
		bool success = effect.LoadXml(root);
		if (!success)
		{
			return null;
		}

		return effect;
	}

	//All child classes must implement a parameterless public constructor
	//implicitly, or explicitly.  The implicit one is easiest to arrange
	//(by adding no constructors to the child class); otherwise you'll need
	//to explicitly add a parameterless public constructor to every child
	//class.

	//Helper method that allows us to calculate the proper value to
	//use to update a single property or stat.  This is based upon
	//the originally loaded property value itself (passed in here
	//if relevant), the new value of the property/stat, and a math
	//operation to combine the two.
	public object CalculateNewPropertyValue(UpgradeEffectOps op,
		object origValue, object valueToApply, Type returnType)
	{
		// Set returns valueToApply unchanged whatever its type. Other ops return null when
		// returnType is neither int nor float, and the caller then writes nothing.
		object newValue = null;
		switch (op)
		{
			case UpgradeEffectOps.Set:
			{
				newValue = valueToApply;
				break;
			}

			case UpgradeEffectOps.Add:
			{
				if (returnType == typeof(float))
				{
					if (valueToApply.GetType() == typeof(float))
					{
						// Unboxing needs origValue boxed as exactly float here and exactly int in
						// the int branches. A valueToApply that is not float must be int.
						float f = (float)origValue;
						f += (float)valueToApply;
						newValue = f;
					}
					else
					{
						float f = (float)origValue;
						//Cast value to apply into float
						f += (int)valueToApply;
						newValue = f;
					}
				}
				else if (returnType == typeof(int))
				{
					if (valueToApply.GetType() == typeof(int))
					{
						int f = (int)origValue;
						f += (int)valueToApply;
						newValue = f;
					}
					else
					{
						//Cast return type to float
						float f = (int)origValue;
						f += (float)valueToApply;
						// An int property with a float value is computed in float and rounded
						// back, e.g. 7 + 1.6 = 8.6 gives 9.
						newValue = Mathf.RoundToInt(f);
					}
				}

				break;
			}

			case UpgradeEffectOps.Subtract:
			{
				if (returnType == typeof(float))
				{
					if (valueToApply.GetType() == typeof(float))
					{
						float f = (float)origValue;
						f -= (float)valueToApply;
						newValue = f;
					}
					else
					{
						float f = (float)origValue;
						//Cast value to apply into float
						f -= (int)valueToApply;
						newValue = f;
					}
				}
				else if (returnType == typeof(int))
				{
					if (valueToApply.GetType() == typeof(int))
					{
						int f = (int)origValue;
						f -= (int)valueToApply;
						newValue = f;
					}
					else
					{
						//Cast return type to float
						float f = (int)origValue;
						f -= (float)valueToApply;
						newValue = Mathf.RoundToInt(f);
					}
				}

				break;
			}

			case UpgradeEffectOps.Multiply:
			{
				if (returnType == typeof(float))
				{
					if (valueToApply.GetType() == typeof(float))
					{
						float f = (float)origValue;
						f *= (float)valueToApply;
						newValue = f;
					}
					else
					{
						float f = (float)origValue;
						//Cast value to apply into float
						f *= (int)valueToApply;
						newValue = f;
					}
				}
				else if (returnType == typeof(int))
				{
					if (valueToApply.GetType() == typeof(int))
					{
						int f = (int)origValue;
						f *= (int)valueToApply;
						newValue = f;
					}
					else
					{
						//Cast return type to float
						float f = (int)origValue;
						f *= (float)valueToApply;
						// For example 7 * 1.4 = 9.8 gives 10.
						newValue = Mathf.RoundToInt(f);
					}
				}

				break;
			}

			case UpgradeEffectOps.Divide:
			{
				if (returnType == typeof(float))
				{
					if (valueToApply.GetType() == typeof(float))
					{
						float f = (float)origValue;

						float divisor = (float)valueToApply;
						//Prevent divide by zero
						if (Mathf.Abs(divisor) > FUtil.Epsilon)
						{
							// A divisor within FUtil.Epsilon of zero leaves the value unchanged
							// instead of failing. The unchanged value is still returned and
							// written back.
							f /= divisor;
						}

						newValue = f;
					}
					else
					{
						float f = (float)origValue;

						int divisor = (int)valueToApply;
						//Prevent divide by zero
						if (divisor != 0)
						{
							f /= divisor;
						}

						newValue = f;
					}
				}
				else if (returnType == typeof(int))
				{
					if (valueToApply.GetType() == typeof(int))
					{
						int f = (int)origValue;

						int divisor = (int)valueToApply;
						//Prevent divide by zero
						if (divisor != 0)
						{
							// Integer division truncates, e.g. 7 / 2 gives 3.
							f /= divisor;
						}

						newValue = f;
					}
					else
					{
						//Cast return type to float
						float f = (int)origValue;

						float divisor = (float)valueToApply;
						//Prevent divide by zero
						if (Mathf.Abs(divisor) > FUtil.Epsilon)
						{
							f /= divisor;
						}

						newValue = Mathf.RoundToInt(f);
					}
				}

				break;
			}
		}

		return newValue;;
	}

	//Loads effect data from an XML element.  Invariant that loaded
	//effect is ready to be applied when this method returns.
	//
	//Returns true if data loaded, false if bad XML
	public virtual bool LoadXml(XmlElement root) { return true; }

	//Applies an upgrade to update particular (or many) properties
	//of a game object.  Note the purposefully lack of a pure virtual
	//method in this parent class to require all children to override
	//the abstract method.  This allows, but does not require, children
	//to provide p[prpoper override methods to handle the actual
	//updates to particular game objects (like buildings, weapons, etc).
	//Children that need to affect player stats and the like can do so
	//by overriding the primary apply() call and operating directly
	//on the player data record.
	public virtual void Apply(FPlayerData playerData) {}
	public virtual void ApplyPlayer(FPlayer player) {}
	//Provides an idea to apply an effect to a particular item that is
	//not available as a parameter in the overriden Apply() method in
	//a child class.  This is used heavily in customization effects, in
	//which case the item type to affect is passed in here.
	public virtual void Apply(string overrideItemType) {}
	//The same functionality as the item override apply method, but used
	//for effects that should directly affect a particular unit, rather than
	//a unit type, e.g. the cannon nest upgrades from the invasion level type
	public virtual void ApplyItem(FUnit item) {}

	//Undoes an upgrade that has previously been applied to update
	//particular (or many) properties of a game object.
	//
	//Note also that if any of the child effect objects do not implement
	//their un-apply() overrides correctly then any sequencing of
	//apply/un-apply action pairs on the same property/stat instance
	//may and likely will generate invalid results.
	public virtual void Unapply() {}
	public virtual void UnapplyPlayer(FPlayer player) {}
	//See comment above about the unapply override with an item type string
	public virtual void Unapply(string overrideItemType) {}
	//See comment above about the apply override with a unit type string
	public virtual void UnapplyItem(FUnit item) {}

	//Determines if an upgrade should be displayed as locked, depending
	//on what the upgrade affects
	public virtual bool IsLocked() { return true; }

	//Determines if an upgrade is equipped, such as a customization.
	//The parameter passed in allows the check to be equipped for one/all
	//item types in the account upgrade
	public virtual bool IsCustomizationEquipped(string overrideItemType) { return false; }

	//Gets a display string for the effect, if any
	public virtual string GetApplyInfo() { return string.Empty; }

	//Gets the name of an icon asset, to be displayed in the tooltip
	public virtual string GetIcon() { return string.Empty; }


	#region Internal members

	//Constructors of the effect types, looked up by the type name
	//given in the XML
	protected static Dictionary<string, ConstructorInfo> mEffectConstructors;
	#endregion
}
