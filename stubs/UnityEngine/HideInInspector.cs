// Stand-in for the Unity engine's HideInInspector attribute: it only marks a field.
namespace UnityEngine
{
    [System.AttributeUsage(System.AttributeTargets.Field)]
    public class HideInInspector : System.Attribute
    {
    }
}
