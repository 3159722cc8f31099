/*
 * Idle state of the line drawer's state machine. Pointer-down on a start cell begins a new virtual
 * line and hands control to the drawing state. So does pointer-down on a converter output whose
 * converter reports every input port connected. The new line takes its name from the cell's
 * "LineName" entry. Right-click on a line cell removes that line through the grid holder.
 * Positions outside the grid are rejected instead of clamped.
 */
using Newtonsoft.Json.Linq;
using Telvelor.Framework;
using UnityEngine;

namespace Telvelor.Gameplay
{
    public class LineDrawerOFFState : LineDrawerFSMBaseState
    {
        public LineDrawer lineDrawer;
        public override void OnPointerDown(SingleGirdData data, int xPos, int yPos)
        {
            // A converter output can start a line only once GetIsConverterInPortAllConnect returns
            // true.
            if (data.singleGridType == SingleGridType.StartPoint || 
                (data.singleGridType == SingleGridType.ConverterOutPoint &&
                (data.unitRefering as ConverterUnit).GetIsConverterInPortAllConnect() ))
            {
                OnClickOnAStartPoint(data, xPos, yPos);
            }
        }
        
        public override void OnPointerUp(SingleGirdData singleGirdData, int xPos, int yPos)
        {
            
        }
        
        public override void OnHover(SingleGirdData data, int xPos, int yPos)
        {
            
        }
        
        public override void OnRightClick(SingleGirdData singleGirdData, int xPos, int yPos)
        {
            if (singleGirdData.singleGridType == SingleGridType.Line)
            {
                lineDrawer.gridHolder.RemoveLineFromPoint(singleGirdData,xPos,yPos);
            }
        }
        
        public override bool ApplyPointLimitRule(Vector2Int inPos, out Vector2Int outPos)
        {
            // Unlike the drawing state, an out-of-range position is refused and outPos is zero.
            if (inPos.x >= lineDrawer.gridHolder.Width || inPos.x < 0 || 
                inPos.y >= lineDrawer.gridHolder.Height || inPos.y < 0)
            {
                outPos = Vector2Int.zero;
                return false;
            }
            outPos= inPos;
            return true;
        }

        private void OnClickOnAStartPoint(SingleGirdData data, int x, int y)
        {
            VirtualLineData lineData = new VirtualLineData();
            lineData.LineName = (string)data.GridData["LineName"];
            lineData.StartPoint = new VirtualLineKeyPoint
            {
                xPos = x,
                yPos = y
            };
            // Both the start cell and currVirtualLine are set before the state switch. The drawing
            // state's first hover then walks from the source, and its check for a missing line
            // doesn't end the drawing at once.
            lineDrawer.board.drawingState.currMouseOnPos = new Vector2Int(x, y);
            lineDrawer.currVirtualLine = lineData;
            lineDrawer.board.SetCurrState(lineDrawer.board.drawingState,false);
        }
        
        public override void OnEnter(FSMState prevState)
        {
        }
        
        public override void OnExit(FSMState nextState)
        {
            
        }

        public override void Update()
        {
            
        }
    }
}
