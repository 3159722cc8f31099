/*
 * A display node whose only data is the sprite to show. It joins a path through one input and one
 * output, and walks the graph through DialogueGraph's static helpers.
 */
using UnityEngine;
using XNode;

namespace NewPlayText.GraphSpace
{
    /// <summary>
    /// Changes the background image. Runs at once and moves on.
    /// </summary>
    [CreateNodeMenu("Display/Set Background")]
    [NodeWidth(240)]
    [NodeTint("#4682B4")]
    public class SetBackgroundNode : Node
    {
        [Input] public Empty Input;
        /// <summary>
        /// Multiple lets several links leave this port, but MoveNext follows only the first of
        /// them.
        /// </summary>
        [Output(connectionType: ConnectionType.Multiple)] public Empty Output;

        public Sprite BackgroundImg;

        public override object GetValue(NodePort port)
        {
            return null;
        }

        public Node MoveBack()
        {
            return DialogueGraph.MoveBack(GetInputPort(nameof(Input)));
        }

        public Node MoveNext()
        {
            return DialogueGraph.MoveNext(GetOutputPort(nameof(Output)));
        }
    }
}
