namespace MMO.Common
{
    // The kind of a battle item.
    public enum EItemType : byte
    {
        // A player or a bot.
        Player = 1,
        ITEM_PLAYER = Player,

        // A flying bullet, missile or mine.
        Bullet = 2,

        // A weapon lying in the world, to be picked up.
        Weapon = 3,

        // Any other object of the scene.
        SceneObject = 4,
    }
}
