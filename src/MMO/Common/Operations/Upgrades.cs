/*
 * Five upgrade kinds, valued Tower 0 through Track 4.
 */
namespace MMO.Common.Operations
{
    public enum EUpgradeType
    {
        Tower,
        Cannon,
        Armor,
        Engine,
        Track,
    }
}
