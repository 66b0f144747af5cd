/*
 * Asks the reception server for the xp ranking and keeps the last answer. TryUpdateData sends the
 * request through the given Rc. When the answer arrives, a null response is ignored. Otherwise the
 * ranking fields, DataTime and Inited are set together, and then onUpdateData is raised. Until the
 * first answer, Inited is false and the ranking fields are null.
 */
using System;
using MMO.Common.NetData;
using MMO.Client.Unity.Operations;

namespace MMO.Client.Unity.Reseption
{
    // The xp ranking as the server last sent it: the top 5, and the player with the places just above and below.
    public class Top5Info
    {
        public bool Inited { get; private set; }
        /// <summary>
        /// The Unity time of the last answer, used to judge how old the data is.
        /// </summary>
        public float DataTime { get; private set; }
        public TopPlayerInfo[] Top5 { get; private set; }
        public TopPlayerInfo RelativeTop { get; private set; }
        public TopPlayerInfo MyPos { get; private set; }
        public TopPlayerInfo RelativeBottom { get; private set; }
        public Action onUpdateData;

        public void TryUpdateData(Rc rc)
        {
            Cl2Rc_GetTopPlayers.SendRequest(rc, (handler, ret) =>
            {
                Cl2Rc_GetTopPlayers.Response response = ((Cl2Rc_GetTopPlayers.Handler)handler).Response;
                if (response == null)
                {
                    return;
                }
                Top5 = response.m_top5;
                RelativeTop = response.m_relativeTop;
                MyPos = response.m_myPos;
                RelativeBottom = response.m_relativeBottom;
                DataTime = UnityEngine.Time.time;
                Inited = true;
                if (onUpdateData != null)
                {
                    onUpdateData();
                }
            });
        }
    }
}
