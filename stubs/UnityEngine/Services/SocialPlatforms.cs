// Stand-in for Unity's Social API namespace (stubs/UnityEngine): the game only imports it; a namespace of another
// assembly exists for the compiler only with a type in it, so it holds the local user's interface alone.
namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
        bool authenticated { get; }
    }
}
