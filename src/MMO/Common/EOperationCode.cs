namespace MMO.Common
{
    // The operation codes of the reception server.
    public enum EOperationCode : byte
    {
        Login = 1,
        TryBuyVehicle,
        TryBuyCustomItem,
        TryBuyWeapon,
        BuyGolds,
        BuyMoney,
        GroupAction,
        ServerQuestionResult,
        TryStartUpgrade,
        TryEndUpgrade,
        GetGameServersList,
        UpdateGameServersInfo,
        GameRequest,
    }
}
