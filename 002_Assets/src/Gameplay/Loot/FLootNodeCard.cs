/*
 * Loot leaf that adds cards to card result lists, either one fixed card named in XML or a random
 * card of a given rarity for the player's civ drawn at each roll. Other result types get nothing.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

[Serializable]
public class FLootNodeCard : FLootNode
{
	public FCard Card;
    public FCard.RarityTypes Rarity = FCard.RarityTypes.Unknown;

	public FLootNodeCard()
	{
    }

	public override bool LoadXml(XmlElement root)
	{
		base.LoadXml(root);

		// A Name that resolves to a card takes priority; the Rarity attribute is read only when
		// the name does not match any card.
		string name = root.GetAttribute("Name");
        Card = FApp.CardManager.GetCard(name);
        if (Card != null) { return true; }

        string rarity = root.GetAttrib("Rarity", string.Empty);
        if (FUtil.Valid(rarity) && FUtil.EnumTryParse(rarity, ref Rarity)) { return true; }

		return false;
	}

	protected override void EvaluateOnce(FLootContext context, List<GameObject> resultPrefabs, FRandom random)
	{
	}

	protected override void EvaluateOnce(FLootContext context, List<FItemType> resultItems, FRandom random)
	{
	}

	protected override void EvaluateOnce(FLootContext context, List<FCard> resultItems, FRandom random)
	{
        if (Card != null)
        {
		    resultItems.Add(Card);
        }
        else if (Rarity != FCard.RarityTypes.Unknown)
        {
            // Drawn fresh on every roll, so repeated rolls can give different cards; a null draw
            // adds nothing.
            var card = FApp.CardManager.GetRandomCard(context.Player.Civ, Rarity);
            if (card != null)
            {
                resultItems.Add(card);
            }
        }
	}

	protected override void EvaluateOnce(FLootContext context, List<string> resultItems, FRandom random)
	{
	}
}
