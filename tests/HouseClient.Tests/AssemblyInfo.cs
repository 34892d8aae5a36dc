using Xunit;

// The program keeps its signed-in user and data folders in static state (HouseGlobal, CityManager),
// so test classes run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
