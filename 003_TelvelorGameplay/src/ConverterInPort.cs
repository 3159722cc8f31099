/*
 * Drives the look of a converter's input cell. Four child objects show or hide a port head for
 * each direction, and the renderer's material colour is tweened whenever the connected flag
 * changes. Awake takes the material and turns "_IsScaning" off, so it has to run before
 * SetIsConnectToStart touches cachedMaterial. Connecting fades from HighlightColor to ActiveColor
 * over 1 second. Disconnecting fades from ActiveColor to DeactiveColor over 0.2 seconds. Both
 * fades use InQuart easing.
 */
using DG.Tweening;
using UnityEngine;

namespace Telvelor.Gameplay
{
    public class ConverterInPort : MonoBehaviour
    {
        public int Pos_X;
        public int Pos_Y;

        [Header("Property")]
        public string LineName = "RED";
        /// <summary>
        /// With ColorUsage(true, true) the inspector shows alpha and an HDR picker, so these
        /// colours can hold channel values above 1.
        /// </summary>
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
        
        private bool m_isConnectToStart;
        public bool IsConnected => m_isConnectToStart;

        private Material cachedMaterial;
        private Tween ColorTween;
        
        private void Awake()
        {
            // Renderer.material gives this renderer its own material instance, so the colour
            // writes below don't spread to other objects sharing the asset.
            cachedMaterial = myRenderer.material;
            cachedMaterial.SetFloat("_IsScaning", 0);
        }

        public void SetPortHeadVisible(PortDirection direction,bool isVisible)
        {
            // A direction outside the four cases matches nothing and leaves every head as it was.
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
        /// Sets the connected flag. Repeated calls with the same value do nothing, so the running
        /// tween isn't restarted.
        /// </summary>
        public void SetIsConnectToStart(bool isConnectToStart)
        {
            if (m_isConnectToStart== isConnectToStart)
            {
                return;
            }

            // Without this kill, the old tween and the new one would both write "_Color" on each
            // update and the colours would fight.
            if (ColorTween != null)
            {
                ColorTween.Kill();
            }
            m_isConnectToStart = isConnectToStart;
            
            if (isConnectToStart)
            {
                // InQuart starts slowly, so the colour stays close to HighlightColor for most of
                // the second and then moves quickly to ActiveColor near the end.
                ColorTween = DOVirtual.Color(HighlightColor, ActiveColor, 1f, (color) =>
                {
                    cachedMaterial.SetColor("_Color", color);
                }).SetEase(Ease.InQuart);
            }
            else
            {
                // The fade starts from ActiveColor even when a connect fade was killed halfway, so
                // the colour can jump before it dims.
                ColorTween =  DOVirtual.Color(ActiveColor, DeactiveColor, 0.2f, (color) =>
                {
                    cachedMaterial.SetColor("_Color", color);
                }).SetEase(Ease.InQuart);   
            }
            
        }
    }
}
