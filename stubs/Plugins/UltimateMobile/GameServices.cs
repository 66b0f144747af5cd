// Stand-in for Stan's Assets Ultimate Mobile game services (stubs/Plugins): nobody is signed in, Connect never connects
// (so OnPlayerConnected is never raised), the achievements UI only prints.
using System;
using SA.Common.Pattern;
using UnityEngine;

public class UM_GameServiceManager : Singleton<UM_GameServiceManager>
{
#pragma warning disable CS0067 // never raised: nobody signs in
    public static event Action OnPlayerConnected;
#pragma warning restore CS0067

    public bool IsConnected { get { return false; } }

    public void Connect()
    {
        Debug.Log("UM_GameServiceManager.Connect: no game service here, the player stays not connected");
    }

    public void ShowAchievementsUI()
    {
        Debug.Log("UM_GameServiceManager.ShowAchievementsUI");
    }
}

public class GooglePlayerTemplate
{
    public string playerId;
}

public class GooglePlayManager : Singleton<GooglePlayManager>
{
    // Nobody is signed in, so there is no player, as in the plug-in before a connection.
    public GooglePlayerTemplate player { get { return null; } }
}
