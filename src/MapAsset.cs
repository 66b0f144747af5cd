/*
 * Catalog of tile and environment prefabs kept in four arrays. GetByName returns the first prefab
 * whose name matches, searching terrain, wall, canyon and then env.
 */
using UnityEngine;

public class MapAsset : MonoBehaviour
{
    public	Transform[] m_terrain;
    public  Transform[] m_wall;
    public  Transform[] m_canyon;
    public Transform[] m_env;
    // Use this for initialization
    void Start()
    {

    }

    public Transform GetByName(string strName)
    {
        foreach (Transform tr in m_terrain)
        {
            if (tr.name == strName) return tr;
        }
        foreach (Transform tr in m_wall)
        {
            if (tr.name == strName) return tr;
        }
        foreach (Transform tr in m_canyon)
        {
            if (tr.name == strName) return tr;
        }
        foreach (Transform tr in m_env)
        {
            if (tr.name == strName) return tr;
        }
        // When no array has a match, an error is logged and null is returned, so callers must
        // handle null.
        Debug.LogError("Cant find prefab by name <" + strName + ">");
        return null;
    }
}
