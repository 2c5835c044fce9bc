// Stand-in for the Unity engine's MonoBehaviour: runs coroutines one step a frame; the host
// advances the frames with StepFrame.
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class MonoBehaviour
    {
        // every routine still running, in the order they were started
        private static List<Coroutine> s_Running = new List<Coroutine>();

        public GameObject gameObject;

        /// <summary>
        /// Runs the routine at once up to its first yield, then one step a frame.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Coroutine co = new Coroutine(routine);
            co.Step();
            if (!co.IsDone)
            {
                s_Running.Add(co);
            }
            return co;
        }

        /// <summary>
        /// Starts the IEnumerator method of that name, public or not, that takes no arguments.
        /// </summary>
        public Coroutine StartCoroutine(string methodName)
        {
            MethodInfo method = GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, System.Type.EmptyTypes, null);
            return StartCoroutine((IEnumerator)method.Invoke(this, null));
        }

        /// <summary>
        /// The host's frame: every routine running at its start takes one step.
        /// </summary>
        public static void StepFrame()
        {
            Coroutine[] frame = s_Running.ToArray();
            foreach (Coroutine co in frame)
            {
                co.Step();
            }
            s_Running.RemoveAll(co => co.IsDone);
        }
    }
}
