/*
 * Stores seven plain public integers, a position x, y, z, a material value and three additional
 * values, each copied unchanged from the constructor arguments.
 */
using SollaRio;

namespace Discovery
{
    class DeferredCreation
    {
        public int x;
        public int y;
        public int z;
        public int material;
        public int additional1;
        public int additional2;
        public int additional3;
        public DeferredCreation(int x_, int y_, int z_, int material_, int additional1_, int additional2_, int additional3_)
        {
            x = x_;
            y = y_;
            z = z_;
            material = material_;
            additional1 = additional1_;
            additional2 = additional2_;
            additional3 = additional3_;
        }
    }
}
