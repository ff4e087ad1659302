// Stand-in for Gamelogic Extensions: a state machine over labels, each state with optional
// start, update and fixed-update callbacks, and the library's version attribute.
using System;
using System.Collections.Generic;

namespace Gamelogic.Extensions
{
    public class StateMachine<TLabel>
    {
        private class State
        {
            public Action onStart;
            public Action onUpdate;
            public Action onFixedUpdate;
        }

        private readonly Dictionary<TLabel, State> states = new Dictionary<TLabel, State>();
        private State current;
        private TLabel currentLabel;

        public void AddState(TLabel label, Action onStart = null, Action onUpdate = null, Action onFixedUpdate = null)
        {
            states[label] = new State { onStart = onStart, onUpdate = onUpdate, onFixedUpdate = onFixedUpdate };
        }

        /// <summary>Setting it runs the new state's start callback.</summary>
        public TLabel CurrentState
        {
            get { return currentLabel; }
            set
            {
                currentLabel = value;
                current = states[value];
                current.onStart?.Invoke();
            }
        }

        public void Update()
        {
            current?.onUpdate?.Invoke();
        }

        public void FixedUpdate()
        {
            current?.onFixedUpdate?.Invoke();
        }
    }
}

namespace Gamelogic.Extensions.Internal
{
    [AttributeUsage(AttributeTargets.All)]
    public class VersionAttribute : Attribute
    {
        public VersionAttribute(int major, int minor, int patch)
        {
        }
    }
}
