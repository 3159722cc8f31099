/*
 * Holds back board input while a dialogue graph plays. The projector is disabled at Start, the
 * graph starts after 0.5 seconds, and the projector is re-enabled when the graph finishes.
 */
using DG.Tweening;
using NewPlayText;
using NewPlayText.GraphSpace;
using Telvelor.Framework;
using UnityEngine;

namespace Telvelor.Gameplay
{
    public class ShowDialogue : MonoBehaviour
    {
        public MouseClickProjector projector;
        public DialogueGraph dialogueGraph;
        private void Start()
        {
            projector.enabled = false;
            DOVirtual.DelayedCall(0.5f, () =>
            {
                SingletonBaseInScene<PlayText>.I().StartPlayGraph(dialogueGraph);
                SingletonBaseInScene<PlayText>.I().AddOnGraphFinishedAction(OnGraphFinished);
            });
        }

        private void OnGraphFinished()
        {
            // The handler removes itself, so later graph endings don't run it again.
            SingletonBaseInScene<PlayText>.I().RemoveOnGraphFinishedAction(OnGraphFinished);
            projector.enabled = true;
        }
    }
}
