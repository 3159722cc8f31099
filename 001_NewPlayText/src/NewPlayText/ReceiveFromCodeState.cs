/*
 * Holds playback on a ReceiveFromCode node; its handlers do nothing, so leaving depends on another
 * SetCurrState or GoNextNode call.
 */
using Telvelor.Framework;
using UnityEngine;

namespace NewPlayText
{
    public class ReceiveFromCodeState : FSMState
    {
        public PlayText playText;
        public override void OnEnter(FSMState prevState)
        {
            
        }

        public override void OnExit(FSMState nextState)
        {
            
        }

        public override void Update()
        {
            
        }
    }
}
