/*
 * Holds the setup for the two players of a match, filled either from a campaign level's player
 * fields or from the Player child elements of an XML element. Either Init sets a slot only when
 * the source names a player type or civ, so a slot left out stays null or keeps an earlier value.
 * The lookup methods then return a slot by its name or by player type.
 */
using UnityEngine;

public class FGameParams
{
    public FGameParams()
    {
        Player1Params = null;
        Player2Params = null;
    }

    public FPlayerParams Player1Params { get; set; }
    public FPlayerParams Player2Params { get; set; }

    public void Init(FCampaignLevel level)
    {
        // A slot is filled when the level gives a player type other than None or a valid civ;
        // FPlayerParams turns a None type into Human.
        if (level.P1Type != FPlayer.Types.None || FUtil.Valid(level.P1Civ))
        {
            Player1Params = new FPlayerParams(level.P1Type, level.P1Civ, level.P1ResourceHandicap);
        }
        if (level.P2Type != FPlayer.Types.None || FUtil.Valid(level.P2Civ))
        {
            Player2Params = new FPlayerParams(level.P2Type, level.P2Civ, level.P2ResourceHandicap);
        }
    }

    public void Init(System.Xml.XmlElement root)
    {
        foreach (System.Xml.XmlNode node in root.ChildNodes)
        {
            if (node.NodeType != System.Xml.XmlNodeType.Element)
            {
                continue;
            }
            System.Xml.XmlElement element = node as System.Xml.XmlElement;
            // Each Player element starts at slot 1, so a missing or unrecognised Name writes to
            // Player1.
            int playerRef = 1;
            if (element.Name == "Player")
            {
                string playerName = element.GetAttrib("Name", "Unknown");
                if (playerName == "Player1")
                {
                    playerRef = 1;
                }
                else if (playerName == "Player2")
                {
                    playerRef = 2;
                }

                FPlayer.Types playerType = FPlayer.Types.None;
                // Human wins over AI when both attributes are present; only the attribute's
                // presence counts, not its value.
                if (element.HasAttribute("Human"))
                {
                    playerType = FPlayer.Types.Human;
                }
                else if (element.HasAttribute("AI"))
                {
                    playerType = FPlayer.Types.AI;
                }

                // Handicap defaults to 1 when the attribute is missing.
                float resHandicap = element.GetAttrib("ResourceHandicap", 1f);

                if (element.HasAttribute("Human") || element.HasAttribute("AI"))
                {
                    // A player is set only with a Civ child whose Name is valid; for example
                    // <Player Name="Player2" AI="x" ResourceHandicap="0.5"><Civ
                    // Name="C"/></Player> sets Player2 to an AI with civ C and handicap 0.5.
                    System.Xml.XmlElement civElement = element.GetChild("Civ");
                    if (civElement != null)
                    {
                        string civName = civElement.GetAttrib("Name", string.Empty);
                        if (FUtil.Valid(civName))
                        {
                            if (playerRef == 1)
                            {
                                Player1Params = new FPlayerParams(playerType, civName, resHandicap);
                            }
                            else if (playerRef == 2)
                            {
                                Player2Params = new FPlayerParams(playerType, civName, resHandicap);
                            }
                            playerRef++;
                        }
                    }
                }
            }
        }
    }

    public FPlayerParams GetPlayerParams(string name)
    {
        switch(name)
        {
            case "Player1": return Player1Params;
            case "Player2": return Player2Params;
            default: return null;
        }
    }

    /// <summary>
    /// Both slots must be set before this or GetHumanParams is called, since each reads PlayerType
    /// without a null check; when both share the type, Player1 is returned.
    /// </summary>
    public FPlayerParams GetPlayerParams(FPlayer.Types type)
    {
        if (Player1Params.PlayerType == type)
        {
            return Player1Params;
        }
        else if (Player2Params.PlayerType == type)
        {
            return Player2Params;
        }
        return null;
    }

    public FPlayerParams GetHumanParams()
    {
        if (Player1Params.PlayerType == FPlayer.Types.Human)
        {
            return Player1Params;
        }
        else if (Player2Params.PlayerType == FPlayer.Types.Human)
        {
            return Player2Params;
        }
        return null;
    }

    public override string ToString()
    {
        // Unset slots are printed as Empty rather than read.
        string result = "Player 1 :\n";
        if (Player1Params == null)
        {
            result += "   Empty\n";
        }
        else
        {
            result += Player1Params.ToString();
        }
        result += "Player 2 :\n";
        if (Player2Params == null)
        {
            result += "   Empty\n";
        }
        else
        {
            result += Player2Params.ToString();
        }
        return result;
    }
}
