// Plain stand-in of the battle server's part of the battle HUD (stubs/GameServer): a player's emoji, shown to the others,
// and the deathmatch's battle-royale zone (the level's object "GameZone"), whose circle shrinks over the round from the
// whole level to a smaller target circle inside it.
using System;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using MMO.Common;
using MMO.Common.Mathv;
using MMO.Common.NetData;
using MMO.Common.Operations;

namespace GameServer
{
    public partial class Battle
    {
        public const string GAME_ZONE = "GameZone";
        public const float ZONE_RADIUS = 200f;
        public const float ZONE_TARGET_RADIUS = 50f;

        public bool SendEmojiMessage(ServerPeer peer, SendEmojiMessage.Request request)
        {
            BattleItem avatar = AvatarOf(peer);
            if (avatar == null || string.IsNullOrEmpty(request.m_emoji))
            {
                return false;
            }
            SendOthers(peer, EGameEventCode.ItemShowEmoji, new Sv2Cl_ItemEmoji { m_itemId = avatar.m_id, m_emoji = request.m_emoji });
            return true;
        }

        // The zone at the level's centre, and a target circle at a random place within it.
        void AddGameZone()
        {
            Random random = new Random();
            double angle = random.NextDouble() * 2 * Math.PI;
            float distance = (float)random.NextDouble() * (ZONE_RADIUS - ZONE_TARGET_RADIUS);
            AddSceneObject(GAME_ZONE, new Vec3(), new Dictionary<string, object>
            {
                { "radius", ZONE_RADIUS }, { "centerX", 0f }, { "centerY", 0f }, { "targetRadius", ZONE_TARGET_RADIUS },
                { "targetCenterX", (float)(distance * Math.Cos(angle)) }, { "targetCenterY", (float)(distance * Math.Sin(angle)) },
            });
        }

        // Once a second: the circle closes in on the target, which it reaches at the round's end.
        void TickGameZone()
        {
            BattleItem zone = SceneObject(GAME_ZONE);
            float done = 1f - (float)m_timeLeft / Math.Max(1, RoundSeconds);
            SetProperty(zone, "radius", ZONE_RADIUS + (ZONE_TARGET_RADIUS - ZONE_RADIUS) * done);
            SetProperty(zone, "centerX", (float)zone.m_properties["targetCenterX"] * done);
            SetProperty(zone, "centerY", (float)zone.m_properties["targetCenterY"] * done);
        }
    }
}
