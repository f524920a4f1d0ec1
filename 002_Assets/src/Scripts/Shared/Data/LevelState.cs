/*
 * Level states as held in shared data; ToPlayerData maps each one to the client enum.
 */
namespace Valleza.PlayFab {
    public enum LevelState {
        Locked,
        Unlocked,
        Owned,
        Occupied
    }
}
