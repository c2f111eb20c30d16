/*
 * A finite state machine keyed by integer ids. Each state has a delegate called with ON_ENTER,
 * ON_UPDATE and ON_LEAVE, plus an ordered list of transitions. Update runs the current state, then
 * switches to the target of the first transition whose predicate holds, optionally through an
 * intermediate state that continues later with NEXT_STATE. States marked Stack are recorded newest
 * first in a bounded list that LAST_STATE pops back through. A static ring of the last twenty
 * entered state names, shared by all machines, serves as a debug trail.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace GarneRa.FSM {
//***********************************************************************
public class FSM {
    /// <summary>
    /// Negative pseudo-ids that SetState resolves before its range check, so real ids never collide
    /// with them.
    /// </summary>
    public static readonly int STATE_UNDEFINED = -1;
    public static readonly int NEXT_STATE = -2;
    public static readonly int LAST_STATE = -3;

    /// <summary>
    /// Event codes passed to a state's delegate.
    /// </summary>
    public static readonly int ON_UPDATE = 0;
    public static readonly int ON_ENTER = 1;
    public static readonly int ON_LEAVE = 2;

    /// <summary>
    /// Ids older than the sixteenth are dropped from m_stateStack.
    /// </summary>
    const int MAX_STACKSIZE = 16;
    const int MAX_STATE_HISTORY = 20;

    /// <summary>
    /// Shared by every FSM instance.
    /// </summary>
    static readonly string[] STATE_HISTORY = new string[MAX_STATE_HISTORY];
    static int m_historyCount;

    /// <summary>
    /// SetState accepts only ids from 0 to Count-1, so states should be added with consecutive ids
    /// starting at 0.
    /// </summary>
    readonly Hashtable m_states;
    int m_currentState;
    int m_lastState;
    int m_nextState;
    /// <summary>
    /// Ids of entered Stack states, newest at index 0. When the current state is a Stack state, its
    /// own id is at index 0.
    /// </summary>
    readonly ArrayList m_stateStack;

    public FSM(string _name = "nonameset", bool _logStateSwitches = false) {
        m_states = new Hashtable();
        m_currentState = STATE_UNDEFINED;
        m_lastState = STATE_UNDEFINED;
        m_nextState = STATE_UNDEFINED;
        m_stateStack = new ArrayList(MAX_STACKSIZE);
        
        DebugLogStateSwitches = _logStateSwitches;
        Name = _name;
    }

    public bool DebugLogStateSwitches { get; set; }

    //---------------------------------------------------------------

    public static bool TransitionAlwaysTrue() {
        return true;
    }

    public static void StoreOnEnter(string _stateName) {
        // Wraps to slot 0 after the twentieth entry, overwriting the oldest name.
        STATE_HISTORY[m_historyCount++] = _stateName;
        if (m_historyCount >= MAX_STATE_HISTORY) {
            m_historyCount = 0;
        }
    }

    public static string GetStateHistory() {
        string result = string.Empty;

        for (int i = 0; i < STATE_HISTORY.Length; i++) {
            // Starts at m_historyCount, the slot written next, then walks backwards. After three
            // entries it lists slot 3 (still empty), then slots 2, 1 and 0, then 19 down to 4.
            int index = m_historyCount - i;
            if (index < 0) {
                index += STATE_HISTORY.Length;
            }
            result += STATE_HISTORY[index] + "\n";
        }
        return result;
    }

    //---------------------------------------------------------------

    public void AddState(int _id, FSMState.StateDelegate _stateDelegate, string _name, bool _stack = true) {
        // A duplicate id is logged and ignored, so the first state added under that id stays.
        if (m_states.ContainsKey(_id)) {
            Debug.Log("ERROR: The state " + _name + " overwrites existing state " + ((FSMState) m_states[_id]).Name);
            return;
        }
        m_states.Add(_id, new FSMState(_id, _name, _stateDelegate, _stack));
    }

    //---------------------------------------------------------------

    public void AddTransition(
        int _id,
        FSMTransition.TransitionDelegate _transitionDelegate,
        int _targetStateId,
        int _interStateId = -1) {
        // _id must already be added, because a missing key yields null and the call below throws.
        // The default _interStateId of -1 equals STATE_UNDEFINED and means going straight to the
        // target.
        FSMState state = (FSMState) m_states[_id];
        FSMTransition transition = new FSMTransition {
            TransDelegate = _transitionDelegate,
            TargetState = _targetStateId,
            InterState = _interStateId
        };
        state.AddTransition(transition);
    }

    //---------------------------------------------------------------

    public int GetState() {
        return m_currentState;
    }

    //---------------------------------------------------------------

    public string GetStateName() {
        // Before the first SetState the current id is -1, which is not in the table, so this
        // throws.
        return ((FSMState) m_states[m_currentState]).Name;
    }


    //---------------------------------------------------------------

    public int GetLastState() {
        return m_lastState;
    }

    //---------------------------------------------------------------

    public int GetNextState() {
        // When a LAST_STATE move is pending, this predicts the pop: index 1 if the current state's
        // own entry sits at index 0, otherwise index 0.
        return m_nextState == FSM.LAST_STATE
                   ? (int) m_stateStack[((FSMState) m_states[m_currentState]).Stack ? 1 : 0]
                   : m_nextState;
    }

    //---------------------------------------------------------------

    public List<FSMState> GetStatesByTargetState(int _targetStateId) {
        List<FSMState> result = new List<FSMState>();
        foreach (FSMState state in m_states.Values) {
            if (state.HasTransitionTargetState(_targetStateId)) {
                result.Add(state);
            }
        }
        return result;
    }

    //---------------------------------------------------------------

    public void Update() {
        // SetState must be called once before Update can run.
        if (m_currentState <= FSM.STATE_UNDEFINED) {
            Debug.Log("ERROR: No start state set!! Use SetState() to do so!");
            return;
        }
        FSMState state = (FSMState) m_states[m_currentState];
        if (state.Delegate != null) {
            state.Delegate(FSM.ON_UPDATE);
        }

        FSMTransition transition = state.DoTransitions();
        if (transition == null) {
            return;
        }

        // With an intermediate state, the real target is kept in m_nextState until something calls
        // SetState(NEXT_STATE).
        if (transition.InterState == FSM.STATE_UNDEFINED) {
            SetState(transition.TargetState);
        } else {
            m_nextState = transition.TargetState;
            SetState(transition.InterState);
        }
    }

    //---------------------------------------------------------------

    public void SetState(int _newStateId) {
        // NEXT_STATE is consumed here, so a second SetState(NEXT_STATE) logs an error.
        if (_newStateId == FSM.NEXT_STATE) {
            if (m_nextState != FSM.STATE_UNDEFINED) {
                _newStateId = m_nextState;
                m_nextState = FSM.STATE_UNDEFINED;
            } else {
                Debug.Log("ERROR: next state is not set!");
                return;
            }
        }
        if (_newStateId == FSM.LAST_STATE) {
            PopToLastState();
            return;
        }
        if ((_newStateId < 0) || (_newStateId >= m_states.Count)) {
            Debug.Log("This is an invalid state (id: " + _newStateId + ")");
            return;
        }

        NewState = _newStateId;

        // On the very first call m_currentState is -1, the lookup gives null, and the leave step
        // is skipped.
        FSMState currentState = (FSMState) m_states[m_currentState];
        if (currentState != null) {
            if (currentState.Delegate != null) {
                currentState.Delegate(FSM.ON_LEAVE);
            }
            // m_lastState is updated only when leaving a Stack state.
            if (currentState.Stack) {
                m_lastState = m_currentState;
            }
        }

        m_currentState = _newStateId;

        FSMState newState = (FSMState) m_states[m_currentState];

        // The name is recorded before ON_ENTER runs, whether or not the state has a delegate.
        StoreOnEnter(newState.Name);

        if (newState.Delegate != null) {
            newState.Delegate(FSM.ON_ENTER);

            // Logging happens only for states that have a delegate.
            if (DebugLogStateSwitches) {
                Debug.Log("FSM " + Name + ":" + newState.Name);
            }
        }

        PushState();
    }

    //---------------------------------------------------------------

    void PushState() {
        FSMState state = (FSMState) m_states[m_currentState];
        if (state == null) {
            return;
        }
        if (!state.Stack) {
            return;
        }
        // Removes the last slot before inserting at the front, keeping at most 16 ids.
        if (m_stateStack.Count >= FSM.MAX_STACKSIZE) {
            m_stateStack.RemoveAt(FSM.MAX_STACKSIZE - 1);
        }
        m_stateStack.Insert(0, m_currentState);
    }

    //---------------------------------------------------------------

    void PopToLastState() {
        // Needs an earlier entry; a single entry that is the current Stack state itself leaves
        // nowhere to go back to.
        if (m_stateStack.Count <= 0 || (m_stateStack.Count == 1 && ((FSMState) m_states[m_currentState]).Stack)) {
            Debug.Log("The state stack is empty. Cannot go back to any state");
            return;
        }
        // Drops the current state's own entry, then pops the previous one, which SetState pushes
        // again if it is a Stack state. From C with stack [C,B,A], the machine moves to B with
        // stack [B,A].
        if (((FSMState) m_states[m_currentState]).Stack) {
            m_stateStack.RemoveAt(0);
        }
        int newState = (int) m_stateStack[0];
        m_stateStack.RemoveAt(0);
        SetState(newState);
    }

    //---------------------------------------------------------------

    public string Name { get; set; }

    /// <summary>
    /// Id that most recently passed the range check in SetState; it is set before the leave and
    /// enter delegates run.
    /// </summary>
    public int NewState { get; private set; }
}
}
