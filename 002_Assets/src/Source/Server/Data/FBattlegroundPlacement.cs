/*
 * Client-side record of one thing placed on a battleground: a hero, a defense, or a fixed item
 * from the starting map. It converts to and from the server's BattlegroundPlacement and looks up
 * its defense definition by name on demand. It also derives from LastUpgradeTime whether the
 * defense is still being built.
 */
using System;
using Valleza.Shared.Data;

namespace Valleza.Server.Data
{
    public class FBattlegroundPlacement
    {
        public FBattlegroundPlacement()
        {
        }

        /// <summary>
        /// Takes name, XP and position from the hero card; hero must be non-null, and no GUID is
        /// assigned.
        /// </summary>
        public FBattlegroundPlacement(string heroName, FPlayerCard hero)
        {
            HeroName = heroName;
            XP = hero.XP;
            X = hero.BattlegroundX;
            Z = hero.BattlegroundZ;
        }

        public FBattlegroundPlacement(FStartingMapItem item)
        {
            // A starting-map item gets a fresh GUID each time a placement is built from it, and
            // its defense level becomes XP.
            GUID = Guid.NewGuid().ToString();
            DefenseName = item.Defense != null ? item.Defense.Name : null;
            TriggerName = item.TriggerName;
            X = item.X;
            Z = item.Z;
            XP = item.DefenseLevel;
            isStartingMapItem = true;
        }

        /// <summary>
        /// Copies the same fields that ToServerFormat writes, so a round trip keeps the GUID,
        /// names, position and LastUpgradeTime. XP, Confirmed and Squad keep their defaults.
        /// </summary>
        public FBattlegroundPlacement(BattlegroundPlacement placement)
        {
            GUID = placement.GUID;
            DefenseName = placement.DefenseName;
            HeroName = placement.HeroName;
            TriggerName = placement.TriggerName;
            X = placement.X;
            Z = placement.Z;
            LastUpgradeTime = placement.LastUpgradeTime;
        }

        public string GUID { get; set; }
        public string DefenseName { get; set; }
        public string HeroName { get; set; }
        public string TriggerName { get; set; }
        public int X { get; protected set; }
        public int Z { get; protected set; }
        public int XP { get; set; }
        public DateTime LastUpgradeTime { get; set; }
        public bool Confirmed { get; set; }
        public bool isStartingMapItem { get; set; }
        public FSquad Squad { get; set; }

        public FDefense Defense
        {
            // Looked up on each access; gives null when the name fails FUtil.Valid or no defense
            // manager exists.
            get
            {
                FDefense defense = null;
                if (FUtil.Valid(DefenseName) && FApp.DefenseManager != null)
                {
                    FApp.DefenseManager.GetDefense(DefenseName, out defense);
                }
                return defense;
            }
        }

        public bool IsMovable
        {
            get { return !isStartingMapItem; }
        }

        public bool IsUnderConstruction
        {
            get
            {
                FDefense defense = Defense;
                int buildSeconds;
                // True while fewer seconds than the build time for the current XP have passed
                // since LastUpgradeTime. With a 60 second build, an upgrade 30 seconds ago gives
                // true and one 90 seconds ago gives false. If GetBuildTime returns false, the
                // placement counts as built.
                return defense != null && defense.GetBuildTime(XP, out buildSeconds) &&
                    (FApp.UtcNow - LastUpgradeTime).TotalSeconds < buildSeconds;
            }
        }

        public void SetPosition(int x, int z)
        {
            X = x;
            Z = z;
        }

        public BattlegroundPlacement ToServerFormat()
        {
            BattlegroundPlacement placement = new BattlegroundPlacement();
            placement.GUID = GUID;
            placement.DefenseName = DefenseName;
            placement.HeroName = HeroName;
            placement.TriggerName = TriggerName;
            placement.X = X;
            placement.Z = Z;
            placement.LastUpgradeTime = LastUpgradeTime;
            return placement;
        }
    }
}
