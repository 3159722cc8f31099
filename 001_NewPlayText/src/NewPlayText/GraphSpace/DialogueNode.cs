using System.Text.RegularExpressions;
using XNode;

namespace NewPlayText.GraphSpace
{
    /// <summary>
    /// A line said by TalkingPerson. DialogState types it out and waits for input.
    /// </summary>
    [CreateNodeMenu("Dialogue/Dialogue")]
    [NodeWidth(320)]
    [NodeTint("#6A5ACD")]
    public class DialogueNode : Node
    {
        // A {Variable} placeholder: braces around a name holding no brace.
        static readonly Regex VariablePattern = new Regex(@"\{([^{}]+)\}");

        [Input] public Empty Input;
        [Output(connectionType: ConnectionType.Multiple)] public Empty Output;

        public TalkingPerson TalkingPerson;

        /// <summary>
        /// May hold {Variable} placeholders, filled from the graph's profile by currDialogText.
        /// </summary>
        public string DialogText = string.Empty;

        /// <summary>
        /// DialogText with each {Variable} replaced by its value in the graph's profile for
        /// PlayText's language. A placeholder the profile has no value for stays as written. For
        /// example, "Hi {UserName}" with UserName set to "Ann" gives "Hi Ann".
        /// </summary>
        public string currDialogText
        {
            get
            {
                DialogueProfile profile = (graph as DialogueGraph).GetProfile();
                return VariablePattern.Replace(DialogText, match => profile.GetValue(match.Groups[1].Value, PlayText.I().Language) ?? match.Value);
            }
        }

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
