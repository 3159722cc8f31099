/*
 * Single-cell end point that registers on the grid, reports its line name as grid data, shows port
 * heads per side, and tweens its material colour when its connection to a start point changes.
 */
using DG.Tweening;
using Newtonsoft.Json.Linq;
using Telvelor.Framework;
using UnityEngine;

namespace Telvelor.Gameplay
{
    public class EndPointUnit : UnitBase
    {
        [Header("Property")]
        public string LineName = "RED";

        [ColorUsage(true, true)] public Color DeactiveColor = Color.white;
        [ColorUsage(true, true)] public Color ActiveColor = Color.white;
        [ColorUsage(true, true)] public Color HighlightColor = Color.white;

        [Header("Reference")]
        public Renderer myRenderer;

        public GameObject TopPort;
        public GameObject LeftPort;
        public GameObject BottomPort;
        public GameObject RightPort;


        private bool m_isConnectToStart = false;

        /// <summary>
        /// Per-instance material taken from myRenderer.material, so colour changes affect only this
        /// end point.
        /// </summary>
        private Material cachedMaterial;
        private Tween ColorTween;
        private void Awake()
        {
            RegisterSelfToHolder();
            cachedMaterial = myRenderer.material;
            // Scanning stays off here, unlike StartPointUnit, which starts it at 1.
            cachedMaterial.SetFloat("_IsScaning", 0);
        }

 

        public override void RegisterSelfToHolder()
        {
            var gridData = new UnitOnGridData
            {
                unitType = UnitType.EndUnit,
                unit = this
            };
            gridHolder.PlaceUnit(gridData);
        }


        public override SingleGirdData[,] getGridDatas()
        {
            var data = new JObject();
            data.Add("LineName", LineName);

            var temp = new SingleGirdData[1, 1];

            temp[0, 0] = new SingleGirdData()
            {
                singleGridType = SingleGridType.EndPoint,
                GridData = data,
            };

            return temp;
        }

        /// <summary>
        /// Enum values outside the four sides fall to default and change nothing.
        /// </summary>
        public void SetPortHeadVisible(PortDirection direction, bool isVisible)
        {
            switch (direction)
            {
                case PortDirection.Top:
                    TopPort.SetActive(isVisible);
                    break;
                case PortDirection.Left:
                    LeftPort.SetActive(isVisible);
                    break;
                case PortDirection.Bottom:
                    BottomPort.SetActive(isVisible);
                    break;
                case PortDirection.Right:
                    RightPort.SetActive(isVisible);
                    break;
                default:
                    break;
            }
        }


        public void SetIsConnectToStart(bool isConnectToStart)
        {
            // A repeated state is ignored, so calls made every frame do not restart a running
            // tween.
            if (m_isConnectToStart == isConnectToStart) return;

            // Killing the previous tween first stops two tweens from writing _Color at once.
            if (ColorTween != null) ColorTween.Kill();

            m_isConnectToStart = isConnectToStart;

            // Connecting flashes from HighlightColor down to ActiveColor over one second;
            // disconnecting fades from ActiveColor to DeactiveColor in 0.2 seconds, both with
            // InQuart easing.
            if (isConnectToStart)
            {
                ColorTween = DOVirtual.Color(HighlightColor, ActiveColor, 1.0f, color =>
                {
                    cachedMaterial.SetColor("_Color", color);
                }).SetEase(Ease.InQuart);
            }
            else
            {
                ColorTween = DOVirtual.Color(ActiveColor, DeactiveColor, 0.2f, color =>
                {
                    cachedMaterial.SetColor("_Color", color);
                }).SetEase(Ease.InQuart);
            }

        }
    }
}
