namespace Telvelor.Framework
{
    public abstract class FSMState
    {
        public FSMBlackboard blackboard;

        public abstract void OnEnter(FSMState prevState);

        public abstract void OnExit(FSMState nextState);

        public abstract void Update();
    }

    /// <summary>
    /// Holds the current state. Asking for the current state again does nothing unless reenter is
    /// set, so consecutive nodes of one kind can run their state again.
    /// </summary>
    public class FSMBlackboard
    {
        public FSMState currState { get; private set; }

        public void SetCurrState(FSMState state, bool reenter = false)
        {
            if (state == currState && !reenter)
            {
                return;
            }
            FSMState prevState = currState;
            if (prevState != null)
            {
                prevState.OnExit(state);
            }
            currState = state;
            state.OnEnter(prevState);
        }

        public void UpdateTick()
        {
            if (currState != null)
            {
                currState.Update();
            }
        }
    }
}
