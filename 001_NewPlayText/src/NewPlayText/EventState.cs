/*
 * Holds playback while the current node is an EventNode; its handlers do nothing, so leaving it
 * needs another SetCurrState call.
 */
using Telvelor.Framework;
using UnityEngine;

namespace NewPlayText
{
    public class EventState : FSMState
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
