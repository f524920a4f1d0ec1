/*
 * Fills an analytics record with a map node's key, the player's progress on that level when the
 * player data has it, and the battleground placement's GUID when a placement is given.
 */
namespace Valleza.Analytics.Objects
{
    using Valleza.Server.Data;
    using ValviLix.Analytics;

    public class NodeStateObject
    {
        public void SetData(string alternateKey, FBattlegroundPlacement placement, IAnalyticsRecord analyticsRecord)
        {
            analyticsRecord.Add("node_name", alternateKey);
            // When FUtil.Valid rejects the key, or the lookup finds no level info, the four node_
            // fields are left out but node_name is still added.
            FLevelInfo levelInfo = FUtil.Valid(alternateKey) ? FApp.PlayerData.GetLevelInfo(alternateKey, false) : null;
            if (levelInfo != null)
            {
                analyticsRecord.Add("node_state", levelInfo.State.ToString());
                analyticsRecord.Add("node_level", levelInfo.EffectiveLevel);
                analyticsRecord.Add("node_attempts", levelInfo.Attempts);
                analyticsRecord.Add("node_wins", levelInfo.Wins);
            }

            if (placement != null)
            {
                analyticsRecord.Add("placement_guid", placement.GUID);
            }
        }
    }
}
