/*
 * Lists map data set kinds with explicit values: Tcc is 0 and Test is 3.
 */
namespace WELNEVEL.NAVIS.Plugins.MapCatalogPlugin
{
    public enum MapDataSetType
    {
        Tcc = 0, Test = 3
    }
}
