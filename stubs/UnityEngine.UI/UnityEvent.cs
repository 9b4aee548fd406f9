// Stand-in for Unity's UnityEvent<T0> (UnityEngine.Events): the listener list UI controls raise when their value changes.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public class UnityEvent<T0>
    {
        private readonly List<Action<T0>> m_Listeners = new List<Action<T0>>();

        public void AddListener(Action<T0> call)
        {
            m_Listeners.Add(call);
        }

        public void Invoke(T0 arg0)
        {
            foreach (Action<T0> call in m_Listeners.ToArray())
            {
                call(arg0);
            }
        }
    }
}
