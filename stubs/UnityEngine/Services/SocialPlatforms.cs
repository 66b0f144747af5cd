// Stand-in for Unity's Social API namespace (stubs/UnityEngine): the game only names it, and calls nothing in it.
namespace UnityEngine.SocialPlatforms
{
}
