/*
 * Turns the mouse into grid input. Each frame a ray is cast from the main camera through the
 * cursor against detectLayer, up to 100 units. On a hit, the point's X and Z become a 2D point,
 * hover is always forwarded, and at most one button event follows. Without a hit nothing is
 * forwarded, including button releases made off the board.
 */
using Telvelor.Framework;
using UnityEngine;

namespace Telvelor.Gameplay
{
    public class MouseClickProjector : MonoBehaviour
    {
        #region ReferenceField - Public and Serialized

        public GridHolder gridHolder;
        
        [Header("Detect")]
        public LayerMask detectLayer;
        
        #endregion

        #region RuntimeCache

        private Vector2 m_Point = Vector2.zero;

        #endregion

        private void Update()
        {
            if (Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out var hit, 100, detectLayer.value))
            {
                m_Point = hit.point.ToVector2_XZ2XY();
                gridHolder.HoverOn(m_Point);

                // In the else-if order, left-down comes first, then left-up, then right-up. A
                // right-button release in the same frame as a left press isn't forwarded.
                if (Input.GetMouseButtonDown(0))
                {
                    gridHolder.PointeDown(m_Point);
                }
                else if (Input.GetMouseButtonUp(0))
                {
                    gridHolder.PointerUp(m_Point);

                }
                else if (Input.GetMouseButtonUp(1))
                {
                    gridHolder.RightClickUp(m_Point);
                    
                }
            }
        }

        
    }
}
