/*
 * Routes grid input from GridHolder to whichever state a two-state machine currently holds, one
 * off state and one drawing state. OnEnable wires both states to this drawer and its blackboard
 * and starts in the off state, then fetches a pooled line unit that the drawing state uses as its
 * hover preview. Every handler casts currState to LineDrawerFSMBaseState, so Setup must run before
 * any input arrives.
 */
using System.Collections.Generic;
using Telvelor.Framework;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace Telvelor.Gameplay
{
    public class LineDrawer : MonoBehaviour
    {
        /// <summary>
        /// Asset key for line units; GridHolder also uses it when returning line units to the pool.
        /// </summary>
        public AssetReference LineUnit;
        public GridHolder gridHolder;
		public VirtualLineData currVirtualLine;
        public LineDrawerFSM board = new LineDrawerFSM();
        
        private void OnEnable()
        {
            board.Setup(this);

            // The hover unit is assigned inside the callback, so it is set only once the pool
            // delivers the object.
            CachePool.I().GetObject(LineUnit, (obj) => {
		        board.drawingState.hoverLineUnit = obj.GetComponent<LineUnit>();
	        });
        }

        private void Update()
        {
            board.UpdateTick();
        }

        public void OnPointerDown(SingleGirdData data, int xPos, int yPos)
        {
            (board.currState as LineDrawerFSMBaseState).OnPointerDown(data, xPos, yPos);
        }

        public void OnPointerUp(SingleGirdData data, int xPos, int yPos)
        {
            (board.currState as LineDrawerFSMBaseState).OnPointerUp(data, xPos, yPos);
        }

        public void RightClick(SingleGirdData data, int xPos, int yPos)
        {
            (board.currState as LineDrawerFSMBaseState).OnRightClick(data, xPos, yPos);
        }

        public void OnHoverOnGrid(SingleGirdData data, int xPos, int yPos)
        {
            (board.currState as LineDrawerFSMBaseState).OnHover(data, xPos, yPos);
        }

        /// <summary>
        /// Lets the current state reject a hovered cell by returning false, or move it;
        /// GridHolder.HoverOn indexes the board with outPos.
        /// </summary>
        public bool LimitPointRule(Vector2Int inPos, out Vector2Int outPos)
		{
			return (board.currState as LineDrawerFSMBaseState).ApplyPointLimitRule(inPos, out outPos);
		}
    }

	/// <summary>
	/// A line being drawn: its start and end cells, the key points between them, and its name.
	/// </summary>
	public class VirtualLineData
	{
		public VirtualLineKeyPoint StartPoint;
        public VirtualLineKeyPoint EndPoint;
		public List<VirtualLineKeyPoint> keyPoints = new List<VirtualLineKeyPoint>();
		public string LineName = string.Empty;
    }
    
    public class VirtualLineKeyPoint
    {
	    public int xPos;
	    public int yPos;

	    public override string ToString()
	    {
		    return $"(X: {xPos} | Y: {yPos})";
	    }
    }
    
    public class LineDrawerFSM : FSMBlackboard
	{
		public LineDrawerOFFState oFFState = new();
		public LineDrawerNewDrawingState drawingState = new();
		
		/// <summary>
		/// Gives both states the drawer and this blackboard before entering the off state.
		/// </summary>
		public void Setup(LineDrawer lineDrawer)
		{
			oFFState.lineDrawer = lineDrawer;
			oFFState.blackboard = this;
			drawingState.lineDrawer = lineDrawer;
			drawingState.blackboard = this;
			SetCurrState(oFFState);
		}
	}

	/// <summary>
	/// Contract for every drawer state: the four input events plus the hover limit rule.
	/// </summary>
	public abstract class LineDrawerFSMBaseState : FSMState
	{
		public abstract void OnHover(SingleGirdData singleGirdData, int xPos, int yPos);
		public abstract void OnPointerDown(SingleGirdData singleGirdData, int xPos, int yPos);
		public abstract void OnPointerUp(SingleGirdData singleGirdData, int xPos, int yPos);
		public abstract void OnRightClick(SingleGirdData singleGirdData, int xPos, int yPos);
		public abstract bool ApplyPointLimitRule(Vector2Int inPos, out Vector2Int outPos);
	}
}
