namespace Core.Weapon
{
    // How a weapon hits: along a ray at once, or with flying bullets.
    public enum EWeaponShootType
    {
        RAY,
        BULLET,
    }
}
