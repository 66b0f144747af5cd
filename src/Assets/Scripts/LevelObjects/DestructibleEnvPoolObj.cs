/*
 * Groups destructible environment objects into a grid of cells and, every 0.1 seconds, switches
 * off the objects in cells far from the local player and switches on those near it. Add puts an
 * object into the cell under its x and z position and stores that cell's coordinates on the
 * object, so Remove can find the same cell later. The coroutine in Start repeatedly calls
 * UpdateCells, which measures each cell's distance in cells from the player's cell.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Core;

namespace LevelObjects
{
    /// <summary>
    /// Выключает ненужные обьекты
    /// </summary>
    public class DestructibleEnvPoolObj : MonoBehaviour
    {
        /// <summary>
        /// Side of one cell in world units. The position is cast to int before the integer
        /// division, so x = 37.9 gives 37 / 10 = cell 3.
        /// </summary>
        static readonly int iCellSize = 10;
        /// <summary>
        /// A cell stays on only while its distance from the player's cell is below 8 on both axes,
        /// so a span of 15 cells (offsets −7 to +7) is kept on each axis.
        /// </summary>
        static readonly int iCameraSize = 8;

        protected class Cell
        {
            public int x;
            public int y;

            public List<DestructibleEnv> m_arObjects;
            public bool m_bIsActive;
        }

        /// <summary>
        /// Cells are created on demand by Add. Indices run from 0 to 99 on each axis, which covers
        /// positions from 0 up to just under 1000.
        /// </summary>
        Cell[,] m_arAllDestructible = new Cell[100, 100];

        /// <summary>
        /// Cells that have received at least one object. The m_bIsActive flag keeps each cell from
        /// being listed twice.
        /// </summary>
        List<Cell> m_arActiveCells = new List<Cell>() ;
        /// <summary>
        /// Cells enabled by the previous update. They are checked first so that cells the player
        /// has moved away from get switched off.
        /// </summary>
        List<Cell> m_arCurrFrameActiveCells = new List<Cell>();

        public void Add(DestructibleEnv env)
        {
            int x = (int)env.transform.position.x / iCellSize;
            int y = (int)env.transform.position.z / iCellSize;

            Cell cell;
            if (m_arAllDestructible[x, y] == null)
            {
                cell = new Cell();
                m_arAllDestructible[x, y] = cell;
                cell.x = x;
                cell.y = y;
            }
            else
            {
                cell = m_arAllDestructible[x, y];
            }

            if (cell.m_arObjects == null)
            {
                cell.m_arObjects = new List<DestructibleEnv>();
            }

            // Several objects can share a cell, so the flag stops the cell from being added to
            // m_arActiveCells again.
            if (cell.m_bIsActive == false)
            {
                m_arActiveCells.Add(cell);
                cell.m_bIsActive = true;   
            }

            m_arAllDestructible[x, y].m_arObjects.Add(env);
            // Remove relies on these stored coordinates instead of recomputing them from a
            // position that may since have changed.
            env.SetCellPos(x, y);
        }

        public void Remove(DestructibleEnv env)
        {
            try
            {
                // Remove only takes the object out of its cell's list. Any exception is logged in
                // the editor and ignored elsewhere.
                m_arAllDestructible[env.CellPosX, env.CellPosY].m_arObjects.Remove(env);
            }
            catch (Exception e)
            {
                if (Application.isEditor)
                {
                    Debug.Log(e.ToString());
                }
            }
        }

        IEnumerator Start()
        {
            while (true)
            {
                // The first update runs only after the first 0.1 second wait.
                yield return new WaitForSeconds(0.1f);
                UpdateCells();
            }
        }

        void UpdateCells()
        {
            // Until the rules and a local player exist, no cell changes state.
            if (Game.Instance.Rules == null)
            {
                return;
            }

            if (Game.Instance.Rules.LocalPlayer == null)
            {
                return;
            }

            Vector3 vPlayerPos = Game.Instance.Rules.LocalPlayer.transform.position;
            int pX = (int)vPlayerPos.x / iCellSize;
            int pY = (int)vPlayerPos.z / iCellSize;

            // For example, with the player in cell (5,5), cell (13,5) has deltaX 8 and is switched
            // off.
            foreach (Cell c in m_arCurrFrameActiveCells)
            {
                int deltaX = c.x - pX;
                int deltaY = c.y - pY;

                deltaX = (deltaX > 0) ? deltaX : -deltaX;
                deltaY = (deltaY > 0) ? deltaY : -deltaY;

                if (deltaX >= iCameraSize || deltaY >= iCameraSize)
                {
                    EnabledCell(c, false);
                }
            }

            // The list is rebuilt below. Every cell still in range is enabled again and re-added
            // on each tick.
            m_arCurrFrameActiveCells.Clear();

            foreach (Cell c in m_arActiveCells)
            {
                int deltaX = c.x - pX;
                int deltaY = c.y - pY;

                deltaX = (deltaX > 0) ? deltaX : -deltaX;
                deltaY = (deltaY > 0) ? deltaY : -deltaY;

                // For example, with the player in cell (5,5), cell (12,1) has deltaX 7 and deltaY
                // 4, so it is enabled.
                if (deltaX < iCameraSize && deltaY < iCameraSize)
                {
                    EnabledCell(c, true);
                    m_arCurrFrameActiveCells.Add(c);
                }
            }
        }

        /// <summary>
        /// Toggles the whole GameObject of every object listed in the cell.
        /// </summary>
        void EnabledCell(Cell cell, bool bEnable)
        {
            foreach (DestructibleEnv env in cell.m_arObjects)
            {
                env.gameObject.SetActive(bEnable);
            }
        }
    }
}
