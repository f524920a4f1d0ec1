/*
 * Describes how something is drawn: a game object tree, a sprite or an image, plus an optional
 * animation definition, read from XML or set through SetData. AllocateNode builds a display node
 * from whichever source is set, and ReleaseNode tears a node down.
 */
using System;
using System.Xml;
using UnityEngine;


public class FVisualDefinition
{
	protected string mSprite;
	protected string mImageName;
	protected string mGOTreeName;
	protected FAnimDef mAnimDef;
	
	public string Sprite { get { return mSprite; } }
	public string GOTreeName { get { return mGOTreeName; } }
	public FAnimDef AnimDef { get { return mAnimDef; } }
	
	public static FVisualDefinition AllocateForXmlNode(XmlElement root)
	{
		FVisualDefinition visualDefinition = null;
		
		visualDefinition = new FVisualDefinition();
		
		return visualDefinition;
	}
	
	public static void AddConstructorInfo(string name, Type type)
	{
	}
	
	public static FVisualDefinition CreateFromXmlNode(XmlElement root)
	{
		FVisualDefinition visualDefinition = AllocateForXmlNode(root);
		if (visualDefinition == null)
			return null;
		
		bool ok = visualDefinition.LoadXml(root);
		if (!ok)
			return null;
		
		return visualDefinition;
	}
	
	public FVisualDefinition DeepCopy()
	{
		FVisualDefinition visualDefinition = new FVisualDefinition();
		
		visualDefinition.mSprite = mSprite;
		visualDefinition.mImageName = mImageName;
		visualDefinition.mGOTreeName = mGOTreeName;
		visualDefinition.mAnimDef = mAnimDef;
		
		return visualDefinition;
	}
	
	public bool LoadXml(XmlElement root)
	{
		mSprite = root.GetAttrib("Sprite", string.Empty);
		// Adds the extension only when ".png" appears nowhere in the name: "Hero" becomes
		// "Hero.png", while "Hero.png" is left unchanged.
		if(FUtil.Valid(mSprite) && !mSprite.Contains(".png"))
		{
			mSprite += ".png";
		}
		mGOTreeName = root.GetAttrib("GOTreeName", string.Empty);
		mImageName = root.GetAttrib("Image", string.Empty);
		string animDefName = root.GetAttrib("AnimDef", string.Empty);
		mAnimDef = FAnimDefManager.GetAnimDef(animDefName);
		
		return true;
	}
	
	public bool SetData(string sprite, string goTree, string animDef, string imageName = "")
	{
		mSprite = sprite;
		if(FUtil.Valid(mSprite) && !mSprite.Contains(".png"))
		{
			mSprite += ".png";
		}
		mGOTreeName = goTree;
		mAnimDef = FAnimDefManager.GetAnimDef(animDef);
		mImageName = imageName;
		
		return true;
	}
	
	/// <summary>
	/// The game object tree takes priority over the sprite, and the sprite over the image; when
	/// none is set this returns null.
	/// </summary>
	public FNode AllocateNode()
	{
		FNode node = null;
		if (FUtil.Valid(GOTreeName))
		{		
			FGOTreeInstance goTree	= FGOTreeManager.Build(GOTreeName, null);

			node = new FGameObjectNode(goTree.Base, false, goTree.BasePrefab);
			(node as FGameObjectNode).AnimDef = AnimDef;
			(node as FGameObjectNode).AnchorX = goTree.AnchorOffset.x;
			(node as FGameObjectNode).AnchorY = goTree.AnchorOffset.y;
			(node as FGameObjectNode).CanonicalSizeX = goTree.CanonicalSize.x;
			(node as FGameObjectNode).CanonicalSizeY = goTree.CanonicalSize.y;
			(node as FGameObjectNode).CanonicalRotation = goTree.CanonicalRotation;			

			node.sortZ = 0.0f;
		}
		else if(FUtil.Valid(mSprite))
		{
			node = new FSprite(mSprite);
			node.sortZ = 0.0f;
		}
		else if(FUtil.Valid(mImageName))
		{
			node = new FSprite(mImageName);
			node.sortZ = 0.0f;
		}
		
		return node;
	}
	
	public static void ReleaseNode(FNode node)
	{
		if (node == null) return;
		
		// Stops the tweens aimed at the node first, then detaches it from its container if it is
		// on stage, and only then disposes it.
		Go.killAllAbstractTweensWithTarget(node);
		
		if (node.OnStage)
			node.RemoveFromContainer();
	
		node.Dispose();
	}
}
