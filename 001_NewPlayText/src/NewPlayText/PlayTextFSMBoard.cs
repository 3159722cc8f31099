/*
 * Owns one instance of each playback state and wires them to the PlayText that drives them. Setup
 * gives every state the same PlayText and this board, then enters OFF. It has to run before the
 * first UpdateTick, and PlayText.Awake guarantees this.
 */
using Telvelor.Framework;

namespace NewPlayText
{
    public class PlayTextFSMBoard : FSMBlackboard
    {
        public void Setup(PlayText playText)
        {
            oFFState.playText = playText;
            oFFState.blackboard = this;

            dialogState.playText = playText;
            dialogState.blackboard = this;

            optionState.playText = playText;
            optionState.blackboard = this;

            eventState.playText = playText;
            eventState.blackboard = this;

            receiveFromCodeState.playText = playText;
            receiveFromCodeState.blackboard = this;

            waitState.playText = playText;
            waitState.blackboard = this;

            // Starting in OFF runs its OnEnter, so the dialogue UI begins faded out and
            // unclickable.
            SetCurrState(oFFState, false);
        }

        //ALL State
        public OFFState oFFState = new OFFState();
        public DialogState dialogState = new DialogState();
        public OptionState optionState = new OptionState();
        public EventState eventState = new EventState();
        public ReceiveFromCodeState receiveFromCodeState = new ReceiveFromCodeState();
        public WaitState waitState = new WaitState();
    }
}
