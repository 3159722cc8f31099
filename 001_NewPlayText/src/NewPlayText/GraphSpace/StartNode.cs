using XNode;

namespace NewPlayText.GraphSpace
{
    /// <summary>
    /// Where a language's dialogue begins. PlayText picks it by Language and moves off it at once,
    /// so it is never executed.
    /// </summary>
    [CreateNodeMenu("Dialogue/Start")]
    [NodeWidth(200)]
    [NodeTint("#2E8B57")]
    public class StartNode : Node
    {
        [Output(connectionType: ConnectionType.Multiple)] public Empty Output;

        /// <summary>
        /// Matched against PlayText's language, "English" or "中文".
        /// </summary>
        public string Language = string.Empty;

        public override object GetValue(NodePort port)
        {
            return null;
        }

        public Node MoveNext()
        {
            return DialogueGraph.MoveNext(GetOutputPort(nameof(Output)));
        }
    }
}
