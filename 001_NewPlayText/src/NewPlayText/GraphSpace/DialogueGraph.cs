using UnityEngine;
using XNode;

namespace NewPlayText.GraphSpace
{
    /// <summary>
    /// A dialogue: its nodes, with one StartNode per language, and the profile whose variables
    /// fill the dialogue's text.
    /// </summary>
    [CreateAssetMenu]
    public class DialogueGraph : NodeGraph
    {
        public DialogueProfile profile = new DialogueProfile();

        public DialogueProfile GetProfile()
        {
            return profile;
        }

        /// <summary>
        /// The StartNode whose Language equals the one given, or null if the graph has none.
        /// </summary>
        public StartNode GetStartPoint(string language)
        {
            foreach (Node node in nodes)
            {
                StartNode startNode = node as StartNode;
                if (startNode != null && startNode.Language == language)
                {
                    return startNode;
                }
            }
            return null;
        }

        /// <summary>
        /// Moving forward stops at a missing node and at a StartNode, so one language's path
        /// never runs into another's start.
        /// </summary>
        public static bool IsVaildNodeForMoveNext(Node node)
        {
            if (node == null)
            {
                return false;
            }
            if (node is StartNode)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Follows the input port's first link, for SyncBackward's walk back to the start.
        /// </summary>
        public static Node MoveBack(NodePort inputPort)
        {
            if (inputPort.IsConnected)
            {
                return inputPort.Connection.node;
            }
            return null;
        }

        /// <summary>
        /// Follows the output port's first link. A missing port, no link, or a linked node that
        /// fails IsVaildNodeForMoveNext all end the path.
        /// </summary>
        public static Node MoveNext(NodePort outputPort)
        {
            if (outputPort != null && outputPort.IsConnected)
            {
                Node tmpNode = outputPort.Connection.node;
                if (IsVaildNodeForMoveNext(tmpNode))
                {
                    return tmpNode;
                }
            }
            return null;
        }
    }
}
