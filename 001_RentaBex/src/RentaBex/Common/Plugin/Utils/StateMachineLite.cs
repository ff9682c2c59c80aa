using System;
using System.Collections.Generic;

namespace RentaBex.Common.Plugin.Utils
{
    /// <summary>
    /// A small state machine over the states of an enum. Events are members of any enum; each
    /// state has its own transitions, and fallback transitions apply from any state that has none
    /// for the event. A state's enter callback may itself apply the next transition.
    /// </summary>
    internal class StateMachineLite<T> where T : IConvertible
    {
        private readonly Dictionary<T, State<T>> m_States = new Dictionary<T, State<T>>();
        private readonly State<T> m_Fallback = new State<T>(default(T), null);
        private readonly Action<StateMachineLite<T>, T> m_OnTransition;

        /// <param name="onTransition">Called before each change of state, with the id of the state
        /// about to be entered, while CurrentState is still the one being left.</param>
        public StateMachineLite(Action<StateMachineLite<T>, T> onTransition = null)
        {
            m_OnTransition = onTransition;
        }

        public State<T> CurrentState { get; private set; }

        public void AddState(State<T> state)
        {
            m_States[state.Id] = state;
        }

        public void AddFallbackTransition<U>(T stateId, U eventId) where U : IConvertible
        {
            m_Fallback.AddTransition(stateId, eventId);
        }

        public void Start(T stateId)
        {
            GoTo(stateId);
        }

        /// <summary>
        /// Moves to the state the event leads to from the current state, or through a fallback
        /// transition; returns false and stays put when neither knows the event.
        /// </summary>
        public bool ApplyTransition<U>(U eventId) where U : IConvertible
        {
            T next;
            if (CurrentState != null && CurrentState.TryGetNextState(eventId, out next))
            {
                GoTo(next);
                return true;
            }
            if (m_Fallback.TryGetNextState(eventId, out next))
            {
                GoTo(next);
                return true;
            }
            return false;
        }

        public void Update()
        {
            if (CurrentState != null)
            {
                CurrentState.Update(this);
            }
        }

        private void GoTo(T stateId)
        {
            State<T> next;
            if (!m_States.TryGetValue(stateId, out next))
            {
                throw new ArgumentException("Unknown state: " + stateId);
            }

            if (m_OnTransition != null)
            {
                m_OnTransition(this, stateId);
            }

            State<T> previous = CurrentState;
            if (previous != null)
            {
                previous.Exit(this);
            }

            CurrentState = next;
            next.Enter(this);
        }
    }
}
