/*
 * Generic holders for two or three values, with public mutable fields set by their constructors.
 */
namespace SollaRio.Container
{


    public class Touple<A, B>
    {
        public A mA;
        public B mB;

        public Touple(A a, B b)
        {
            mA = a;
            mB = b;
        }
    }

    public class Triple<A, B, C>
    {
        public A mA;
        public B mB;
        public C mC;

        public Triple(A a, B b, C c)
        {
            mA = a;
            mB = b;
            mC = c;
        }
    }
}
