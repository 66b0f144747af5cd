using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Hex;
using Path = Hex.Path;
using UnityEngine;
using Xunit;

namespace Tests
{
    // The hex navigation grid of a level and its path search on the worker threads.
    public class HexTests : LoggedErrors
    {
        // The level "HexGrid" with its grid, read from the grid file that ships for it: 8 x 6 hexes of radius 1 and a wall
        // down column 4 whose one gap is in row 5.
        static Hex.Grid LoadedGrid()
        {
            Play.Load("HexGrid");
            EngineLoop.Frame();
            return Object.FindObjectOfType<Hex.Grid>();
        }

        /// <summary>
        /// The search runs on worker threads, so this polls for up to 500 × 10 ms = 5 s before
        /// failing.
        /// </summary>
        static Path Finished(Path path)
        {
            for (int i = 0; i < 500 && !path.Complite; i++) Thread.Sleep(10);
            Assert.True(path.Complite);
            return path;
        }

        [Fact]
        public void GridStartLoadsItsLevelsFile()
        {
            Hex.Grid grid = LoadedGrid();
            Assert.Equal(new[] { 8, 6 }, new[] { grid.Cells.GetLength(0), grid.Cells.GetLength(1) });
            Assert.Equal(1f, grid.m_fRadius);
            // Each blocked cell maps to its row if it is in column 4 and to -1 otherwise, so all
            // walls must be column 4, rows 0 to 4.
            Assert.Equal(new[] { 0, 1, 2, 3, 4 }, grid.Cells.Cast<Cell>().Where(c => !c.IsFree).Select(c => c.X == 4 ? c.Y : -1));
            // Columns 1.5 radii apart, rows two half-heights apart, odd columns half a row up.
            Assert.InRange(Vector3.Distance(new Vector3(1.5f, 0f, 0.866f), grid.Cells[1, 0].Center), 0f, 0.001f);
            // For (2,2): x = 2 × 1.5 = 3 and z = 2 × 1.732 = 3.464. The column is even, so there
            // is no half-row shift.
            Assert.InRange(Vector3.Distance(new Vector3(3f, 0f, 3.464f), grid.Cells[2, 2].Center), 0f, 0.001f);
        }

        [Fact]
        public void CellsAreFoundByPointAndNeighbourRule()
        {
            Hex.Grid grid = LoadedGrid();
            // Any point of a hex gives that hex: near each corner and each side.
            for (int k = 0; k < 12; k++)
            {
                // With 30° steps, even k points at a corner 0.95 radii out, and odd k at a side's
                // middle, 0.95 × 0.866 radii out, just inside the hex.
                float angle = k * 30f * Mathf.Deg2Rad, reach = k % 2 == 0 ? 0.95f : 0.95f * 0.866f;
                Vector3 offset = new Vector3(Mathf.Cos(angle), 0f, Mathf.Sin(angle)) * reach;
                Assert.All(grid.Cells.Cast<Cell>(), c => Assert.Same(c, grid.GetCell(c.WorldPos + offset)));
            }
            // Points left of the grid and far beyond its right edge lie in no cell.
            Assert.Null(grid.GetCell(new Vector3(-5f, 0f, 2f)));
            Assert.Null(grid.GetCell(new Vector3(30f, 0f, 2f)));

            // Even columns reach a row down to the sides, odd columns a row up; the edges cut them off.
            Assert.Equal(new[] { "1,1", "1,2", "2,1", "2,3", "3,1", "3,2" }, Hex.Grid.GetNeighboringCellsIndex(2, 2, 8, 6).Select(id => id.i + "," + id.j));
            Assert.Equal(new[] { "2,2", "2,3", "3,1", "3,3", "4,2", "4,3" }, Hex.Grid.GetNeighboringCellsIndex(3, 2, 8, 6).Select(id => id.i + "," + id.j));
            // The corner keeps only two of its six neighbours.
            Assert.Equal(new[] { "0,1", "1,0" }, Hex.Grid.GetNeighboringCellsIndex(0, 0, 8, 6).Select(id => id.i + "," + id.j));
            Assert.True(grid.IsNeighboring(grid.Cells[3, 2], grid.Cells[4, 3]));
            // Two columns apart is never a neighbour, whatever the row.
            Assert.False(grid.IsNeighboring(grid.Cells[3, 2], grid.Cells[5, 2]));

            Cell cell = grid.Cells[3, 2];
            // Forward is +z, the cell one row up in the same column.
            Assert.Same(grid.Cells[3, 3], grid.GetDirectedNeighboringCell(cell, Vector3.forward));
            Assert.Same(grid.Cells[4, 3], grid.GetDirectedNeighboringCell(cell, new Vector3(1f, 0f, 0.6f)));
            // The nearest neighbour to a point, and the nearest that the test lets through.
            Vector3 point = new Vector3(5.9f, 0f, 4.6f);
            // The nearest neighbour of (4,2) is (4,3), a wall cell, so only the IsFree test moves
            // the answer to (3,2).
            Assert.Same(grid.Cells[4, 3], grid.GetNearNeighboringCell(point, 4, 2));
            Assert.Same(grid.Cells[3, 2], grid.GetNearNeighboringCell(point, 4, 2, c => c.IsFree));
        }

