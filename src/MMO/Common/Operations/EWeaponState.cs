namespace MMO.Common.Operations
{
    // The state of a weapon. The game's files write each state with and without the WS_ prefix.
    public enum EWeaponState
    {
        // Ready to fire.
        READY = 0,
        WS_READY = READY,

        // Firing.
        WORK = 1,
        WS_WORK = WORK,

        // Reloading: it can't fire until it is ready again.
        RELOAD = 2,
        WS_RELOAD = RELOAD,
    }
}
