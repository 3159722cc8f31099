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
