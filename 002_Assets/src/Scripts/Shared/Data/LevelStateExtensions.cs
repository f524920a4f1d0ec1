/*
 * Extension methods that translate the shared level state and upgrade state into FLevelInfo's
 * enums, case by matching case.
 */
using Valleza.PlayFab;

namespace Valleza.Shared.Data {
    public static class LevelStateExtensions {
        public static FLevelInfo.LevelStates ToPlayerData(this LevelState state) {
            switch (state) {
                case LevelState.Unlocked: return FLevelInfo.LevelStates.Unlocked;
                case LevelState.Owned: return FLevelInfo.LevelStates.Owned;
                case LevelState.Occupied: return FLevelInfo.LevelStates.Occupied;
                // Locked also catches any value outside the named members, such as an integer cast
                // to LevelState.
                default: return FLevelInfo.LevelStates.Locked;
            }
        }

        public static FLevelInfo.LevelUpgradeState ToPlayerData(this LevelUpgradeState state) {
            switch (state) {
                case LevelUpgradeState.UnderConstruction: return FLevelInfo.LevelUpgradeState.UnderConstruction;
                case LevelUpgradeState.Building: return FLevelInfo.LevelUpgradeState.Building;
                // Any other upgrade state, including an out-of-range value, maps to None.
                default: return FLevelInfo.LevelUpgradeState.None;
            }
        }
    }
}
