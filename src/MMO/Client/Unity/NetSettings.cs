namespace MMO.Client.Unity
{
    // How the battle connection is made: true plays against the server on this device (PeerLocalServer).
    public static class NetSettings
    {
        public static bool IsLocalGame;
    }
}
