/*
 * Drives the look of a converter's output cell, with two flags instead of one: m_isActive and
 * m_isConnectToEnd. SetIsActive and SetIsConnectToEnd both write "_IsScaning" and "_Color", and
 * scanning is 1 only while the port is active and not yet connected to an end. Port heads come in
 * two kinds. Real heads are recorded per direction in cachedIsConn. Virtual heads are shown as a
 * preview and, when hidden, put back to the recorded real state. Awake has to run before any
 * setter, because every setter writes to cachedMaterial.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

namespace Telvelor.Gameplay
{
    public class ConverterOutPort : MonoBehaviour
    {
        public int Pos_X;
        public int Pos_Y;
        
        [Header("Property")]
        public string LineName = "RED";
        [ColorUsage(true, true)]
        public Color DeactiveColor = Color.white;
        [ColorUsage(true, true)]
        public Color ActiveColor = Color.white;
        [ColorUsage(true, true)]
        public Color HighlightColor = Color.white;
        
        [Header("Reference")]
        public Renderer myRenderer;
        public GameObject TopPort;
        public GameObject LeftPort;
        public GameObject BottomPort;
        public GameObject RightPort;

        private bool m_isConnectToEnd;
        private bool m_isActive;
        private Material cachedMaterial;
        private Tween ColorTween;
        
        /// <summary>
        /// Holds the last real visibility that SetPortHeadVisible set for each direction. A
        /// direction first seen through SetVirtualPortHeadVisible is stored as false.
        /// </summary>
        private Dictionary<PortDirection,bool> cachedIsConn = new Dictionary<PortDirection, bool>();

        private void Awake()
        {
            cachedMaterial = myRenderer.material;
            cachedMaterial.SetFloat("_IsScaning", 0);
        }

        public void SetPortHeadVisible(PortDirection direction,bool isVisible)
        {
            // The first call for a direction adds its key, and later calls overwrite the stored
            // value. Either way the stored value always matches the head's real state.
            if (!cachedIsConn.ContainsKey(direction))
            {
                cachedIsConn.Add(direction,isVisible);
            }
            else
            {
                cachedIsConn[direction] = isVisible;
            }
            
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
            }
        }
        
        /// <summary>
        /// Showing a virtual head leaves cachedIsConn untouched. Hiding one restores the recorded
        /// real state instead of forcing the head off. For example, Top set visible by
        /// SetPortHeadVisible, then virtual Top true, then virtual Top false leaves TopPort active.
        /// </summary>
        public void SetVirtualPortHeadVisible(PortDirection direction,bool isVisible)
        {
            // An unrecorded direction counts as having no real connection, so hiding its virtual
            // head turns the head off.
            if (!cachedIsConn.ContainsKey(direction))
            {
                cachedIsConn.Add(direction,false);
            }
            if (isVisible)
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
                }
                return;
            }
            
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
            }
        }
        
        public void SetIsConnectToEnd(bool isConnectToEnd)
        {
            // This runs before the equality check and uses the argument, not the stored flag.
            // Active with false gives 1, active with true gives 0, and inactive gives 0. A running
            // colour tween isn't killed on the early-return path, so it can overwrite the colour
            // set on the next line.
            cachedMaterial.SetFloat("_IsScaning",m_isActive? (isConnectToEnd? 0:1):0);
            cachedMaterial.SetColor("_Color", m_isActive? ActiveColor:DeactiveColor);
            if (m_isConnectToEnd == isConnectToEnd)
            {
                return;
            }
            
            if (ColorTween != null)
            {
                ColorTween.Kill();
            }
            // The flag is stored only after the old tween is killed, so the next call compares
            // against the state that this tween shows.
            m_isConnectToEnd = isConnectToEnd;
            
            if (isConnectToEnd)
            {
                ColorTween = DOVirtual.Color(HighlightColor, ActiveColor, 1f, (color) =>
                {
                    cachedMaterial.SetColor("_Color", color);
                }).SetEase(Ease.InQuart);
            }
            else
            {
                ColorTween =  DOVirtual.Color(ActiveColor, DeactiveColor, 0.2f, (color) =>
                {
                    cachedMaterial.SetColor("_Color", color);
                }).SetEase(Ease.InQuart);   
            }
            
        }
        
        public void SetIsActive(bool isActive)
        {
            m_isActive = isActive;
            // A colour tween left from the last connection change would overwrite the colour set
            // here.
            if (ColorTween != null)
            {
                ColorTween.Kill();
            }
            // Uses the stored m_isConnectToEnd, so an active port keeps scanning until
            // SetIsConnectToEnd(true) has been called.
            cachedMaterial.SetFloat("_IsScaning", isActive && !m_isConnectToEnd ? 1 : 0);
            cachedMaterial.SetColor("_Color", isActive? ActiveColor:DeactiveColor);
        }
    }
}
