// Stand-in for the Unity engine's Coroutine: yielding one waits until that routine has ended, and
// the routines waiting on it go on in the same frame, as in the engine.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Coroutine
    {
        private IEnumerator m_Routine;
        private Coroutine m_WaitFor;
        private List<Coroutine> m_Waiters = new List<Coroutine>();

        public bool IsDone { get; private set; }

        internal Coroutine(IEnumerator routine)
        {
            m_Routine = routine;
        }

        internal void Step()
        {
            if (IsDone || (m_WaitFor != null && !m_WaitFor.IsDone))
            {
                return;
            }

            m_WaitFor = null;
            bool running;
            try
            {
                running = m_Routine.MoveNext();
            }
            catch
            {
                Finish();
                throw;
            }
            if (!running)
            {
                Finish();
                return;
            }

            // anything else yielded (null among them) waits one frame, as does a routine that
            // has already ended
            m_WaitFor = m_Routine.Current as Coroutine;
            if (m_WaitFor != null && !m_WaitFor.IsDone)
            {
                m_WaitFor.m_Waiters.Add(this);
            }
        }

        private void Finish()
        {
            IsDone = true;
            foreach (Coroutine waiter in m_Waiters)
            {
                waiter.Step();
            }
            m_Waiters.Clear();
        }
    }
}
