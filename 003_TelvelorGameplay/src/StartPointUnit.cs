/*
 * Single-cell start point that registers on the grid, reports its line name and manages port heads
 * on each side in two layers: real heads that reflect actual connections, and virtual heads shown
 * temporarily on top. It also tweens its material colour and toggles a scanning flag when its
 * connection to an end point changes.
 */
using DG.Tweening;
using Newtonsoft.Json.Linq;
using Telvelor.Framework;
using System.Collections.Generic;
using UnityEngine;

namespace Telvelor.Gameplay
{
    public class StartPointUnit : UnitBase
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

        /// <summary>
        /// Real visibility per side, as last set by SetPortHeadVisible; virtual heads read it back
        /// when they hide.
        /// </summary>
        private Dictionary<PortDirection, bool> cachedIsConn = new Dictionary<PortDirection, bool>();

        private bool m_isConnectToEnd = false;

        private Material cachedMaterial;
        private Tween ColorTween;
        private void Awake()
        {
            RegisterSelfToHolder();
            cachedMaterial = myRenderer.material;
            // Scanning starts on while unconnected and is switched off by SetIsConnectToEnd(true).
            cachedMaterial.SetFloat("_IsScaning", 1);
        }

 

        public override void RegisterSelfToHolder()
        {
            var gridData = new UnitOnGridData
            {
                unitType = UnitType.StartUnit,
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
                singleGridType = SingleGridType.StartPoint,
                GridData = data,
            };

            return temp;
        }

        /// <summary>
        /// Records the real state before applying it, so a later virtual hide restores this value.
        /// </summary>
        public void SetPortHeadVisible(PortDirection direction, bool isVisible)
        {
            if (cachedIsConn.ContainsKey(direction) == false) { cachedIsConn.Add(direction, isVisible); }
            else cachedIsConn[direction] = isVisible;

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

        /// <summary>
        /// Showing a virtual head forces the side visible without touching cachedIsConn; hiding
        /// restores the recorded real state instead of forcing it off. Example: with Top really
        /// connected (true), a virtual show keeps it visible and a virtual hide leaves it visible;
        /// for a side never set, the entry is added as false and a hide turns it off.
        /// </summary>
        public void SetVirtualPortHeadVisible(PortDirection direction, bool isVisible)
        {
            if (cachedIsConn.ContainsKey(direction) == false) { cachedIsConn.Add(direction, false); };


            if (isVisible == true)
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
            else
            {
                switch (direction)
                {
                    case PortDirection.Top:
                        TopPort.SetActive(cachedIsConn[direction]);
                        break;
                    case PortDirection.Left:
                        LeftPort.SetActive(cachedIsConn[direction]);
                        break;
                    case PortDirection.Bottom:
                        BottomPort.SetActive(cachedIsConn[direction]);
                        break;
                    case PortDirection.Right:
                        RightPort.SetActive(cachedIsConn[direction]);
                        break;
                    default:
                        break;
                }
            }
        }

        public void SetIsConnectToEnd(bool isConnectToEnd)
        {
            // Calls repeating the current state return early, so per-frame calls neither restart
            // the tween nor reset the flag.
            if (m_isConnectToEnd == isConnectToEnd) return;

            // Scanning is on exactly while the start point is not connected to an end.
            cachedMaterial.SetFloat("_IsScaning", isConnectToEnd ? 0 : 1);

            // Stopping the old tween prevents two tweens from writing _Color together.
            if (ColorTween != null) ColorTween.Kill();

            m_isConnectToEnd = isConnectToEnd;

            // Connecting flashes from HighlightColor to ActiveColor over 1 s; disconnecting fades
            // from ActiveColor to DeactiveColor in 0.2 s, both with InQuart easing.
            if (isConnectToEnd)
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
