/*
 * Graph node that plays one FMOD event: PlayText sends Audio to AudioMgr when it reaches the node
 * and moves straight on without waiting.
 */
using FMODUnity;
using NewPlayText.GraphSpace;
using UnityEngine;
using XNode;

namespace NewPlayText
{
    [CreateNodeMenu("Control/Play Audio")]
    [NodeWidth(280)]
    [NodeTint("#FF6347")]
    public class PlayAudioNode : Node
    {
        [Input] public Empty Input;
        [Output(connectionType: ConnectionType.Multiple)] public Empty Output;
        public EventReference Audio;

        /// <summary>
        /// Ports only carry links, not values, so every port reads as null.
        /// </summary>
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
                // A linked target that IsVaildNodeForMoveNext rejects yields null, which PlayText
                // treats as the end of the graph.
                if (DialogueGraph.IsVaildNodeForMoveNext(tmpNode))
                {
                    return tmpNode;
                }
            }
            return null;
        }
    }

}