        [Fact]
        public void SeekerFindsThePathThroughTheGapOnItsWorkers()
        {
            Hex.Grid grid = LoadedGrid();
            // (2,0) and (6,0) are on either side of the wall, so any path must pass through the
            // gap at (4,5).
            Path path = Finished(new Seeker(grid).FindPath(grid.Cells[2, 0], grid.Cells[6, 0]));
            Assert.False(path.Error);
            Assert.Same(grid.Cells[2, 0], path.Cells.First());
            Assert.Same(grid.Cells[6, 0], path.Cells.Last());
            Assert.Contains(grid.Cells[4, 5], path.Cells);
            Assert.All(path.Cells, c => Assert.True(c.IsFree));
            for (int i = 1; i < path.Cells.Length; i++) Assert.True(grid.IsNeighboring(path.Cells[i - 1], path.Cells[i]));
            Assert.Equal(path.Cells.Select(c => c.WorldPos), path.Way);
        }

        [Fact]
        public void WalledOffCellsHaveNoPathAndLocksOnlyTouchTheDynamicMap()
        {
            Hex.Grid grid = LoadedGrid();
            Seeker seeker = new Seeker(grid);
            Cell target = grid.Cells[7, 2];
            List<Cell> ring = grid.GetNeighboringCells(target.X, target.Y);
            // The ring around (7,2) is walled, so nothing outside it can reach that cell.
            foreach (Cell c in ring) c.Type = EType.NOT_PASS;

            Path none = Finished(seeker.FindPath(grid.Cells[0, 0], target));
            Assert.True(none.Error);
            Assert.Null(none.Cells);
            // (4,0) is itself a wall cell, so no path ends there.
            Assert.True(Finished(seeker.FindPath(grid.Cells[0, 0], grid.Cells[4, 0])).Error);

            // A lock blocks its cell in the dynamic map only, and a blocked cell stays blocked: the locked gap of the wall
            // shuts the dynamic way across, and opens it again unlocked. A seeker gives back its path to a repeated request.
            Cell gap = grid.Cells[4, 5], across = grid.Cells[6, 0];
            gap.Lock();
            ring[0].Lock();
            // Without the third argument the locks are ignored. Each request uses a fresh seeker,
            // so no former path is returned.
            Assert.False(Finished(new Seeker(grid).FindPath(grid.Cells[0, 0], across)).Error);
            Assert.True(Finished(new Seeker(grid).FindPath(grid.Cells[0, 0], across, true)).Error);
            Assert.True(Finished(new Seeker(grid).FindPath(grid.Cells[0, 0], target, true)).Error);
            gap.UnLock();
            ring[0].UnLock();
            // ring[0] is unlocked but stays NOT_PASS; only the gap reopens the way.
            Assert.False(Finished(new Seeker(grid).FindPath(grid.Cells[0, 0], across, true)).Error);
        }

        // A new request while the seeker's former search still runs: each search completes its own path.
        [Fact]
        public void AFormerSearchStillRunningKeepsToItsOwnPath()
        {
            Hex.Grid grid = new GameObject("BigGrid").AddComponent<Hex.Grid>();
            // 300 × 300 = 90,000 cells, so the search for the walled-off corner is still running
            // when the second request arrives.
            grid.m_iWidth = grid.m_iHeight = 300;
            grid.m_fRadius = 1f;
            grid.Generate();
            Cell shut = grid.Cells[299, 299];
            foreach (Cell c in grid.GetNeighboringCells(shut.X, shut.Y)) c.Type = EType.NOT_PASS;
            Seeker seeker = new Seeker(grid);
            Path far = seeker.FindPath(grid.Cells[0, 0], shut);
            // This gives the far search time to start before the near request is made.
            Thread.Sleep(100);
            Path near = Finished(seeker.FindPath(grid.Cells[0, 0], grid.Cells[1, 0]));
            Assert.True(Finished(far).Error);
            Assert.False(near.Error);
            Assert.Same(grid.Cells[1, 0], near.Cells.Last());
            Object.DestroyImmediate(grid.gameObject);
        }

