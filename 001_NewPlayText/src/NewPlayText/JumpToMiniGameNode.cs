/*
 * Graph node that ends a dialogue path by handing off to a mini game: PlayText reads MiniGameType
 * when it reaches this node, and MoveNext returns null so nothing follows it.
 */
using Newtonsoft.Json.Linq;
using NewPlayText.GraphSpace;
using UnityEngine;
using XNode;

namespace NewPlayText
{
    [CreateNodeMenu("Control/Jump To Mini Game")]
    [NodeWidth(320)]
    [NodeTint("#FF6347")]
    public class JumpToMiniGameNode : Node
    {
        [Input]
        public Empty Input;
        public MiniGameType MiniGameType;

        public override object GetValue(NodePort port)
        {
            return null;
        }

        public Node MoveBack()
        {
            // Returns the node wired into Input, or null when unlinked; SyncBackward uses this to
            // walk toward the start.
            NodePort backPort = GetInputPort(nameof(Input));
            if (backPort.IsConnected)
            {
                return backPort.Connection.node;
            }
            return null;
        }

        //终末结局
        public Node MoveNext()
        {
            return null;
        }

        #region Talk To UI
        public override NodeJsonData GetNodeJsonData()
        {
            NodeJsonData nodeJsonData = new NodeJsonData
            {
                NodeGUID = NodeGUID,
                NodeType = GetType().ToString(),
            };
            // Stored as the enum's name, for example HackingMinGame.
            nodeJsonData.NodeData.Add(nameof(MiniGameType), MiniGameType.ToString());
            return nodeJsonData;
        }

        public override bool DeserializeJsonData(NodeJsonData jsonData)
        {
            return true;
        }
        #endregion
    }
}
