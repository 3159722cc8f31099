/*
 * Waits for a deadline, then runs OnWaitFinish once. Clearing the callback afterward stops
 * repeats, and a null callback turns the state into a plain hold.
 */
using Telvelor.Framework;
using System;
using UnityEngine;

namespace NewPlayText
{
    public class WaitState : FSMState
    {
        public PlayText playText;

        public float WaitUntilTime;
        public Action OnWaitFinish;

        public override void OnEnter(FSMState prevState)
        {
            
        }

        public override void OnExit(FSMState nextState)
        {
            
        }

        public override void Update()
        {
            // The comparison is strict, so the callback fires on the first frame after
            // WaitUntilTime.
            if(WaitUntilTime < Time.timeSinceLevelLoad && OnWaitFinish != null)
            {
                Debug.Log("Trigger");
                OnWaitFinish?.Invoke();
                OnWaitFinish = null;
            }
        }
    }
}
