/*
 * Empty base class for the terrain generators; holds no state.
 */
using SollaRio;

namespace Discovery.TerrainGenerators
{
    public class TerrainGenBase
    {
        public TerrainGenBase()
        {

        }
    }
}
