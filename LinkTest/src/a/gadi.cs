/*
 * Pair of ints; gadl stores each code length in becu.
 */
namespace a
{
    internal struct gadi
    {
        public int bect, becu;
    }
}
