/*
 * Holds a width-by-height grid of tile Transforms, plus a separate list of environment objects,
 * and provides editing operations for both. Cells are stored in m_arCells in row-major order, each
 * cellSize world units square, and world positions map to cells by dividing x and z by cellSize.
 * Placing, replacing or rotating a tile triggers OnUpdateTile, which asks the TileBrush of that
 * tile and of its eight neighbours to refresh, recursing wherever a brush reports a change.
 * Environment objects are matched by distance from a point and are created or destroyed
 * immediately, and Start removes tiles that have nothing visible or solid.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using World;

[RequireComponent(typeof(BoxCollider))]
public class Map : MonoBehaviour
{
    public int width = 0;
    public int height = 0;

    /// <summary>
    /// Side length of a square cell in world units; used both to find cells from positions and to
    /// centre tiles in them.
    /// </summary>
    public readonly float cellSize = 10.0f;

    public MapAsset asset;

    /// <summary>
    /// Row-major grid: cell (x, y) is stored at y*width + x, so the array needs width*height
    /// entries.
    /// </summary>
    public Transform[] m_arCells;

    /// <summary>
    /// Entries may be null, and every loop over this list skips them.
    /// </summary>
    public List<Transform> m_arEnv;

    public Material m_sharedMaterial;
    public string m_name;
    public bool UndoEnable
    {
        get { return false; }
    }

    /// <summary>
    /// Returns the objects strictly closer than fRadiuse to vPos, measured as 3D distance.
    /// </summary>
    public List<Transform> GetEnvObjects(Vector3 vPos, float fRadiuse)
    {
        List<Transform> res = new List<Transform>();

        foreach (Transform obj in m_arEnv)
        {
            if (obj == null) continue;
            if (Vector3.Distance(obj.position, vPos) < fRadiuse)
            {
                res.Add(obj);
            }
        }
        return res;
    }

    public void RotateEnvObj(Vector3 vPos, Transform pref)
    {
        foreach (Transform obj in m_arEnv)
        {
            if (obj == null) continue;
            // Objects within one unit count as being at vPos; each of them turns 90 degrees about
            // Y.
            if (Vector3.Distance(obj.position, vPos) < 1.0f)
            {
                obj.rotation = obj.rotation * Quaternion.Euler(0, 90, 0);
            }
        }
    }

    public void EnableEnv(bool bEnable)
    {
        foreach (Transform obj in m_arEnv)
        {
            if (obj == null) continue;
            obj.gameObject.SetActive(bEnable);
        }
    }

    /// <summary>
    /// Activates each object with probability fFill: a draw above fFill hides the object, so 1
    /// shows all of them and 0 hides nearly all.
    /// </summary>
    public void FillEnv(float fFill)
    {
        foreach (Transform obj in m_arEnv)
        {
            if (obj == null) continue;
            if (UnityEngine.Random.Range(0.0f, 1.0f) > fFill)
            {
                obj.gameObject.SetActive(false);
            }
            else
            {
                obj.gameObject.SetActive(true);
            }

        }
    }

    public void RemoveEnvObj(Vector3 vPos, Transform pref, float fBrushSize = 1.0f)
    {
        // Matches are collected first because removing from m_arEnv while enumerating it would
        // throw.
        List<Transform> delObjs = new List<Transform>();
        foreach (Transform obj in m_arEnv)
        {
            if (obj == null) continue;
            if (Vector3.Distance(obj.position, vPos) < fBrushSize)
            {
                delObjs.Add(obj);
            }
        }
        foreach (Transform delObj in delObjs)
        {
            DestroyImmediate(delObj.gameObject);
            m_arEnv.Remove(delObj);
        }
    }
    public Transform AddEnvObj(Vector3 vPos, Transform pref, Quaternion rot, bool bWhithDelete = true)
    {
        //delete same pos's object first
        if (bWhithDelete)
        {
            // Removes at most one object within one unit of vPos; the break also ends enumeration
            // before the modified list is iterated again.
            foreach (Transform obj in m_arEnv)
            {
                if (obj == null) continue;
                if (Vector3.Distance(obj.position, vPos) < 1.0f)
                {
                    DestroyImmediate(obj.gameObject);
                    m_arEnv.Remove(obj);
                    break;
                }
            }
        }

        Transform tr;
        // The clone keeps the prefab's name, is parented to the map and is given rot after it is
        // created.
        tr = Instantiate(pref, vPos, Quaternion.identity);
        tr.name = pref.name;
        tr.parent = this.transform;
        tr.rotation = rot;
        m_arEnv.Add(tr);
        return tr;
    }


    public void ReplaceCell(Vector3 vPos, Transform pref)
    {
        // Truncation toward zero maps (25, 0, 37) to cell (2, 3); a coordinate between -10 and 0
        // also truncates to 0, so it lands in the first row or column.
        int iX = (int)((vPos.x) / cellSize);
        int iY = (int)((vPos.z) / cellSize);

        ReplaceCell(iX, iY, pref);
    }

    public void ReplaceCell(int iX, int iY, Transform pref)
    {
        if (iX >= width || iY >= height || iX < 0 || iY < 0)
            return;

        // The new tile inherits the old tile's rotation, but InsertTile resets it to identity when
        // the tile has a TileBrush.
        Quaternion rot = Quaternion.identity;
        if (m_arCells[(iY) * width + (iX)] != null)
        {
            rot = m_arCells[(iY) * width + (iX)].rotation;
            DestroyImmediate(m_arCells[(iY) * width + (iX)].gameObject);
        }

        Transform tr;
        tr = Instantiate(pref);
        tr.name = pref.name;
        tr.rotation = rot;

        // The prefab's m_iVariantId is copied onto the clone's TileBrushEx.
        TileBrushEx tbe = pref.GetComponent<TileBrushEx>();
        if (tbe != null)
        {
            tr.GetComponent<TileBrushEx>().m_iVariantId = tbe.m_iVariantId;
        }

        InsertTile(iX, iY, tr);
    }

    public void RotateCell(Vector3 vPos)
    {
        // Uses the same truncating position-to-cell mapping as ReplaceCell; an empty cell still
        // triggers neighbour updates.
        int iX = (int)((vPos.x) / cellSize);
        int iY = (int)((vPos.z) / cellSize);

        if (iX >= width || iY >= height || iX < 0 || iY < 0)
            return;


        if (m_arCells[(iY) * width + (iX)] != null)
        {
            m_arCells[(iY) * width + (iX)].rotation = m_arCells[(iY) * width + (iX)].rotation * Quaternion.Euler(0, 90, 0);
        }

        OnUpdateTile(iX, iY);
    }

    public void RotateCell(int iX, int iY, Quaternion rot)
    {
        if (iX >= width || iY >= height || iX < 0 || iY < 0)
            return;


        if (m_arCells[(iY) * width + (iX)] != null)
        {
            m_arCells[(iY) * width + (iX)].rotation = rot;
        }

        OnUpdateTile(iX, iY);
    }

    public void InsertTile(int x, int y, Transform tile)
    {
        if (x >= width || y >= height || x < 0 || y < 0) return;

        // Centres the tile in its cell: x = 2 gives 2*10 + 5 = 25.
        tile.position = new Vector3(x * cellSize + cellSize / 2.0f, 0, y * cellSize + cellSize / 2.0f);

        if (tile.GetComponent<TileBrush>() != null)
        {
            tile.rotation = Quaternion.identity;
        }

        tile.parent = this.transform;
        // Overwrites the slot without destroying any earlier tile there; ReplaceCell destroys that
        // tile first.
        m_arCells[(y) * width + (x)] = tile;

        OnUpdateTile(x, y);
    }

    /// <summary>
    /// Requests updates for the 3x3 block around (x, y), with the cell itself last; RequestUpdate
    /// ignores cells outside the grid.
    /// </summary>
    public void OnUpdateTile(int x, int y)
    {
        RequestUpdate(x - 1, y - 1);
        RequestUpdate(x - 1, y);
        RequestUpdate(x, y - 1);
        RequestUpdate(x + 1, y + 1);
        RequestUpdate(x + 1, y);
        RequestUpdate(x, y + 1);
        RequestUpdate(x - 1, y + 1);
        RequestUpdate(x + 1, y - 1);
        RequestUpdate(x, y);
    }

    /// <summary>
    /// Returns the cell's TileBrush when its name equals name or appears in its Neighbors,
    /// otherwise null; an empty cell inside the grid is also logged as an error.
    /// </summary>
    public TileBrush GetTileBrush(int x, int y, string name)
    {
        if (x >= width || y >= height || x < 0 || y < 0)
            return null;
        if (m_arCells[(y) * width + (x)] == null)
        {
            Debug.LogError("Found NULL cell (" + x + "," + y + ") - index:" + (y * width + (x)));
            return null;
        }

        TileBrush tb = m_arCells[(y) * width + (x)].GetComponent<TileBrush>();
        if (tb == null) return null;
        if (name == tb.name) return tb;

        string[] arNeighbors = tb.Neighbors;
        if (arNeighbors != null)
            foreach (string nb in arNeighbors)
            {
                if (name == nb) return tb;
            }

        return null;
    }

    void RequestUpdate(int x, int y)
    {
        if (x >= width || y >= height || x < 0 || y < 0)
            return;

        if (m_arCells[(y) * width + (x)] == null)
            return;
        TileBrush tb = m_arCells[(y) * width + (x)].GetComponent<TileBrush>();
        if (tb == null) return;
        // A true result means the brush changed its tile, so that tile's own neighbourhood is
        // refreshed in turn; the recursion stops only when the brushes it reaches return false.
        if (tb.UpdateTile(x, y, this))
            OnUpdateTile(x, y);
    }

    // Use this for initialization
    void Start()
    {
        // Destroys tiles that have neither an enabled MeshRenderer nor any Collider in their
        // hierarchy.
        foreach (Transform tile in m_arCells)
        {
            if (tile == null) continue;
            MeshRenderer mr = tile.GetComponentInChildren<MeshRenderer>();
            Collider collider = tile.GetComponentInChildren<Collider>();
            if (mr == null || !mr.enabled)
            {
                if (collider == null)
                {
                    Destroy(tile.gameObject);
                }
            }
        }
    }

    void OnDrawGizmos()
    {
    }
}
