using FMODUnity;
using XNode;

namespace NewPlayText.GraphSpace
{
    /// <summary>
    /// Plays BGM, or stops the music playing. Runs at once and moves on.
    /// </summary>
    [CreateNodeMenu("Control/Set BGM")]
    [NodeWidth(280)]
    [NodeTint("#FF6347")]
    public class SetBGMNode : Node
    {
        [Input] public Empty Input;
        [Output(connectionType: ConnectionType.Multiple)] public Empty Output;

        public BGMNodeControlType controlType;

        /// <summary>
        /// Used only by Play.
        /// </summary>
        public EventReference BGM;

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
