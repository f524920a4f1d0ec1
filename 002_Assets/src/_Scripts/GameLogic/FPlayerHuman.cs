/*
 * Fixes the human player's permissions and supplies card XP and cost: a map set by SetCardLevels
 * wins, otherwise values come from FApp.PlayerData, and the base class is the last fallback.
 */
using System.Collections.Generic;

//===============================================================================
// The player at this device: may always attack, train and build; card levels
// come from the player's saved cards unless set.
//===============================================================================
public class FPlayerHuman : FPlayer
{
	protected Dictionary<string, int> mCardLevels;

	public FPlayerHuman()
	{
	}

	public override void Initialize()
	{
		// Type is set before base initialization so that step already sees a human player.
		Type = Types.Human;
		base.Initialize();
	}

	public override bool AllowAttack
	{
		get { return true; }
		// Assignments are ignored, so the value stays true.
		set {}
	}

	public override bool AllowTrain
	{
		get { return true; }
		set {}
	}

	public override bool AllowBuild
	{
		get { return true; }
		set {}
	}

	public override Dictionary<string, int> GetCardLevels()
	{
		if( mCardLevels != null )
		{
			return mCardLevels;
		}

		// Without an explicit map, a new dictionary holding the XP of each unlocked card is built
		// on every call; with no player data it is empty.
		Dictionary<string, int> levels = new Dictionary<string, int>();
		if( FApp.PlayerData != null && FApp.PlayerData.CardsUnlocked != null )
		{
			foreach( string cardName in FApp.PlayerData.CardsUnlocked.Keys )
			{
				levels[cardName] = FApp.PlayerData.GetCardXP(cardName);
			}
		}
		return levels;
	}

	// the human picks cards in the pregame: every slot starts empty
	public override void ChooseCards(FCampaignLevel level, bool apply = true, FRandom random = null)
	{
		mEquippedCards.Clear();
		for( int i = 0; i < FPlayerData.DefaultNumberOfCardSlots; i++ )
		{
			mEquippedCards[i] = null;
		}
		if( apply )
		{
			ApplyEquippedCards();
		}
	}

	public override void SetCardLevels(Dictionary<string, int> levels)
	{
		mCardLevels = levels;
	}

	public override int GetCardXP(string cardName)
	{
		int xp;
		// A null name, or a card absent from the explicit map, falls through to player data.
		if( mCardLevels != null && cardName != null && mCardLevels.TryGetValue(cardName, out xp) )
		{
			return xp;
		}
		if( FApp.PlayerData == null )
		{
			return base.GetCardXP(cardName);
		}
		return FApp.PlayerData.GetCardXP(cardName);
	}

	public override int GetCardCost(string cardName)
	{
		FCard card = FApp.CardManager.GetCard(cardName);
		if( card == null )
		{
			return base.GetCardCost(cardName);
		}
		// Cost follows the XP chosen above, so an explicit map also changes the cost.
		return card.GetCostForXP(GetCardXP(cardName));
	}
}
