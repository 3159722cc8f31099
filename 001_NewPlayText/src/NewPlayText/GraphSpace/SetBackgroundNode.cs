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
        [Output(connectionType: ConnectionType.Multiple)] public Empty Output;

        public Sprite BackgroundImg;

        public override object GetValue(NodePort port)
        {
            return null;
        }

        public Node MoveBack()
        {
            // Follows the first input link, for SyncBackward's walk back to the start.
            NodePort backPort = GetInputPort(nameof(Input));
            if (backPort.IsConnected)
            {
                return backPort.Connection.node;
            }
            return null;
        }

        public Node MoveNext()
        {
            NodePort outputPort = GetOutputPort(nameof(Output));
            if (outputPort.IsConnected)
            {
                Node tmpNode = outputPort.Connection.node;
                // A connected node that fails this check ends the path, the same as no connection.
                if (DialogueGraph.IsVaildNodeForMoveNext(tmpNode))
                {
                    return tmpNode;
                }
            }
            return null;
        }
    }
}
