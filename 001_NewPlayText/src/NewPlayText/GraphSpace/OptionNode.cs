using System;
using System.Collections.Generic;
using XNode;

namespace NewPlayText.GraphSpace
{
    /// <summary>
    /// A choice. Option i leads on through its own output port, "Options i", added to the node
    /// with AddDynamicOutput as the option is made.
    /// </summary>
    [CreateNodeMenu("Dialogue/Option")]
    [NodeWidth(320)]
    [NodeTint("#6A5ACD")]
    public class OptionNode : Node
    {
        [Serializable]
        public class Option
        {
            public string Text = string.Empty;
        }

        [Input] public Empty Input;

        public List<Option> Options = new List<Option>();

        public override object GetValue(NodePort port)
        {
            return null;
        }

        public Node MoveBack()
        {
            return DialogueGraph.MoveBack(GetInputPort(nameof(Input)));
        }

        /// <summary>
        /// Follows the chosen option's first link.
        /// </summary>
        public Node MoveNext(int index)
        {
            // Each option has its own output port, "Options 0", "Options 1" and so on.
            return DialogueGraph.MoveNext(GetOutputPort(nameof(Options) + " " + index));
        }
    }
}
