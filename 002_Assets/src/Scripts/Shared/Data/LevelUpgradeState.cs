/*
 * Upgrade stage: none, under construction or building, in that order.
 */
namespace Valleza.Shared.Data {
    public enum LevelUpgradeState {
        None,
        UnderConstruction,
        Building
    }
}
