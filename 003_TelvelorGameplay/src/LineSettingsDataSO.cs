/*
 * Asset holding the line colour sets: one entry per line name in lineColorDatas, plus
 * InvalidLineColor. Each set has edge, base and wire colours, and all three allow HDR values.
 */
using System.Collections.Generic;
using Telvelor.Framework;
using UnityEngine;

namespace Telvelor.Gameplay
{
    public class LineSettingsDataSO : ScriptableObject
    {
        public LineColorData InvalidLineColor;
        public List<LineColorData> lineColorDatas = new List<LineColorData>();
    }

    [System.Serializable]
    public class LineColorData
    {
        public string LineName;
        [ColorUsage(true, true)]
        public Color LineEdgeColor;
        [ColorUsage(true, true)]
        public Color LineBaseColor;
        [ColorUsage(true, true)]
        public Color LineWireColor;
    }
}
