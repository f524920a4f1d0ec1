/*
 * A hint shown to the player, with text, images and a 3D visual taken from XML and the string
 * table. Its state moves between None, Active and Complete. While it is active, Update counts
 * calls down and raises NeedsAttention every AttentionInterval calls.
 */
using System;
using System.Xml;
using UnityEngine;

public class FTip
{
	public static int cDefaultAttentionInterval = 5;
	
	public FTip(int id)
	{
		Initialize(id);
	}
	
	public int ID { get; set; }
	
	public string Name { get; set; }
	
	public FVisualDefinition VisualDefinition { get; set; }
	
	public string Background { get; set; }
	
	public string IconOverlay { get; set; }
	
	public string TextOverlay { get; set; }
	
	public FTip.States State { get; set; }
	
	public string Title { get; set; }
	
	public string Details { get; set; }
	
	public int AttentionInterval { get; set; }
	
	public int AttentionTimer { get; set; }
	
	public bool NewlyActive { get; set; }
	
	public bool NeedsAttention { get; set; }
	
	public bool Active { get { return State == FTip.States.Active; } }
	
	public bool Complete { get { return State == FTip.States.Complete; } }
	
	public void Initialize(int id)
	{
		ID = id;
		Name = string.Empty;
		VisualDefinition = null;
		// Defaults that ReadXml's attributes override; Background falls back to "HintBox.png".
		Background = "HintBox.png";
		IconOverlay = string.Empty;
		TextOverlay = string.Empty;
		State = FTip.States.None;
		Title = string.Empty;
		Details = string.Empty;
		NewlyActive = false;
		NeedsAttention = false;
		AttentionTimer = cDefaultAttentionInterval;
		AttentionInterval = cDefaultAttentionInterval;
	}
	
	// <Tip Name="Welcome" Active="true">
	//     <Visual MeshOverride="Performathings.fbx" TextureOverride="TipTexture.png" />
	// </Tip>
	public bool ReadXml(XmlElement root, string stringIDRoot)
    {
		bool returnValue = true;
		
		Name = root.GetAttrib("Name");
		
		Background = root.GetAttrib("Background", Background);
		if (FUtil.Valid(Background) && Background.Contains(".png") == false)
			Background += ".png";
		
		IconOverlay = root.GetAttrib("IconOverlay", IconOverlay);
		if (FUtil.Valid(IconOverlay) && IconOverlay.Contains(".png") == false)
			IconOverlay += ".png";
		
		// With a root, the text is localized from keys like "Tip.Welcome.Title"; without one, it
		// is read from attributes.
		if (FUtil.Valid(stringIDRoot))
		{
			Title = FLoc.GetString(stringIDRoot + "." + Name + ".Title", false);
			Details = FLoc.GetString(stringIDRoot + "." + Name + ".Details", false);
			TextOverlay = FLoc.GetString(stringIDRoot + "." + Name + ".TextOverlay", false);
		}
		else
		{
			Title = root.GetAttrib("Title");
			Details = root.GetAttrib("Details");
			TextOverlay = root.GetAttrib("TextOverlay");
		}
		
		bool active = root.GetAttrib("Active", false);
		if (active)
			MakeActive();
		
		AttentionInterval = root.GetAttrib("AttentionInterval", cDefaultAttentionInterval);
		// The timer starts full, so the first attention request comes after a full interval.
		AttentionTimer = AttentionInterval;
		
		foreach (XmlNode node in root.ChildNodes)
		{
			if (node.NodeType != XmlNodeType.Element)
				continue;
			
			XmlElement element = node as XmlElement;
			if (node.Name == "Visual")
			{
				// If several Visual elements appear, the last one is kept.
				VisualDefinition = FVisualDefinition.CreateFromXmlNode(element);
			}
		}
		
		return returnValue;
    }
	
	public void MakeInactive()
	{
		// There is no separate inactive state; inactive means None.
		State = FTip.States.None;
	}
	
	public void MakeActive()
	{
		State = FTip.States.Active;
		NewlyActive = true;
	}
	
	public void MakeComplete()
	{
		State = FTip.States.Complete;
	}
	
	public void Update()
	{
		if (Complete || Active == false)
			return;
		
		// With interval 5, the fifth Update call sets NeedsAttention and refills the timer;
		// counting then pauses until something clears the flag.
		if (NeedsAttention == false)
		{
			--AttentionTimer;
			if (AttentionTimer <= 0)
			{
				AttentionTimer = AttentionInterval;
				NeedsAttention = true;
			}
		}
	}
	
	public enum States
	{
		None,
		Active,
		Complete
	}
}
