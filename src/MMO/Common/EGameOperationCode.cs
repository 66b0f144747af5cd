namespace MMO.Common
{
    // The operation codes of the battle server. Each request is the Request class of the same name in
    // MMO.Common.Operations (Cl2Sv_AiRequest keeps its prefix), written with OperationCodec. The server answers every
    // operation with a response of the same code and an EOpRet return code; no response carries parameters.
    public enum EGameOperationCode : byte
    {
        // The client has loaded the level and enters the battle with its loadout (EnterToWorld).
        EnterToWorld = 1,
        // Move request of an item (MoveItem).
        MoveItem,
        // Look (aim) request of an item (LookToPoint).
        LookToPoint,
        // Jump request of an item (Jump).
        Jump,
        // A shot of a weapon (WeaponAttack).
        WeaponAttack,
        // A bullet of this client exploded (CreateExplosion).
        CreateExplosion,
        // A weapon starts or stops firing, or reloads (ChangeWeaponState).
        ChangeWeaponState,
        // The active weapon changes (ChangeActiveWeapon).
        ChangeActiveWeapon,
        // What a client-driven bot does (Cl2Sv_AiRequest).
        AiRequest,
        // A player's input to the rules, such as the jump from the aircraft (SendGameRulesEvent).
        SendGameRulesEvent,
        // The vehicle and colours to spawn with (ChangeVehicle).
        TryChangeVehicle,
        // A weapon for a slot to spawn with (EquipWeapon).
        EquipWeapon,
        // Spawn with the chosen vehicle and weapons (Spawn).
        TrySpawn,
        PickUp,
        DropWeapon,
        // A player shows an emoji to the others (SendEmojiMessage).
        SendEmojiMessage,
    }
}
