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
    }
}
