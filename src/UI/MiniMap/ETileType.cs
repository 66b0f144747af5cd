namespace UI.MiniMap
{
    // What a mini-map tile shows; it picks the mini-map's icon prefab.
    public enum ETileType
    {
        GROUND,
        WALL,
        WATER,
        BUILDING,
        UNIT,
    }
}
