using XNode;

namespace NewPlayText.GraphSpace
{
    /// <summary>
    /// The dialogue holds here until code starts another graph. There is no output port, so code
    /// that goes on from here ends the graph.
    /// </summary>
    [CreateNodeMenu("Control/Receive From Code")]
    [NodeWidth(200)]
    [NodeTint("#FF6347")]
    public class ReceiveFromCode : Node
    {
        [Input] public Empty Input;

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
            return null;
        }
    }
}
