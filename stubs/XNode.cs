// Stand-in for xNode, the node graph package the dialogue graphs are built on. The package itself
// can't be had here: this holds nodes in a graph, makes their ports from the fields marked [Input]
// and [Output], and links ports to each other. The editor side (menus, width, tint) is kept only as
// attributes. It also carries what the game added to its copy of xNode: a GUID per node and the
// node's JSON data.
using System;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace XNode
{
    public enum ConnectionType
    {
        /// <summary>The port keeps every link made to it.</summary>
        Multiple,
        /// <summary>A new link replaces the port's old one.</summary>
        Override,
    }

    public class NodeGraph : ScriptableObject
    {
        public List<Node> nodes = new List<Node>();

        public T AddNode<T>() where T : Node
        {
            T node = CreateInstance<T>();
            node.graph = this;
            nodes.Add(node);
            return node;
        }
    }

    public class Node : ScriptableObject
    {
        public NodeGraph graph;

        /// <summary>
        /// Added by the game: names the node in its JSON data. Each node gets a new one.
        /// </summary>
        public string NodeGUID = Guid.NewGuid().ToString();

        // Made on first use, from the fields marked [Input] or [Output]; dynamic ports join later.
        Dictionary<string, NodePort> ports;

        public NodePort GetPort(string fieldName)
        {
            if (fieldName == null)
            {
                return null;
            }
            NodePort port;
            Ports.TryGetValue(fieldName, out port);
            return port;
        }

        public NodePort GetInputPort(string fieldName)
        {
            NodePort port = GetPort(fieldName);
            if (port != null && port.IsInput)
            {
                return port;
            }
            return null;
        }

        public NodePort GetOutputPort(string fieldName)
        {
            NodePort port = GetPort(fieldName);
            if (port != null && port.IsOutput)
            {
                return port;
            }
            return null;
        }

        /// <summary>
        /// Adds an output port named fieldName, with no field behind it.
        /// </summary>
        public NodePort AddDynamicOutput(Type type, ConnectionType connectionType = ConnectionType.Multiple, string fieldName = null)
        {
            NodePort port = new NodePort(this, false, connectionType);
            Ports.Add(fieldName, port);
            return port;
        }

        public virtual object GetValue(NodePort port)
        {
            return null;
        }

        /// <summary>
        /// Added by the game: the node's data for the UI. The base gives only the GUID and type.
        /// </summary>
        public virtual NodeJsonData GetNodeJsonData()
        {
            return new NodeJsonData
            {
                NodeGUID = NodeGUID,
                NodeType = GetType().ToString(),
            };
        }

        /// <summary>
        /// Added by the game: reads the node's data back. The base accepts anything.
        /// </summary>
        public virtual bool DeserializeJsonData(NodeJsonData jsonData)
        {
            return true;
        }

        Dictionary<string, NodePort> Ports
        {
            get
            {
                if (ports == null)
                {
                    ports = MakeFieldPorts();
                }
                return ports;
            }
        }

        Dictionary<string, NodePort> MakeFieldPorts()
        {
            Dictionary<string, NodePort> made = new Dictionary<string, NodePort>();
            foreach (FieldInfo info in GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                if (info.IsDefined(typeof(InputAttribute), true))
                {
                    made[info.Name] = new NodePort(this, true, ConnectionType.Multiple);
                    continue;
                }
                OutputAttribute output = info.GetCustomAttribute<OutputAttribute>(true);
                if (output != null)
                {
                    made[info.Name] = new NodePort(this, false, output.connectionType);
                }
            }
            return made;
        }
    }

    public class NodePort
    {
        readonly List<NodePort> connections = new List<NodePort>();
        readonly ConnectionType connectionType;

        internal NodePort(Node node, bool isInput, ConnectionType connectionType)
        {
            this.node = node;
            IsInput = isInput;
            this.connectionType = connectionType;
        }

        public Node node { get; }

        public bool IsInput { get; }

        public bool IsOutput
        {
            get { return !IsInput; }
        }

        public bool IsConnected
        {
            get { return connections.Count > 0; }
        }

        /// <summary>
        /// The first port linked to this one, or null.
        /// </summary>
        public NodePort Connection
        {
            get { return connections.Count > 0 ? connections[0] : null; }
        }

        /// <summary>
        /// Links this output and an input, both ways. A side of ConnectionType.Override first
        /// drops the link it had.
        /// </summary>
        public void Connect(NodePort port)
        {
            if (connections.Contains(port))
            {
                return;
            }

            if (connectionType == ConnectionType.Override)
            {
                ClearConnections();
            }
            if (port.connectionType == ConnectionType.Override)
            {
                port.ClearConnections();
            }
            connections.Add(port);
            port.connections.Add(this);
        }

        void ClearConnections()
        {
            foreach (NodePort other in connections)
            {
                other.connections.Remove(this);
            }
            connections.Clear();
        }
    }

    /// <summary>
    /// Added by the game: what a node hands to the UI as JSON.
    /// </summary>
    public class NodeJsonData
    {
        public string NodeGUID;
        public string NodeType;
        public JObject NodeData = new JObject();
    }

    /// <summary>
    /// Marks a field as an input port. Inputs keep every link.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class InputAttribute : Attribute
    {
    }

    /// <summary>
    /// Marks a field as an output port.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class OutputAttribute : Attribute
    {
        public ConnectionType connectionType;

        public OutputAttribute(ConnectionType connectionType = ConnectionType.Multiple)
        {
            this.connectionType = connectionType;
        }
    }

    /// <summary>
    /// Editor only: where the node appears in the graph's create menu.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class CreateNodeMenuAttribute : Attribute
    {
        public CreateNodeMenuAttribute(string menuName) { }
    }

    /// <summary>
    /// Editor only: the node's width in the graph window.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class NodeWidthAttribute : Attribute
    {
        public NodeWidthAttribute(int width) { }
    }

    /// <summary>
    /// Editor only: the node's colour in the graph window, as "#RRGGBB".
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class NodeTintAttribute : Attribute
    {
        public NodeTintAttribute(string hex) { }
    }
}
