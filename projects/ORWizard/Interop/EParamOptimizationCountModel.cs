// Declaration from the platform core's GA type library (OptimizationAlgoritms, typelib DF81B932-...): how the population
// size passed to SetPopulationSize is used.
namespace OptimizationAlgoritms.interop
{
    public enum EParamOptimizationCountModel
    {
        POCM_NotUsed = 0,
        POCM_CustomPopulationAndOffspringSize = 1
    }
}
