namespace Hex
{
    // The passability of a cell; FREE is the default, which a new cell publishes before its type is set.
    public enum EType
    {
        FREE = 0,
        NOT_PASS = 1,
    }

    public struct CellId
    {
        public int i;
        public int j;
    }
}
