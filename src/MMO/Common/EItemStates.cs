namespace MMO.Common
{
    // The life state of a battle item. The game's files name the same three states several ways; each spelling is kept.
    public enum EItemStates : byte
    {
        // Gone from the world: hidden until it is alive again.
        Dead = 0,
        Death = Dead,

        // In the world and alive.
        Alive = 1,
        ALIVING = Alive,
        ACTIVE = Alive,
        Visible = Alive,
        Normal = Alive,

        // Killed: plays its death before it is dead.
        Disapearing = 2,
        Hide = Disapearing,
    }
}
