// Stand-in for SGSAstar's GridMap (stubs/Plugins): which cells of a width x height hex grid are passable. Written from the
// main thread while path-finding threads read it: each cell is read and written whole, with volatile access.
using System;
using System.Threading;

namespace SGSAstar
{
    public class GridMap
    {
        readonly bool[] m_passable;

        public GridMap(int width, int height)
        {
            if (width < 0 || height < 0)
            {
                throw new ArgumentOutOfRangeException(width < 0 ? nameof(width) : nameof(height));
            }
            Width = width;
            Height = height;
            m_passable = new bool[width * height];
        }

        internal int Width { get; }
        internal int Height { get; }

        internal bool Contains(int x, int y) { return x >= 0 && y >= 0 && x < Width && y < Height; }

        internal bool IsPassable(int x, int y) { return Volatile.Read(ref m_passable[y * Width + x]); }

        public void SetState(int x, int y, bool passable)
        {
            if (!Contains(x, y))
            {
                throw new ArgumentOutOfRangeException("(" + x + ", " + y + ") is outside the " + Width + "x" + Height + " map");
            }
            Volatile.Write(ref m_passable[y * Width + x], passable);
        }
    }
}
