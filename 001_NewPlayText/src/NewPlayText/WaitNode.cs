/*
 * Graph node that pauses playback: PlayText turns WaitTime into a deadline for WaitState and calls
 * GoNextNode once it passes. MoveBack and MoveNext follow the Input and Output links. Both return
 * null when there is no link, and MoveNext also returns null for a target that DialogueGraph
 * rejects.
 */
using Newtonsoft.Json.Linq;
using NewPlayText.GraphSpace;
using UnityEngine;
using XNode;

namespace NewPlayText
{
    [CreateNodeMenu("Control/Wait Seconds")]
    [NodeWidth(200)]
    [NodeTint("#FF6347")]
    public class WaitNode : Node
    {
        [Input] public Empty Input;
        [Output(connectionType: ConnectionType.Multiple)] public Empty Output;

        /// <summary>
        /// Seconds added to Time.timeSinceLevelLoad; with the default of 1 at time 3.0, playback
        /// resumes on the first frame after 4.0.
        /// </summary>
        public float WaitTime = 1;

        public override object GetValue(NodePort port)
        {
            return null;
        }

        public Node MoveBack()
        {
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
                if (DialogueGraph.IsVaildNodeForMoveNext(tmpNode))
                {
                    return tmpNode;
                }
            }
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
            // Sent as a number under the key "WaitTime" for the UI side of the node.
            nodeJsonData.NodeData.Add(nameof(WaitTime), WaitTime);
            return nodeJsonData;
        }

        public override bool DeserializeJsonData(NodeJsonData jsonData)
        {
            return true;
        }
        #endregion
    }
}
