/*
 * Hands the assigned dialogue graph to PlayText.I() for playback once, in Unity's Start callback.
 */
using NewPlayText;
using NewPlayText.GraphSpace;
using Telvelor.Framework;
using UnityEngine;

namespace Telvelor.Gameplay
{
    public class DialogSceneStarter : MonoBehaviour
    {
        /// <summary>
        /// Set in the Inspector and passed unchanged to StartPlayGraph.
        /// </summary>
        public DialogueGraph dialogueGraph;

        private void Start()
        {
            PlayText.I().StartPlayGraph(dialogueGraph);
        }
    }
}
