namespace LevelObjects
{
    // How a destructible object moves when it is hit.
    public enum MoveMode
    {
        /// <summary>
        /// NONE is the default, value 0, for any MoveMode field that is not set.
        /// </summary>
        NONE,
        RANDOM_WALK,
        TREE,
        WATER_TOWER,
        TRASH,
    }
}
