using XNode;

namespace NewPlayText.GraphSpace
{
    /// <summary>
    /// Ends this graph by starting NextGraph, at once or behind a black screen. There is no output
    /// port: nothing follows this node.
    /// </summary>
    [CreateNodeMenu("Control/Jump To Graph")]
    [NodeWidth(280)]
    [NodeTint("#FF6347")]
    public class JumpToGraphNode : Node
    {
        public enum JumpType
        {
            DirectlyJump,
            BlackScreen,
        }

        [Input] public Empty Input;

        public JumpType jumpType;
        public DialogueGraph NextGraph;

        public override object GetValue(NodePort port)
        {
            return null;
        }

        public Node MoveBack()
        {
            return DialogueGraph.MoveBack(GetInputPort(nameof(Input)));
        }
    }
}
