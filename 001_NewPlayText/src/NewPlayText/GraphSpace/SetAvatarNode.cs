using XNode;

namespace NewPlayText.GraphSpace
{
    /// <summary>
    /// Shows a speaker's avatar with one of their expressions, or hides it. Runs at once and moves
    /// on.
    /// </summary>
    [CreateNodeMenu("Display/Set Avatar")]
    [NodeWidth(280)]
    [NodeTint("#4682B4")]
    public class SetAvatarNode : Node
    {
        public enum AvatarControlType
        {
            Show,
            Hide,
        }

        [Input] public Empty Input;
        [Output(connectionType: ConnectionType.Multiple)] public Empty Output;

        public TalkingPerson talkingPerson;

        /// <summary>
        /// Matched by exact name against talkingPerson's expressions.
        /// </summary>
        public string Expression = string.Empty;

        public AvatarControlType avatarControlType;
        public AvatarPosition avatarPosition;
        public AvatarAnimation animation;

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
