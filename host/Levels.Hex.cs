// The level of the hex navigation grid (its cells come from StreamingAssets/HexGrid.xml): the camera looking down on
// it, the ground that a click's ray hits, and the actor that walks the path to the clicked cell.
using UnityEngine;

public static partial class Levels
{
    static void HexGrid()
    {
        Camera camera = new GameObject("Main Camera").AddComponent<Camera>();
        camera.gameObject.tag = "MainCamera";
        camera.transform.position = new Vector3(5f, 20f, 4f);
        camera.transform.rotation = Quaternion.Euler(90f, 0f, 0f);

        BoxCollider ground = new GameObject("Ground").AddComponent<BoxCollider>();
        ground.size = new Vector3(40f, 1f, 40f);
        ground.center = new Vector3(5f, -0.5f, 5f);

        // The actor's m_greed is the level's one grid; it stands on the hex (2, 0).
        Root<Hex.Grid>();
        Actor actor = Root<Actor>();
        actor.m_fSpeed = 6f;
        actor.transform.position = new Vector3(3f, 0f, 0f);
    }
}
