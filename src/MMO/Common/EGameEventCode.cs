namespace MMO.Common
{
    // The events that the battle server sends. Each payload is written with OperationCodec; its class is named beside
    // the code (all in MMO.Common.NetData).
    public enum EGameEventCode : byte
    {
        // An item enters the world: ItemReplicationSnapshot.
        ItemCreated = 1,
        // An item leaves the world: Sv2Cl_ItemDestroyed.
        ItemDestroyed,
        // One property of an item changed: Sv2Cl_ItemProperty.
        ItemPropertyChanged,
        // An item moves: ItemMoved.
        ItemMoved,
        // An item looks (aims) in a direction: Sv2Cl_ItemLookingTo.
        ItemLookingTo,
        // An item's life state changed: Sv2Cl_ItemState.
        ItemStateChanged,
        // An item was put at a place: Sv2Cl_ItemTeleported.
        ItemTeleported,
        // An item became visible or hidden: Sv2Cl_ItemVisibility.
        ItemVisibilityChanged,
        // An item jumps: Sv2Cl_ItemJump.
        ItemJump,
        // A player shows an emoji: Sv2Cl_ItemEmoji.
        ItemShowEmoji,
        // The server's position of the avatar: ItemSynchPos.
        ItemSynchPos,
        // An interactor (buff) starts on an item: Sv2Cl_ItemInteractor.
        ItemAddInteractor,
        // An interactor ends: Sv2Cl_ItemInteractor.
        ItemRemoveInteractor,
        // The weapons of a player changed: Sv2Cl_ItemWeapons.
        ItemWeapons,
        // The active weapon of a player changed: Sv2Cl_ItemActiveWeapon.
        ItemActiveWeapon,
        // The state or ammunition of one weapon changed: Sv2Cl_WeaponState.
        WeaponState,
        // An event of the game rules: Sv2Cl_GameRulesEvent.
        GameRulesEvent,
        // A property of the game rules changed: PropertyValue.
        GameRulesProperty,
        // The avatar was hit: Sv2Cl_PlayerDamage.
        PlayerDamage,
        // A player killed another: Sv2Cl_Kill.
        Kill,
        // The avatar's own result at the end of the battle: PlayerGameResult.
        PlayerGameResult,
        // The result of the battle: Sv2Cl_GameEndResult.
        GameEndResult,
    }
}
