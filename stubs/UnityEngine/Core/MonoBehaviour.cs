// Stand-in for UnityEngine.MonoBehaviour: coroutines.
using System.Collections;

namespace UnityEngine
{
    /// <summary>
    /// Holds only coroutine starting; Unity's MonoBehaviour also offers StopCoroutine, Invoke and a
    /// StartCoroutine that takes a method name as a string.
    /// </summary>
    public class MonoBehaviour : Behaviour
    {
        internal bool m_awoken;
        internal bool m_onEnableCalled;
        internal bool m_started;
        internal bool m_startQueued;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return Coroutines.Start(this, routine);
        }
    }
}
