/*
 * Multi-cell converter piece that registers itself on the grid, describes its footprint cell by
 * cell, and switches its output ports on or off whenever the all-inputs-connected state changes.
 * Update polls the in ports each frame; on a change it toggles every out port and asks gridHolder
 * to clear lines attached to it. Port-head methods translate world grid coordinates into the
 * unit's local frame, relative to Pos_X and Pos_Y, before locating the matching port.
 */
using Telvelor.Framework;
using System.Collections.Generic;
using UnityEngine;

namespace Telvelor.Gameplay
{
    public class ConverterUnit : UnitBase
    {
        [Header("Reference")]
        public List<ConverterInPort> converterInPorts = new List<ConverterInPort>();
        public List<ConverterOutPort> converterOutPorts = new List<ConverterOutPort>();


        /// <summary>
        /// Last state pushed to the out ports; it starts false, so the out ports are first touched
        /// when all inputs report connected.
        /// </summary>
        private bool lastIsAllConnected = false;
        private void Awake()
        {
            RegisterSelfToHolder();
        }


        private void Update()
        {
            bool isConnect = GetIsConverterInPortAllConnect();
            // Acting only on a change keeps connected lines from being cleared every frame.
            // Example: inputs stay connected for many frames, but only the first of them toggles
            // the out ports.
            if (lastIsAllConnected == isConnect) return;

            lastIsAllConnected = isConnect;
            foreach (var outPort in converterOutPorts)
            {
                outPort.SetIsActive(isConnect);
                // Clearing on both activation and deactivation drops any line drawn from this out
                // port under the previous state.
                gridHolder.ClearOutPortConnectedLine(this, outPort);
            }
        }
        public override void RegisterSelfToHolder()
        {
            var gridData = new UnitOnGridData
            {
                unitType = UnitType.ConverterUnit,
                unit = this
            };
            gridHolder.PlaceUnit(gridData);
        }

        public override SingleGirdData[,] getGridDatas()
        {
            // One JObject instance is shared by every body cell.
            var data = new Newtonsoft.Json.Linq.JObject();

            var temp = new SingleGirdData[Size_Width, Size_Height];

            for (int i = 0; i < Size_Width; i++)
            {
                for (int j = 0; j < Size_Height; j++)
                {
                    temp[i, j] = new SingleGirdData()
                    {
                        singleGridType = SingleGridType.ConverterBody,
                        GridData = data,
                    };
                }
            }

            // Ports overwrite body cells at their local position; out ports are written after in
            // ports, so an out port on the same cell as an in port wins. A port outside the
            // Size_Width by Size_Height area throws IndexOutOfRangeException.
            foreach (var inPort in converterInPorts)
            {
                var portJson = new Newtonsoft.Json.Linq.JObject();
                portJson.Add("LineName", inPort.LineName);

                temp[inPort.Pos_X, inPort.Pos_Y] = new SingleGirdData()
                {
                    singleGridType = SingleGridType.ConverterInPoint,
                    GridData = portJson,
                };
            }

            foreach (var outPort in converterOutPorts)
            {
                var portJson = new Newtonsoft.Json.Linq.JObject();
                portJson.Add("LineName", outPort.LineName);
                temp[outPort.Pos_X, outPort.Pos_Y] = new SingleGirdData()
                {
                    singleGridType = SingleGridType.ConverterOutPoint,
                    GridData = portJson,
                };
            }

            return temp;
        }


        public void SetInPortHeadVisible(Vector2Int worldGridPos, PortDirection direction, bool isVisible)
        {
            // Example: unit at Pos (4, 2) and world cell (5, 3) give local (1, 1), matched against
            // each port's Pos_X and Pos_Y. If no port sits there, nothing changes.
            var localGridPos = worldGridPos - new Vector2Int(Pos_X, Pos_Y);

            var port = converterInPorts.Find(p => p.Pos_X == localGridPos.x && p.Pos_Y == localGridPos.y);
            if (port == null) return;

            port.SetPortHeadVisible(direction, isVisible);
        }

        public void SetOutPortHeadVisible(Vector2Int worldGridPos, PortDirection direction, bool isVisible)
        {
            var localGridPos = worldGridPos - new Vector2Int(Pos_X, Pos_Y);

            var port = converterOutPorts.Find(p => p.Pos_X == localGridPos.x && p.Pos_Y == localGridPos.y);
            if (port == null) return;

            port.SetPortHeadVisible(direction, isVisible);
        }

        /// <summary>
        /// Same lookup as SetOutPortHeadVisible, but it toggles the port's virtual head instead of
        /// its real one.
        /// </summary>
        public void SetVirtualOutPortHeadVisible(Vector2Int worldGridPos, PortDirection direction, bool isVisible)
        {
            var localGridPos = worldGridPos - new Vector2Int(Pos_X, Pos_Y);

            var port = converterOutPorts.Find(p => p.Pos_X == localGridPos.x && p.Pos_Y == localGridPos.y);
            if (port == null) return;

            port.SetVirtualPortHeadVisible(direction, isVisible);
        }

        public void SetAllVirtualPortHeadInvisible()
        {
            foreach (var port in converterOutPorts)
            {
                port.SetVirtualPortHeadVisible(PortDirection.Left, false);
                port.SetVirtualPortHeadVisible(PortDirection.Right, false);
                port.SetVirtualPortHeadVisible(PortDirection.Top, false);
                port.SetVirtualPortHeadVisible(PortDirection.Bottom, false);
            }
        }

        /// <summary>
        /// Returns true for an empty list, so a converter without in ports counts as connected and
        /// turns its outputs on in the first Update.
        /// </summary>
        public bool GetIsConverterInPortAllConnect()
        {
            foreach (var port in converterInPorts)
            {
                if (port.IsConnected == false) return false;
            }
            return true;
        }
    }
}
