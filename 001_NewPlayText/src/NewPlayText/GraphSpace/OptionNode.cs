using System;
using System.Collections.Generic;
using XNode;

namespace NewPlayText.GraphSpace
{
    /// <summary>
    /// A choice. Option i leads on through its own output port, "Options i", which GetOptionPort
    /// makes the first time it is asked for.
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

        /// <summary>
        /// The output port of option index, made with AddDynamicOutput if it doesn't exist yet.
        /// Null when there is no such option.
        /// </summary>
        public NodePort GetOptionPort(int index)
        {
            if (index < 0 || index >= Options.Count)
            {
                return null;
            }
            string portName = nameof(Options) + " " + index;
            NodePort port = GetOutputPort(portName);
            if (port == null)
            {
                port = AddDynamicOutput(typeof(Empty), ConnectionType.Multiple, portName);
            }
            return port;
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

        /// <summary>
        /// Follows the chosen option's first link.
        /// </summary>
        public Node MoveNext(int index)
        {
            NodePort outputPort = GetOptionPort(index);
            if (outputPort != null && outputPort.IsConnected)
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
