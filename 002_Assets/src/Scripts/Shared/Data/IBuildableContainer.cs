/*
 * Read-only view of a buildable's type, level and construction or building flags.
 */
namespace Valleza.Shared.Data {
    public interface IBuildableContainer {
        string AggregateBuildableType { get; }
        int BuildableLevel { get; }
        bool IsUnderConstruction { get; }
        bool IsBuilding { get; }
    }
}
