/*
 * Callbacks on connect, on disconnect with its status code, and OnLogining with an account id and
 * token.
 */
using ExitGames.Client.Photon;

namespace MMO.Client.Unity
{
    public interface IRcListener
    {
        void OnConnect();
        void OnDisconnect(StatusCode returnCode);
        void OnLogining(int iAccountId, string strToken);
    }
}