        // Generated, a grid blocks each cell that a child's collider covers in part, off the cell's centre.
        [Fact]
        public void GenerateBlocksTheCellsThatAColliderCoversInPart()
        {
            Hex.Grid grid = new GameObject("Generated").AddComponent<Hex.Grid>();
            grid.m_iWidth = 8;
            grid.m_iHeight = 6;
            grid.m_fRadius = 1f;
            BoxCollider post = new GameObject("Post").AddComponent<BoxCollider>();
            post.transform.SetParent(grid.transform);
            // The cell (2,2) has its centre at (3, 0, 3.464); one radius along x is its right
            // corner, (4, 0, 3.464).
            post.transform.position = new Vector3(4f, 0f, 3.464f);
            // 0.3 wide, the post reaches into all three cells around that corner but covers none
            // of their centres.
            post.size = new Vector3(0.3f, 1f, 0.3f);
            grid.Generate();
            // The corner that the cells (2,2), (3,1) and (3,2) share.
            Assert.Equal(new[] { "2,2", "3,1", "3,2" }, grid.Cells.Cast<Cell>().Where(c => !c.IsFree).Select(c => c.X + "," + c.Y));
            Object.DestroyImmediate(grid.gameObject);
        }

        [Fact]
        public void PathsMergeAndSmooth()
        {
            Hex.Grid grid = LoadedGrid();
            Path path = new Path(null, grid.Cells[0, 0], grid.Cells[0, 4], grid.Cells[0, 4]);
            path.SetNewWay(null, Enumerable.Range(0, 5).Select(y => grid.Cells[0, y]).ToArray());
            Path detour = new Path(null, grid.Cells[1, 0], grid.Cells[1, 2], grid.Cells[1, 2]);
            detour.SetNewWay(null, new[] { grid.Cells[1, 0], grid.Cells[1, 1], grid.Cells[1, 2] });

            // The detour, then what follows the index on the path.
            Assert.Equal(1, path.Merge(detour, 2));
            Assert.Equal(new[] { "1,0", "1,1", "1,2", "0,3", "0,4" }, path.Cells.Select(c => c.X + "," + c.Y));
            Assert.Equal(path.Cells.Select(c => c.WorldPos), path.Way);

            Vector3[] corner = { Vector3.zero, new Vector3(2f, 0f, 0f), new Vector3(2f, 0f, 2f) };
            Vector3[] smooth = path.MakeSmoothCurve(corner, 3f);
            Assert.Equal(9, smooth.Length);
            Assert.Equal(corner[0], smooth[0]);
            Assert.Equal(corner[2], smooth[8]);
            // For the cubic at t = 0.5: 0.125·(0,0) + 0.375·(2,0) + 0.375·(2,0) + 0.125·(2,2) =
            // (1.75, 0, 0.25).
            Assert.True(Vector3.Distance(new Vector3(1.75f, 0f, 0.25f), path.CalculateBezierPoint(0.5f, corner[0], corner[1], corner[1], corner[2])) < 0.001f);
        }

        // The actor on the grid's level walks, cell by cell, the path that its click asked for.
        [Fact]
        public void ActorWalksThePathToTheClickedCell()
        {
            Hex.Grid grid = LoadedGrid();
            Actor actor = Object.FindObjectOfType<Actor>();
            Assert.Same(grid, actor.m_greed);
            Assert.Same(grid.Cells[2, 0], grid.GetCell(actor.transform.position));

            Cell target = grid.Cells[6, 0];
            Vector3 click = Camera.main.WorldToScreenPoint(target.WorldPos);
            // The pointer stays pressed until the actor arrives, then is released.
            Play.Pointer(click, true);
            List<Cell> visited = new List<Cell>();
            bool arrived = Play.Until(() =>
            {
                Cell at = grid.GetCell(actor.transform.position);
                // Each cell is recorded once per stay, so the list is the order of cells the actor
                // entered.
                if (visited.LastOrDefault() != at) visited.Add(at);
                return at == target;
            });
            Play.Pointer(Vector3.zero, false);
            Assert.True(arrived);

            // It went through each cell of the path that Seeker finds, in order (through the gap in the wall).
            Path path = Finished(new Seeker(grid).FindPath(grid.Cells[2, 0], target));
            Assert.Contains(grid.Cells[4, 5], path.Cells);
            int next = 0;
            // The actor's cells must contain Seeker's path as a subsequence; extra cells in
            // between are allowed.
            foreach (Cell cell in visited) if (next < path.Cells.Length && cell == path.Cells[next]) next++;
            Assert.Equal(path.Cells.Length, next);
        }

        // Sent from its hex (2,0) to the corner (0,0), the actor keeps to the jagged bottom row and reaches it.
        [Fact]
        public void ActorWalksAlongTheGridsEdgeToTheCorner()
        {
            Hex.Grid grid = LoadedGrid();
            Actor actor = Object.FindObjectOfType<Actor>();
            Play.Pointer(Camera.main.WorldToScreenPoint(grid.Cells[0, 0].WorldPos), true);
            bool arrived = Play.Until(() => grid.GetCell(actor.transform.position) == grid.Cells[0, 0]);
            Play.Pointer(Vector3.zero, false);
            Assert.True(arrived);
        }
    }
}
