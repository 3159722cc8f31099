using XNode;

namespace NewPlayText.GraphSpace
{
    /// <summary>
    /// Hands the dialogue to EventState, which holds it here.
    /// </summary>
    [CreateNodeMenu("Control/Event")]
    [NodeWidth(200)]
    [NodeTint("#FF6347")]
    public class EventNode : Node
    {
        [Input] public Empty Input;
        [Output(connectionType: ConnectionType.Multiple)] public Empty Output;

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
