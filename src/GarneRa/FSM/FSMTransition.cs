/*
 * A guarded edge: once its predicate returns true, the machine moves to TargetState, first passing
 * through InterState unless that is -1.
 */
namespace GarneRa.FSM {
//***********************************************************************
public class FSMTransition {
    #region Delegates

    public delegate bool TransitionDelegate();

    #endregion

    public TransitionDelegate TransDelegate { get; set; }

    public int TargetState { get; set; }

    public int InterState { get; set; }
}
}
