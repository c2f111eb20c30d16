/*
 * One state of the machine: its id, name, event delegate, Stack flag, and an ordered list of
 * transitions that the machine checks on each update.
 */
using System.Collections.Generic;

namespace GarneRa.FSM {
//***********************************************************************
public class FSMState {
    readonly List<FSMTransition> m_transitions;

    public FSMState(int _id, string _name, StateDelegate _delegate, bool _stack) {
        Id = _id;
        Name = _name;
        Delegate = _delegate;
        Stack = _stack;

        m_transitions = new List<FSMTransition>();
    }

    //---------------------------------------------------------------

    public void AddTransition(FSMTransition _transition) {
        m_transitions.Add(_transition);
    }

    //---------------------------------------------------------------

    public FSMTransition DoTransitions() {
        // Predicates run in the order they were added and stop at the first true one, so earlier
        // transitions take priority and later predicates are skipped for that update.
        foreach (FSMTransition transition in m_transitions) {
            if (!transition.TransDelegate()) {
                continue;
            }
            return transition;
        }
        return null;
    }

    //---------------------------------------------------------------

    public bool HasTransitionTargetState(int _stateId) {
        foreach (FSMTransition transition in m_transitions) {
            if (transition.TargetState == _stateId) {
                return true;
            }
        }
        return false;
    }

    public StateDelegate Delegate { get; set; }

    public string Name { get; set; }

    public int Id { get; set; }

    /// <summary>
    /// When true, the state is recorded on the machine's stack and can be returned to with
    /// LAST_STATE.
    /// </summary>
    public bool Stack { get; set; }

    #region Nested type: StateDelegate

    public delegate void StateDelegate(int _event);

    #endregion
}
}
