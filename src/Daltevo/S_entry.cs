/*
 * Pairs an unsigned index with a double value, both set by the constructor.
 */
namespace Daltevo

{
    public struct S_entry

    {

        public uint index;

        public double value;



        public S_entry(uint _i, double _v)

        {

            index = _i;

            value = _v;

        }

    }

}
