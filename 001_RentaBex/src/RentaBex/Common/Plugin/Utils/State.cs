/*
 * Represents one state of a lightweight state machine, identified by an IConvertible id, with
 * optional enter, exit and update callbacks and a table of outgoing transitions. Events of any
 * IConvertible type are turned into strings with Convert.ToString, so different event types can be
 * used to look up the next state id, and the machine passes itself to each callback.
 */
using System;
using System.Collections.Generic;

namespace RentaBex.Common.Plugin.Utils
{
    /// <summary>
    /// Used in StateMachineLite class
    /// </summary>
    /// <typeparam name="T"></typeparam>
    internal class State<T> where T : IConvertible
    {
        /// <summary>
        /// Keyed by the string form of the event, so two events that convert to the same string
        /// share one entry.
        /// </summary>
        private Dictionary<string, T> transitions = new Dictionary<string, T>();
        private Action<StateMachineLite<T>> onEnter;
        private Action<StateMachineLite<T>> onExit;
        private Action<StateMachineLite<T>> onUpdate;
        /// <summary>
        /// Gets the identifier.
        /// </summary>
        /// <value>The identifier.</value>
        public T Id { get; private set; }

        public State(T Id, Action<StateMachineLite<T>> onEnter, Action<StateMachineLite<T>> onExit = null, Action<StateMachineLite<T>> onUpdate = null)
        {
            this.Id = Id;
            this.onEnter = onEnter;
            this.onExit = onExit;
            this.onUpdate = onUpdate;
        }

        /// <summary>
        /// Adds a transition to State Machine.
        /// </summary>
        /// <typeparam name="U">Generic must be an Enum.</typeparam>
        /// <param name="stateId">State identifier.</param>
        /// <param name="eventId">Event identifier.</param>
        public void AddTransition<U>(T stateId, U eventId) where U : IConvertible
        {
            string value = Convert.ToString(eventId);
            // The indexer overwrites an existing transition for the same event instead of
            // throwing.
            transitions[value] = stateId;
        }

        public bool TryGetNextState<U>(U eventId, out T found) where U : IConvertible
        {
            string value = Convert.ToString(eventId);
            return transitions.TryGetValue(value, out found);
        }

        public void Enter(StateMachineLite<T> sm)
        {
            // onEnter is a required parameter but may still be null, in which case entering does
            // nothing.
            if (onEnter == null) return;
            onEnter(sm);
        }

        public void Exit(StateMachineLite<T> sm)
        {
            if (onExit == null) return;
            onExit(sm);
        }

        public void Update(StateMachineLite<T> sm)
        {
            if (onUpdate == null) return;
            onUpdate(sm);
        }
    }
}
