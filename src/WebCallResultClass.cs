using System.Threading;
using COREModule;

namespace WebCommu
{
    /// <summary>
    /// The state of one web call: its result, the answer, the bytes received against those
    /// expected, and the cancel that aborts the call in progress.
    /// </summary>
    public class WebCallResultClass
    {
        // an EM_COREMODULE_RESULT value
        public int m_Result;
        public byte[] m_Bytes;

        private long m_Received;
        private long m_Expected;
        private CancellationTokenSource m_Cancel;

        public WebCallResultClass()
        {
            m_Cancel = new CancellationTokenSource();
            Begin();
        }

        /// <summary>
        /// Clears the answer and a cancel, for a new call.
        /// </summary>
        public void Reset()
        {
            if (m_Cancel.IsCancellationRequested)
            {
                m_Cancel.Dispose();
                m_Cancel = new CancellationTokenSource();
            }
            Begin();
        }

        public void Cancel()
        {
            m_Cancel.Cancel();
        }

        /// <summary>
        /// 0..1 of the expected bytes received; 0 while the size is unknown.
        /// </summary>
        public float GetProgress()
        {
            long expected = Interlocked.Read(ref m_Expected);
            return expected > 0 ? (float)Interlocked.Read(ref m_Received) / expected : 0f;
        }

        internal CancellationToken Token
        {
            get { return m_Cancel.Token; }
        }

        internal bool IsCancelled
        {
            get { return m_Cancel.IsCancellationRequested; }
        }

        internal void Begin()
        {
            m_Result = (int)EM_COREMODULE_RESULT.FAILED;
            m_Bytes = null;
            Interlocked.Exchange(ref m_Received, 0);
            Interlocked.Exchange(ref m_Expected, 0);
        }

        internal void SetExpected(long count)
        {
            Interlocked.Exchange(ref m_Expected, count);
        }

        internal void AddReceived(long count)
        {
            Interlocked.Add(ref m_Received, count);
        }
    }
}
