/*
 * Records hero_name, hero_rarity and hero_xp either from a card, with XP looked up in player data,
 * or from a battleground placement, whose own XP is used.
 */
namespace Valleza.Analytics.Objects
{
    using Valleza.Server.Data;
    using ValviLix.Analytics;

    public class HeroStateObject
    {
        public void SetData(FCard hero, IAnalyticsRecord analyticsRecord)
        {
            // hero must not be null; its name is also the key for the XP lookup.
            analyticsRecord.Add("hero_name", hero.Name);
            analyticsRecord.Add("hero_rarity", hero.Rarity.ToString());
            analyticsRecord.Add("hero_xp", FApp.PlayerData.GetCardXP(hero.Name));
        }

        public void SetData(FBattlegroundPlacement placement, IAnalyticsRecord analyticsRecord)
        {
            // The hero name is preferred, with the defense name as a fallback, e.g. a placement
            // with only a defense name is recorded under that name.
            string name = FUtil.Valid(placement.HeroName) ? placement.HeroName : placement.DefenseName;
            FCard card = FUtil.Valid(name) ? FApp.CardManager.GetCard(name) : null;
            analyticsRecord.Add("hero_name", name);
            // Rarity is left empty when no card matches the name.
            analyticsRecord.Add("hero_rarity", card != null ? card.Rarity.ToString() : string.Empty);
            analyticsRecord.Add("hero_xp", placement.XP);
        }
    }
}
