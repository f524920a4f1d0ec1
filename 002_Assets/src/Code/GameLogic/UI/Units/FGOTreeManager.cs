/*
 * Builds unit GameObject trees from named build delegates that work like small scripts on static
 * scratch state. Init invokes the class's static methods marked GOTreeInit, which can register
 * builders through Define. Build resets the scratch instance and runs the delegate. The delegate
 * calls helpers such as Base, Attachment, ReplaceTexture and TransformColor1 to fill
 * mTempTreeInstance and queue edits. Build then applies the queued edits, schedules the idle
 * animation and clears the scratch state. The state is static, so helpers work only during a Build
 * call, and a nested Build would overwrite the outer one's state.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using ValviLix;

public partial class FGOTreeManager
{
	/// <summary>
	/// Builders are keyed by name, and Define uses Add, so defining the same name twice throws
	/// ArgumentException.
	/// </summary>
	public static Dictionary<string,FGOTreeBuilder> mBuilders = new Dictionary<string, FGOTreeBuilder>();

	/// <summary>
	/// Holds the instance being filled by the running build and is null otherwise, so helpers such
	/// as Anchor throw NullReferenceException outside Build.
	/// </summary>
	public static FGOTreeInstance mTempTreeInstance = null;
	/// <summary>
	/// Holds the item passed to Build, which CustomizationChoice and Gender read and which may be
	/// null.
	/// </summary>
	public static FUnit mTempItem = null;
	/// <summary>
	/// Holds the name of the SkinnedMeshRenderer found under the base prefab, which
	/// SkinnedAttachment uses when no mesh name is given.
	/// </summary>
	public static string mDefaultMeshName = null;

	/// <summary>
	/// Queued edits are applied to the finished tree and then cleared by Build, so they persist
	/// only for one build.
	/// </summary>
	public static List<FReplaceTextureEntry> mTempReplaceTextures = new List<FReplaceTextureEntry>();
	public static List<FReplaceMaterialEntry> mTempReplaceMaterials = new List<FReplaceMaterialEntry>();
	public static List<FTransformColorEntry> mTempTransformColors = new List<FTransformColorEntry>();
	/// <summary>
	/// When true and the item has a player, this overrides every queued TransformColor entry.
	/// </summary>
	public static bool mTempPlayerColor = false;

	///-------------------------------------------------------
	/// FGOTreeManager stuff
	///-------------------------------------------------------

	public static void Init()
	{
		// NonPublic is included so private static initializers in any part of this partial class
		// are found too.
		var methods = typeof(FGOTreeManager).GetMethods(System.Reflection.BindingFlags.Static|System.Reflection.BindingFlags.Public|System.Reflection.BindingFlags.NonPublic);

		foreach (var method in methods)
		{
			if (method.GetCustomAttributes(typeof(GOTreeInit), false).Length > 0)
			{
				// Each method is invoked with no instance and no arguments, so marked methods must
				// be static and parameterless.
				method.Invoke(null, null);
			}
		}
	}

	public static void Define( string name, FGOTreeBuilder.BuildMethodDelegate buildMethod )
	{
		mBuilders.Add(name, new FGOTreeBuilder(buildMethod));
	}

	public static FGOTreeBuilder GetBuilder( string name )
	{
		FGOTreeBuilder builder;
		// An unknown name yields null instead of throwing, and Build(string) turns that into a
		// null result.
		if (mBuilders.TryGetValue(name, out builder) == true)
			return builder;

		return null;
	}

	///-------------------------------------------------------
	/// Unit/gameplay stuff
	///-------------------------------------------------------

	public static void Base(string name)
	{
		// If the prefab is not found, Base and mDefaultMeshName stay unset for the rest of the
		// build.
		mTempTreeInstance.BasePrefab = FUtil.LoadPrefab(name);
		if (mTempTreeInstance.BasePrefab == null)
			return;

		// The clone becomes the tree's root, while the prefab is kept for Attachment lookups.
		mTempTreeInstance.Base = mTempTreeInstance.BasePrefab.Clone();

		var smeshRender = mTempTreeInstance.BasePrefab.GetComponentInChildrenWithInactive<SkinnedMeshRenderer>(null);
		if (smeshRender != null)
		{
			mDefaultMeshName = smeshRender.name;
		}
	}

	public static void ReplaceTexture( string oldTexture, string newTexture )
	{
		mTempReplaceTextures.Add(new FReplaceTextureEntry(oldTexture, newTexture));
	}

	public static void ReplaceMaterial( string oldMaterial, string newMaterial )
	{
		mTempReplaceMaterials.Add(new FReplaceMaterialEntry(oldMaterial, newMaterial));
	}
	
	///-------------------------------------------------------

	public static GameObject Attachment( string attachPointName, string attachmentName )
	{
		// Needs Base to have been called first in the same build.
		return mTempTreeInstance.Base.AddAttachment(attachPointName, attachmentName, mTempTreeInstance.BasePrefab);
	}

	public static GameObject SkinnedAttachment( string attachmentName, string attachToMeshName = null )
	{
		// A null name falls back to the mesh recorded by Base, which itself stays null if Base
		// found no skinned mesh.
		if (attachToMeshName == null)
			attachToMeshName = mDefaultMeshName;

		return mTempTreeInstance.Base.AddSkinnedAttachment(attachmentName, attachToMeshName);
	}

	///-------------------------------------------------------

	public static void Anchor( float x, float y )
	{
		mTempTreeInstance.AnchorOffset = new Vector2(x, y);
	}

	public static void CanonicalSize( float x, float y )
	{
		mTempTreeInstance.CanonicalSize = new Vector2(x, y);
	}

	public static void CanonicalRotation( float x, float y, float z )
	{
		mTempTreeInstance.CanonicalRotation = new Vector3(x, y, z);
	}

	public static void HeroPickerRotation( float x, float y, float z )
	{
		mTempTreeInstance.HeroPickerRotation = new Vector3(x, y, z);
	}

	public static void HeroPickerScale( float scaleX, float scaleY, float scaleZ )
	{
		mTempTreeInstance.HeroPickerScale = new Vector3(scaleX, scaleY, scaleZ);
	}

	public static void MetaMapRotation( float x, float y, float z )
	{
		mTempTreeInstance.MetaMapRotation = new Vector3(x, y, z);
	}

	public static void MetaMapScale( float scaleX, float scaleY, float scaleZ )
	{
		mTempTreeInstance.MetaMapScale = new Vector3(scaleX, scaleY, scaleZ);
	}

	///-------------------------------------------------------

	public static string CustomizationChoice( string defaultItemType, string category)
	{
		// Prefers the build item's type and falls back to the default type named by
		// defaultItemType, returning null when neither exists.
		FItemType itemType = null;
		if (mTempItem != null)
			itemType = mTempItem.Type;
		if (itemType == null)
		{
			itemType = FApp.ItemTypeManager.GetDefaultType(defaultItemType);
			if (itemType == null)
				return null;
		}
	
		var choice = FCustomizationManager.GetCustomizationChoice(itemType, category, true);
		return choice;
	}

	///-------------------------------------------------------

	public static void TransformColor1( Color color, GameObject root = null )
	{
		// Index 1, 2 or 3 becomes the _Xform1, _Xform2 or _Xform3 material color in Build, and a
		// null root means the whole base tree.
		mTempTransformColors.Add(new FTransformColorEntry(1, color, root));
	}
	
	public static void TransformColor2( Color color, GameObject root = null )
	{
		mTempTransformColors.Add(new FTransformColorEntry(2, color, root));
	}
	
	public static void TransformColor3( Color color, GameObject root = null )
	{
		mTempTransformColors.Add(new FTransformColorEntry(3, color, root));
	}

	public static void TransformColor1( string hexColor, GameObject root = null )
	{
		TransformColor1(FUtil.ColorFromHex(hexColor), root);
	}
	
	public static void TransformColor2( string hexColor, GameObject root = null )
	{
		TransformColor2(FUtil.ColorFromHex(hexColor), root);
	}
	
	public static void TransformColor3( string hexColor, GameObject root = null )
	{
		TransformColor3(FUtil.ColorFromHex(hexColor), root);
	}

	public static void AnimDef(string animDefName)
	{
		mTempTreeInstance.AnimDef = FAnimDefManager.GetAnimDef(animDefName);
	}

	///-------------------------------------------------------

	public static void PlayerColor( bool doPlayerColor )
	{
		mTempPlayerColor = doPlayerColor;
	}

	///-------------------------------------------------------

	public static FUnit.Genders Gender()
	{
		// Returns Male when the build has no item.
		if (mTempItem == null)
			return FUnit.Genders.Male;

		return mTempItem.Gender;
	}

	///-------------------------------------------------------

	public static FGOTreeInstance Build(string name, FUnit item = null)
	{
		var builder = GetBuilder(name);
		if (builder == null)
			return null;

		return Build(builder, item);
	}

	public static FGOTreeInstance Build(FGOTreeBuilder builder, FUnit item)
	{
		// Scratch state is reset before the delegate runs, so helpers start from an empty
		// instance.
		mTempTreeInstance = new FGOTreeInstance();
		mDefaultMeshName = null;
		mTempItem = item;

		builder.BuildMethod(item);

		var result = mTempTreeInstance;
		
		FParticleScalerHelper.AddParticleScalerRecursive(mTempTreeInstance.Base);
		FTrailScalerHelper.AddTrailScalerRecursive(mTempTreeInstance.Base);

		var baseObj = mTempTreeInstance.Base;
		// Base is captured in a local because mTempTreeInstance is nulled before this end-of-frame
		// callback runs.
		FGameUtil.ExecuteAtEndOfFrame( () =>
		{
			baseObj.ResetParticleSystemsRecursive();
		});

		// Replace textures if requested
		foreach (var entry in mTempReplaceTextures)
		{
			mTempTreeInstance.Base.ReplaceTextureRecursive(entry.OldTexture, entry.NewTexture);
		}
		mTempReplaceTextures.Clear();

		// Replace materials if requested
		foreach (var entry in mTempReplaceMaterials)
		{
			mTempTreeInstance.Base.ReplaceMaterialRecursive(entry.OldMaterial, entry.NewMaterial);
		}
		mTempReplaceMaterials.Clear();
		
		// Player color?
		if (mTempPlayerColor && item != null && item.Player != null)
		{
			mTempTreeInstance.Base.SetMaterialColorRecursive("_Xform1", Color.white);
			mTempTreeInstance.Base.SetMaterialColorRecursive("_Xform2", item.Player.Color);
			mTempTreeInstance.Base.SetMaterialColorRecursive("_Xform3", Color.white);
		}
		else
		{
			// Transform colors
			foreach (var entry in mTempTransformColors)
			{
				string transformKey;
				switch (entry.TransformIndex)
				{
					case 1:
						transformKey = "_Xform1";
						break;
					case 2:
						transformKey = "_Xform2";
						break;
					case 3:
						transformKey = "_Xform3";
						break;
					default:
						// Entries with an index outside 1 to 3 are skipped.
						continue;
				}
				var root = entry.Root;
				if (root == null)
					root = mTempTreeInstance.Base;
				root.SetMaterialColorRecursive(transformKey, entry.TransformColor);
			}
		}
		mTempTransformColors.Clear();
		mTempPlayerColor = false;

		// Start anim if it exists
		if (mTempTreeInstance.AnimDef != null)
		{
			var entry = mTempTreeInstance.AnimDef.SelectForType(FAnimEntry.Types.Idle);
			if (entry != null)
			{
				// The idle animation is started through a coroutine on FPluginRelay.Instance, so
				// it plays a frame later on the finished tree.
				FPluginRelay.Instance.StartCoroutine(PlayAnimAtEndOfFrame(mTempTreeInstance.Base, entry.Name));
			}
		}	

		// When shadows are enabled, objects named ShadowPlane anywhere under the base are
		// deactivated.
		if (FConfig.EnableShadows == true)
		{
			baseObj.ApplyFunctionRecursive(obj =>
			{
				if (obj.name == "ShadowPlane")
				{
					obj.SetActive(false);
				}
			});
		}

		// The scratch references are dropped so that only the returned instance keeps the built
		// tree.
		mTempTreeInstance = null;
		mTempItem = null;
		mDefaultMeshName = null;

		return result;
	}

	public static System.Collections.IEnumerator PlayAnimAtEndOfFrame( GameObject target, string anim )
	{
		// Waits one frame before looping the animation on every part of the tree.
		yield return CoroutineWaitForNextFrame.Global;
		target.PlayAnimationRecursive(anim, WrapMode.Loop);
	}
}
