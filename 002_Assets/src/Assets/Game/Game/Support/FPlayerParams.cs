/*
 * Holds one player's match setup: civ, type, resource handicap, equipped cards by slot, AI
 * strategy and card levels, buildings and ambassador card, and can describe it as log text.
 */
using System.Collections.Generic;

public class FPlayerParams
{
    public Dictionary<int, FCard> EquippedCards;
    public Dictionary<string, int> CardLevels;
    public List<FBuildingInfo> PlayerBuildings;

    public FPlayerParams(FPlayer.Types playerType = FPlayer.Types.None, string civ = "", float resourceHandicap = 1f)
    {
        // None is mapped to Human, so a default-constructed instance is a Human with an empty civ
        // and a handicap of 1.
        if (playerType == FPlayer.Types.None)
        {
            PlayerType = FPlayer.Types.Human;
        }
        else
        {
            PlayerType = playerType;
        }
        CivName = civ;
        EquippedCards = new Dictionary<int, FCard>();
        // CardLevels stays null until SetAIData supplies it.
        CardLevels = null;
        PlayerBuildings = new List<FBuildingInfo>();
        AIStrategy = null;
        ResourceHandicap = resourceHandicap;
    }

    public string CivName { get; set; }
    public FPlayer.Types PlayerType { get; set; }
    public string AIStrategy { get; set; }
    public string EquippedAmbassador { get; set; }
    public int AmbassadorCardXP { get; set; }
	public float ResourceHandicap { get; set; }

    public override string ToString()
    {
        string result = "civ = " + CivName + "\n";
        result += "type = " + PlayerType.ToString() + "\n";
        return result;
    }

    public void SetEquippedCards(Dictionary<int, FCard> cards)
    {
        // The dictionary is stored by reference, so later changes by the caller show through here;
        // SetPlayerBuildings does the same with its list.
        EquippedCards = cards;
    }

    public void SetAIData(string strategy, Dictionary<string, int> cardLevels)
    {
        AIStrategy = strategy;
        CardLevels = cardLevels;
    }

    public void SetPlayerBuildings(List<FBuildingInfo> buildings)
    {
        // simple assignment
        PlayerBuildings = buildings;
    }

    public string GetLogInfo()
    {
        string result = "-- Player type = " + PlayerType.ToString() + " civ = " + CivName + "\n";
        if (PlayerType == FPlayer.Types.AI)
        {
            if (FUtil.Valid(AIStrategy))
            {
                result += " AI is using this strategy '" + AIStrategy + "'\n";
            }
        }
        result += "  Has these cards equipped:\n";
        int level;
        int xp;
        FCard cardLevel;
        int levelIndex;
        // Slots with a null card are skipped, and consumables are listed without a level.
        foreach (KeyValuePair<int, FCard> kvp in EquippedCards)
        {
            if (kvp.Value != null)
            {
                // A Human's level comes from the card's XP in FApp.PlayerData; other types read
                // CardLevels, where a card missing from the map gives level 0 because TryGetValue
                // sets its output to the default, and a null map leaves level at 1.
                level = 1;
                if (PlayerType == FPlayer.Types.Human)
                {
                    xp = FApp.PlayerData.GetCardXP(kvp.Value.Name);
                    level = kvp.Value.GetLevelForXP(xp);
                }
                else if (CardLevels != null)
                {
                    CardLevels.TryGetValue(kvp.Value.Name, out level);
                }

                if (kvp.Value.Consumable)
                {
                    result += "    slot " + kvp.Key.ToString() + " <" + kvp.Value.Name + ">  (consumable)\n";
                }
                else
                {
                    result += "    slot " + kvp.Key.ToString() + " <" + kvp.Value.Name + ">  level = " + level.ToString() + "\n";
                }

            }
        }
        if (FUtil.Valid(EquippedAmbassador))
        {
            // The ambassador level comes from AmbassadorCardXP, not from player data; an unknown
            // card name is reported as a problem in the text.
            cardLevel = FApp.CardManager.GetCard(EquippedAmbassador);
            if (cardLevel != null)
            {
                levelIndex = cardLevel.GetLevelForXP(AmbassadorCardXP);
                result += "  Ambassador = " + EquippedAmbassador + "  level = " + levelIndex.ToString();
            }
            else
            {
                result += "  Something is wrong with the Ambassador card";
            }
        }
        else
        {
            result += "  No Ambassador selected";
        }
        return result;
    }
}
