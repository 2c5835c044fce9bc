// Stand-in for the Unity engine's GameObject: AddComponent creates the component and sends it Awake.
using System.Reflection;

namespace UnityEngine
{
    public class GameObject
    {
        public T AddComponent<T>() where T : MonoBehaviour, new()
        {
            T component = new T();
            component.gameObject = this;
            MethodInfo awake = typeof(T).GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, System.Type.EmptyTypes, null);
            if (awake != null)
            {
                awake.Invoke(component, null);
            }
            return component;
        }
    }
}
