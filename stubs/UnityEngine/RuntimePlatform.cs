// Stand-in for the Unity engine's RuntimePlatform: the values the resource manager names, and this machine's.
namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor,
        WindowsEditor,
        IPhonePlayer,
        Android,
        LinuxPlayer,
    }
}
