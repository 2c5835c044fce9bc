// Stand-in for the Unity engine's Application: the platform the player runs on; the host may set another.
namespace UnityEngine
{
    public static class Application
    {
        public static RuntimePlatform platform = RuntimePlatform.LinuxPlayer;
    }
}
