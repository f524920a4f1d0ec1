/*
 * Holds one civ's map from card name to slot number, and saves or loads it under an EquippedCards
 * child element. The dictionary constructor keeps the passed dictionary itself rather than a copy,
 * and Load replaces the map instead of merging into it.
 */
using System.Collections.Generic;
using System.Xml;

public class FEquippedCivCards
{
    protected Dictionary<string, int> mEquippedCards = new Dictionary<string, int>();

    public FEquippedCivCards()
    {
        
    }

    public FEquippedCivCards(Dictionary<string, int> cards)
    {
        mEquippedCards = cards;
    }

    public Dictionary<string, int> EquippedCards
    {
        get { return mEquippedCards; }
    }

    public void Save(XmlElement root)
    {
        root.AddChildDict("EquippedCards", mEquippedCards, "CardName", "Slot", "Entry");
    }

    public void Load(XmlElement root)
    {
        mEquippedCards = root.GetChildDictInt("EquippedCards", "CardName", "Slot", false);
    }
}
