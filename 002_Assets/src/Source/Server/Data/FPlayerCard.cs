/*
 * Data for one owned card and one tower slot. FPlayerCard holds a card's XP and battleground
 * placement and orders by XP; FTower stores a hero card and slot time and raises TowerEntryChanged
 * on every assignment.
 */
using System;
using Valleza.Shared.Data;

namespace Valleza.Server.Data
{
    public class FPlayerCard : IComparable<FPlayerCard>, IComparable
    {
        public FPlayerCard()
        {
        }

        public FPlayerCard(FCard card)
        {
            XP = 0;
        }

        public FPlayerCard(Player.Card card)
        {
            XP = card.XP;
            BattlegroundDeployment = card.BattlegroundDeployment;
            BattlegroundX = card.BattlegroundX;
            BattlegroundZ = card.BattlegroundZ;
        }

        public int XP { get; set; }
        public string BattlegroundDeployment { get; set; }
        public int BattlegroundX { get; set; }
        public int BattlegroundZ { get; set; }

        public int CompareTo(FPlayerCard other)
        {
            // Orders by XP ascending; any card compares greater than null, so nulls sort first.
            return other == null ? 1 : XP.CompareTo(other.XP);
        }

        public int CompareTo(object other)
        {
            // An object that is not an FPlayerCard becomes null through as, so it compares as 1,
            // like null.
            return CompareTo(other as FPlayerCard);
        }

        public override string ToString()
        {
            return XP.ToString();
        }
    }

    public class FTower
    {
        protected string mHeroCard;
        protected DateTime mSlotTime;

        public event Action<FTower> TowerEntryChanged;

        public string HeroCard
        {
            get { return mHeroCard; }
            set
            {
                // The event fires on every set, even when the value is unchanged, and handlers
                // receive the tower itself.
                mHeroCard = value;
                NotifyChanged();
            }
        }

        public DateTime SlotTime
        {
            get { return mSlotTime; }
            set
            {
                mSlotTime = value;
                NotifyChanged();
            }
        }

        protected void NotifyChanged()
        {
            if (TowerEntryChanged != null)
            {
                TowerEntryChanged(this);
            }
        }
    }
}
