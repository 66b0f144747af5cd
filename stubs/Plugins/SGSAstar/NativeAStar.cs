// Stand-in for SGSAstar's NativeAStar (stubs/Plugins): a real A* search over a GridMap of flat-topped hexes in "odd-q"
// layout (odd columns shifted half a row towards higher j), with the neighbours of Hex.Grid.GetNeighboringCellsIndex,
// a step cost of 1 and the hex distance as heuristic. i is the column (x), j the row (y).
using System;
using System.Collections.Generic;

namespace SGSAstar
{
    public static class NativeAStar
    {
        public struct SNodeIndex
        {
            public int i;
            public int j;

            public SNodeIndex(int i, int j)
            {
                this.i = i;
                this.j = j;
            }
        }

        // Same neighbours, in the same order, as Hex.Grid.GetNeighboringCellsIndex.
        static readonly int[] s_evenColumn = { -1, -1, -1, 0, 0, -1, 0, 1, 1, -1, 1, 0 };
        static readonly int[] s_oddColumn = { -1, 0, -1, 1, 0, -1, 0, 1, 1, 0, 1, 1 };

        // The path from start to goal, both included (just start when they are the same cell), or null when the goal is
        // outside the map, not passable or cannot be reached. The start cell itself need not be passable.
        public static SNodeIndex[] FindPath(SNodeIndex start, SNodeIndex goal, GridMap map)
        {
            if (map == null || !map.Contains(start.i, start.j) || !map.Contains(goal.i, goal.j) || !map.IsPassable(goal.i, goal.j))
            {
                return null;
            }

            int width = map.Width;
            int count = width * map.Height;
            int startIndex = start.j * width + start.i;
            int goalIndex = goal.j * width + goal.i;
            int[] cost = new int[count];
            int[] parent = new int[count];
            bool[] closed = new bool[count];
            Array.Fill(cost, int.MaxValue);
            cost[startIndex] = 0;
            parent[startIndex] = -1;

            // Ordered by f = g + h, then by the larger g, so ties go deeper towards the goal.
            PriorityQueue<int, long> open = new PriorityQueue<int, long>();
            open.Enqueue(startIndex, (long)Distance(start.i, start.j, goal.i, goal.j) << 32);
            while (open.Count > 0)
            {
                int current = open.Dequeue();
                if (closed[current])
                {
                    continue;
                }
                if (current == goalIndex)
                {
                    return BuildPath(parent, goalIndex, width);
                }
                closed[current] = true;

                int x = current % width;
                int y = current / width;
                int[] offsets = x % 2 == 1 ? s_oddColumn : s_evenColumn;
                int g = cost[current] + 1;
                for (int k = 0; k < offsets.Length; k += 2)
                {
                    int nx = x + offsets[k];
                    int ny = y + offsets[k + 1];
                    if (!map.Contains(nx, ny))
                    {
                        continue;
                    }
                    int next = ny * width + nx;
                    if (closed[next] || g >= cost[next] || !map.IsPassable(nx, ny))
                    {
                        continue;
                    }
                    cost[next] = g;
                    parent[next] = current;
                    open.Enqueue(next, ((long)(g + Distance(nx, ny, goal.i, goal.j)) << 32) - g);
                }
            }
            return null;
        }

        static SNodeIndex[] BuildPath(int[] parent, int goalIndex, int width)
        {
            List<SNodeIndex> path = new List<SNodeIndex>();
            for (int n = goalIndex; n != -1; n = parent[n])
            {
                path.Add(new SNodeIndex(n % width, n / width));
            }
            path.Reverse();
            return path.ToArray();
        }

        // Hex distance: offset (odd-q) to axial coordinates, then the cube distance.
        static int Distance(int x0, int y0, int x1, int y1)
        {
            int dq = x1 - x0;
            int dr = (y1 - (x1 - (x1 & 1)) / 2) - (y0 - (x0 - (x0 & 1)) / 2);
            return (Math.Abs(dq) + Math.Abs(dr) + Math.Abs(dq + dr)) / 2;
        }
    }
}
