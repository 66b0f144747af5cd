// Stand-in for Unity's Social API (stubs/UnityEngine): nobody is ever signed in.
using System;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
        bool authenticated { get; }
        void Authenticate(Action<bool> callback);
    }

    sealed class OfflineLocalUser : ILocalUser
    {
        public bool authenticated
        {
            get { return false; }
        }

        public void Authenticate(Action<bool> callback)
        {
            if (callback != null)
            {
                callback(false);
            }
        }
    }
}

namespace UnityEngine
{
    public static class Social
    {
        static readonly ILocalUser s_localUser = new OfflineLocalUser();

        public static ILocalUser localUser
        {
            get { return s_localUser; }
        }
    }
}
