/*
 * Behaves like the other pass-through node kinds: MoveBack and MoveNext hand this node's own ports
 * to DialogueGraph's static helpers, so the rules for walking the graph stay in one place.
 */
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
            return DialogueGraph.MoveBack(GetInputPort(nameof(Input)));
        }

        public Node MoveNext()
        {
            // Null when Output has no link or its first link leads to a StartNode.
            return DialogueGraph.MoveNext(GetOutputPort(nameof(Output)));
        }
    }
}
