/*
 * Records which building an event concerns. A placement with a defense name supplies the name and
 * its XP as the level; otherwise the player's level info found by alternateKey supplies the type
 * and level.
 */
namespace Valleza.Analytics.Objects
{
    using Valleza.Server.Data;
    using ValviLix.Analytics;

    public class BuildingObject
    {
        public string BuildingName { get; private set; }

        public void SetData(string alternateKey, FBattlegroundPlacement placement, int currentCapacity, IAnalyticsRecord analyticsRecord)
        {
            // Reset first, so a reused object does not keep the previous building's name.
            this.BuildingName = string.Empty;
            if (placement != null && FUtil.Valid(placement.DefenseName))
            {
                this.BuildingName = placement.DefenseName;
                analyticsRecord.Add("building_level", placement.XP);
            }
            else
            {
                FLevelInfo levelInfo = FUtil.Valid(alternateKey) ? FApp.PlayerData.GetLevelInfo(alternateKey, false) : null;
                if (levelInfo != null)
                {
                    this.BuildingName = levelInfo.AggregateBuildableType ?? string.Empty;
                    analyticsRecord.Add("building_level", levelInfo.BuildableLevel);
                }
            }

            // Always added, unlike building_level: with no placement and an unknown key the record
            // gets an empty name and no level.
            analyticsRecord.Add("building_name", this.BuildingName);
            analyticsRecord.Add("current_capacity", currentCapacity);
        }
    }
}
