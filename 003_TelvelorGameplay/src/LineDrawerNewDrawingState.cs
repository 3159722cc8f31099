/*
 * Drawing state of the line drawer's state machine. The off state enters it with
 * lineDrawer.currVirtualLine holding the source cell and currMouseOnPos set on that cell. OnHover
 * walks from the last accepted cell toward the pointer one cell at a time and passes each step to
 * TryToUpdateDataByHoverMousePos. That call either extends the path, retracts it by one key point,
 * or auto-completes it onto a cell with the same line name. After each accepted step, the preview
 * is rebuilt from pooled LineUnit pieces, plus a half piece at the tip and a virtual port head on
 * the source. Pointer-up or completion returns the preview to the pool or places it on the grid,
 * then switches the board back to oFFState.
 */
using System.Collections.Generic;
using Telvelor.BaseSystem;
using Telvelor.Framework;
using UnityEngine;


namespace Telvelor.Gameplay
{
    public class LineDrawerNewDrawingState : LineDrawerFSMBaseState
    {
        public LineDrawer lineDrawer;
        /// <summary>
        /// Cell where the path tip was last accepted. The off state sets it to the source before
        /// entering, and OnExit clears it.
        /// </summary>
        public Vector2Int? currMouseOnPos = null;
        
        /// <summary>
        /// Pooled LineUnit pieces that make up the current preview. CleanVirtualDrawingLine empties
        /// it back into the pool, and ApplyVirtualLineToGrid empties it onto the grid.
        /// </summary>
        private List<LineUnit> drawingVirtualLineUnits = new List<LineUnit>();
        
        /// <summary>
        /// Half piece drawn at EndPoint. On pointer-up it is moved far off the board instead of
        /// being deactivated.
        /// </summary>
        public LineUnit hoverLineUnit;
        
        public override void OnPointerDown(SingleGirdData singleGirdData, int xPos, int yPos)
        {
            
        }
        
        public override void OnPointerUp(SingleGirdData singleGirdData, int xPos, int yPos)
        {
            hoverLineUnit.Pos_X = 0;
            hoverLineUnit.Pos_Y = 0;
            hoverLineUnit.transform.position = new Vector3(-1000,0,-1000);
            // Must run while currVirtualLine is still set, because it reads StartPoint. OnExit
            // clears currVirtualLine.
            ResetAllStartPointVirtual();
            // After an auto-complete, ApplyVirtualLineToGrid has already emptied the list, so the
            // placed pieces aren't pulled back into the pool here.
            CleanVirtualDrawingLine();
            lineDrawer.board.SetCurrState(lineDrawer.board.oFFState, false);
        }
        
        public override void OnHover(SingleGirdData data, int xPos, int yPos)
        {
            // Without a line to extend, the state has nothing to do and falls back to the off
            // state.
            if (lineDrawer.currVirtualLine == null)
            {
                lineDrawer.board.SetCurrState(lineDrawer.board.oFFState, false);
                return;
            }
            // Fallback when no starting cell was set: the walk then starts at the cell under the
            // pointer.
            if (!currMouseOnPos.HasValue)
            {
                currMouseOnPos = new Vector2Int(xPos, yPos);
            }

            // Tip (2,2) with the pointer on (4,3) gives diff (2,1). The steps go X to (3,2), then
            // Y to (3,3), then X to (4,3). Every step lands on a neighbour of the current tip,
            // which is what TryToUpdateDataByHoverMousePos expects.
            Vector2Int origin = new Vector2Int(xPos, yPos);
            Vector2Int diff = origin - currMouseOnPos.Value;
            bool isStepOnY = false;
            while (diff.magnitude > 0)
            {
                // When the chosen axis is already used up, the loop only switches axis. Because
                // the magnitude is still above zero, the other axis moves on the next pass, so the
                // loop can't spin.
                if ((isStepOnY && diff.y == 0) || (!isStepOnY && diff.x == 0))
                {
                    isStepOnY = !isStepOnY;
                    continue;
                }
                
                // The axis is non-zero here, so the sign is exactly 1 or -1.
                int sign = Mathf.RoundToInt(Mathf.Sign(isStepOnY ? diff.y:diff.x));

                if (isStepOnY)
                {
                    diff.y -= sign;
                }
                else
                {
                    diff.x -= sign;
                }

                // The pointer cell minus the distance still left is the cell one step beyond the
                // tip.
                int newPosX = origin.x - diff.x;
                int newPosY = origin.y - diff.y;
                
                TryToUpdateDataByHoverMousePos(newPosX,newPosY);
                isStepOnY = !isStepOnY;
                // An auto-complete ends the drawing through OnPointerUp, which switches the board
                // to the off state. The walk must stop there.
                if (lineDrawer.board.currState != lineDrawer.board.drawingState)
                {
                    return;
                }
                // A blocked step leaves EndPoint where it was: the tip stays, and the walk stops
                // rather than go on from a cell the line never reached. Only a step back onto the
                // source moves the tip without EndPoint, so the first step can be taken again.
                VirtualLineKeyPoint endPoint = lineDrawer.currVirtualLine.EndPoint;
                VirtualLineKeyPoint startPoint = lineDrawer.currVirtualLine.StartPoint;
                bool isOnSource = newPosX == startPoint.xPos && newPosY == startPoint.yPos;
                if (!isOnSource && (endPoint == null || endPoint.xPos != newPosX || endPoint.yPos != newPosY))
                {
                    return;
                }

                // Accepting the step here means the next step's validity check runs against this
                // cell.
                currMouseOnPos = new Vector2Int(newPosX,newPosY);
                RefreshVirtualLineDrawing();
            }
        }
        
        public override void OnRightClick(SingleGirdData singleGirdData, int xPos, int yPos)
        {
            
        }

        #region Support
        
        private void TryToUpdateDataByHoverMousePos(int xPos, int yPos)
        {
            // A step onto the tip cell itself changes nothing.
            if (xPos == currMouseOnPos.Value.x)
            {
                if (yPos == currMouseOnPos.Value.y)
                {
                    return;
                }
            }
            
            // Key-point indices that lie on the target cell, in path order, or {-1} when the path
            // doesn't pass through it.
            int[] indexes = GetVirtualLineOnGridMapping()[xPos,yPos];

            // The path holds only when the last key point sits next to the tip, or when there are
            // no key points yet. Otherwise the step is refused.
            if (CheckIsConnectionNotValid(currMouseOnPos.Value.x, currMouseOnPos.Value.y))
            {
                Debug.Log("Not Connect");
                return;
            }
            
            // Only stepping back onto the newest key point retracts the path. Any other overlap
            // falls through and extends the path across itself, and CheckLineValidation then
            // reports the line invalid.
            if (indexes[0] != -1)
            {
                if (MouseOnVirtualLine(indexes, xPos, yPos))
                {
                    return;
                }
            }

            // True means the step was fully handled: auto-completed, blocked at the source, or the
            // first step off the source.
            if (ProcessedWithOnGrid(lineDrawer.gridHolder.AllGridData[xPos,yPos],xPos,yPos))
            {
                return;
            }

            // The old tip becomes a key point and the target becomes the new EndPoint. keyPoints
            // therefore holds every cell strictly between the source and EndPoint.
            lineDrawer.currVirtualLine.keyPoints.Add(new VirtualLineKeyPoint
            {
                xPos = currMouseOnPos.Value.x,
                yPos = currMouseOnPos.Value.y
            });
            lineDrawer.currVirtualLine.EndPoint = new VirtualLineKeyPoint
            {
                xPos = xPos,
                yPos = yPos
            };
        }
        
        private bool MouseOnVirtualLine(int[] index,int xPos, int yPos)
        {
            // index[^1] is the newest key-point index on this cell. For keyPoints (3,2),(3,3) with
            // the tip on (3,4), stepping to (3,3) finds index 1, which equals Count - 1. (3,3) is
            // retracted and becomes EndPoint again.
            if (index[^1] == lineDrawer.currVirtualLine.keyPoints.Count - 1)
            {
                lineDrawer.currVirtualLine.keyPoints.RemoveLastOne();
                lineDrawer.currVirtualLine.EndPoint = new VirtualLineKeyPoint
                {
                    xPos = xPos,
                    yPos = yPos
                };
                return true;
            }

            return false;
        }

        private bool ProcessedWithOnGrid(SingleGirdData gridData, int xPos, int yPos)
        {
            if (gridData.singleGridType == SingleGridType.ConverterInPoint ||
                gridData.singleGridType == SingleGridType.EndPoint)
            {
                // A target with another line's name falls through and becomes EndPoint.
                // CheckLineValidation then reports the name mismatch as invalid.
                if ((string)gridData.GridData["LineName"] != lineDrawer.currVirtualLine.LineName)
                {
                    return false;
                }
                // AutoComplete returns false when the path so far is invalid, and the step then
                // goes on as a plain extension.
                return AutoComplete(gridData, xPos, yPos);
            }

            if (gridData.singleGridType == SingleGridType.StartPoint ||
                gridData.singleGridType == SingleGridType.ConverterOutPoint)
            {
                // With no key points yet, stepping onto a source cell is treated as handled and
                // changes nothing. Later, such a cell is treated as an ordinary target.
                if (lineDrawer.currVirtualLine.keyPoints.Count == 0)
                {
                    return true;
                }

                return false;
            }

            SingleGirdData lastPointGrid = lineDrawer.gridHolder.AllGridData[currMouseOnPos.Value.x,
                currMouseOnPos.Value.y];
            // On the first step off a source cell only EndPoint moves, so the source itself never
            // enters keyPoints.
            if (lineDrawer.currVirtualLine.keyPoints.Count == 0 &&
                (lastPointGrid.singleGridType == SingleGridType.StartPoint||
                lastPointGrid.singleGridType == SingleGridType.ConverterOutPoint))
            {
                lineDrawer.currVirtualLine.EndPoint = new VirtualLineKeyPoint
                {
                    xPos = xPos,
                    yPos = yPos
                };
                return true;
            }
            
            return false;
        }

        private bool CheckIsConnectionNotValid(int xPos,int yPos)
        {
            Vector2Int[] neighberOffset = new[]
            {
                new Vector2Int(0, 1),
                new Vector2Int(0, -1),
                new Vector2Int(-1, 0),
                new Vector2Int(1, 0)
            };

            foreach (var offset in neighberOffset)
            {
                int newPosX = xPos + offset.x;
                int newPosY = yPos + offset.y;

                // Checked inside the loop, so an empty path returns on the first neighbour and
                // counts as connected.
                if (lineDrawer.currVirtualLine.keyPoints.Count == 0)
                {
                    return false;
                }

                // Key points are distinct objects, so IndexOf on each match gives its own position
                // in the list.
                var pnts = lineDrawer.currVirtualLine.keyPoints.FindAll(pnt => pnt.xPos == newPosX && pnt.yPos == newPosY);
                bool isAwayFromLastKeyPoint = true;
                int lastIndex = lineDrawer.currVirtualLine.keyPoints.Count - 1;
                foreach (var pnt in pnts)
                {
                    if (lineDrawer.currVirtualLine.keyPoints.IndexOf(pnt) == lastIndex)
                    {
                        isAwayFromLastKeyPoint = false;
                    }
                }

                if (!isAwayFromLastKeyPoint)
                {
                    return false;
                }

            }
            
            return true;
        }

        /// <summary>
        /// Rebuilt on every call as a Width by Height table. Each cell lists the indices of the key
        /// points on it, in ascending order, or {-1}. For keyPoints (1,1),(1,2),(1,1), cell (1,1)
        /// holds {0,2} and cell (1,2) holds {1}.
        /// </summary>
        private int[,][] GetVirtualLineOnGridMapping()
        {
            GridHolder holder = lineDrawer.gridHolder;
            int[,][] indexes = new int[holder.Width, holder.Height][];
            for (int i = 0; i < indexes.GetLength(0); i++)
            {
                for (int j = 0; j < indexes.GetLength(1); j++)
                {
                    indexes[i, j] = new int[1]{-1};
                }
            }

            int index = 0;
            foreach (var keyPoint in lineDrawer.currVirtualLine.keyPoints)
            {
                if (indexes[keyPoint.xPos, keyPoint.yPos][0] == -1)
                {
                    indexes[keyPoint.xPos, keyPoint.yPos][0] = index;
                }
                else
                {
                    // Grows the cell's array by one and appends, so the last entry is always the
                    // newest index.
                    int[] temp = new int[indexes[keyPoint.xPos, keyPoint.yPos].Length + 1];
                    for (int i = 0; i < indexes[keyPoint.xPos, keyPoint.yPos].Length; i++)
                    {
                        temp[i] = indexes[keyPoint.xPos, keyPoint.yPos][i];
                    }

                    temp[^1] = index;
                    indexes[keyPoint.xPos, keyPoint.yPos] = temp;
                }

                ++index;
            }
            
            return indexes;
        }

        private void RefreshVirtualLineDrawing()
        {
            // The preview is always rebuilt from scratch, so a retracted key point leaves no piece
            // behind.
            CleanVirtualDrawingLine();

            // Computed once, so every piece and the tip receive the same validity flag.
            bool lineValidation = CheckLineValidation();
            
            VirtualLineKeyPoint lastPoint = lineDrawer.currVirtualLine.StartPoint;
            VirtualLineKeyPoint endPoint = lineDrawer.currVirtualLine.EndPoint;
            int index = 0;
            // Each key point is drawn as a piece entering from the cell before it (the source for
            // the first) and leaving toward the one after it (EndPoint for the last).
            foreach (var keyPoint in lineDrawer.currVirtualLine.keyPoints)
            {
                if (index + 1>= lineDrawer.currVirtualLine.keyPoints.Count)
                {
                    OnDrawToAKeyPoints(lastPoint, keyPoint,endPoint,lineValidation);
                }
                else
                {
                    OnDrawToAKeyPoints(lastPoint, keyPoint, lineDrawer.currVirtualLine.keyPoints[index + 1],lineValidation);
                }

                lastPoint = keyPoint;
                index++;
            }
            
            
            // EndPoint is null only before the first step off the source, when there are no key
            // points either.
            if (endPoint == null) return;

            // After the loop, lastPoint is the last key point, or the source when there are none,
            // so the tip piece faces back along the path.
            PortDirection direction = GridHolder.GetPortDirection(GetVectorDirection(new Vector2Int(endPoint.xPos, endPoint.yPos),
                new Vector2Int(lastPoint.xPos, lastPoint.yPos)));
            if (hoverLineUnit != null)
            {
                hoverLineUnit.transform.position = new Vector3(endPoint.xPos, 0, endPoint.yPos);
                hoverLineUnit.Pos_X = endPoint.xPos;
                hoverLineUnit.Pos_Y = endPoint.yPos;
                hoverLineUnit.SetHalfDirection(direction,GridHolder.InvertPortDirection(direction),lineDrawer.currVirtualLine.LineName,lineValidation);
            }


            Vector2Int startPos = new Vector2Int(lineDrawer.currVirtualLine.StartPoint.xPos,
                lineDrawer.currVirtualLine.StartPoint.yPos);
            SingleGirdData gridData =
                lineDrawer.gridHolder.AllGridData[startPos.x,startPos.y];
            if (gridData.singleGridType == SingleGridType.StartPoint)
            {
                StartPointUnit startUnit = gridData.unitRefering as StartPointUnit;
                
                // The head on the source faces the first cell of the path: the first key point, or
                // EndPoint while there are none.
                VirtualLineKeyPoint keyPoint = lineDrawer.currVirtualLine.keyPoints.Count > 0 ? lineDrawer.currVirtualLine.keyPoints[0]:endPoint;
                PortDirection startDirection = GridHolder.GetPortDirection(GetVectorDirection(startPos,new Vector2Int(keyPoint.xPos,keyPoint.yPos)));
                
                // Every head is cleared first, so only the direction the path currently takes
                // stays lit.
                ResetAllStartPointVirtual(startUnit);
                startUnit.SetVirtualPortHeadVisible(startDirection,true);
            }
            else if(gridData.singleGridType == SingleGridType.ConverterOutPoint)
            {
                ConverterUnit converterUnit = gridData.unitRefering as ConverterUnit;
                
                VirtualLineKeyPoint keyPoint = lineDrawer.currVirtualLine.keyPoints.Count > 0 ? lineDrawer.currVirtualLine.keyPoints[0]:endPoint;
                PortDirection startDirection = GridHolder.GetPortDirection(GetVectorDirection(startPos,new Vector2Int(keyPoint.xPos,keyPoint.yPos)));
                
                ResetAllConverterOutPortVirtual(converterUnit);
                converterUnit.SetVirtualOutPortHeadVisible(startPos,startDirection,true);
            }
        }

        /// <summary>
        /// to calculate the direction that draw from last to curr,and than draw one from curr to next
        /// </summary>
        private void OnDrawToAKeyPoints(VirtualLineKeyPoint lastPoint, VirtualLineKeyPoint currPoint, VirtualLineKeyPoint nextPoint,bool isValidationLine)
        {
            Vector2Int vLastPos = new Vector2Int(lastPoint.xPos, lastPoint.yPos);
            Vector2Int vCurrPos = new Vector2Int(currPoint.xPos, currPoint.yPos);
            Vector2Int vNextPos = new Vector2Int(nextPoint.xPos, nextPoint.yPos);


            // The step from last to curr is inverted, so the piece's entry side faces back toward
            // the previous cell.
            PortDirection inDir =
                GridHolder.InvertPortDirection(GridHolder.GetPortDirection(GetVectorDirection(vLastPos, vCurrPos)));
            PortDirection outDir = GridHolder.GetPortDirection(GetVectorDirection(vCurrPos, vNextPos));

            DrawLineSingleStep(vCurrPos, inDir, outDir,isValidationLine);
        }

        private void DrawLineSingleStep(Vector2Int pos, PortDirection inDir, PortDirection outDir,bool isValidation)
        {
            // Pieces are positioned and added to drawingVirtualLineUnits inside the pool callback.
            // Only pieces whose callback has run get cleaned up or placed later.
            CachePool.I().GetObject(lineDrawer.LineUnit,(GameObject obj) =>
            {
                obj.transform.position = new Vector3(pos.x,0,pos.y);
                LineUnit lineUnit = obj.GetComponent<LineUnit>();
                lineUnit.Pos_X = pos.x;
                lineUnit.Pos_Y = pos.y;
                drawingVirtualLineUnits.Add(lineUnit);
                lineUnit.SetPortDirectionDisplay(inDir,outDir,lineDrawer.currVirtualLine.LineName,isValidation);
            });
        }
        
        private Vector2Int GetVectorDirection(Vector2Int start, Vector2Int end)
        {
            // Clamping each axis gives a unit step for neighbouring cells. A non-adjacent pair
            // such as (2,2) to (5,1) gives (1,-1).
            return new Vector2Int(Mathf.Clamp(end.x - start.x,-1,1),Mathf.Clamp(end.y - start.y,-1,1));
        }
        
        private void CleanVirtualDrawingLine()
        {
            foreach (var unit in drawingVirtualLineUnits)
            {
                // Pieces go back to the pool under their GameObject name.
                CachePool.I().PutObject(unit.gameObject.name,unit.gameObject);
            }
            drawingVirtualLineUnits.Clear();
        }
        
        private bool CheckLineValidation()
        {
            SingleGirdData[,] allGridData = lineDrawer.gridHolder.AllGridData;
            int[,][] dataMap = GetVirtualLineOnGridMapping();

            // The first key point on an end or converter-in cell decides the result by line name.
            // Any other occupied cell, or a cell the path visits twice, makes the line invalid.
            foreach (var point in lineDrawer.currVirtualLine.keyPoints)
            {
                SingleGridType gridType = allGridData[point.xPos, point.yPos].singleGridType;
                if (gridType == SingleGridType.EndPoint || gridType == SingleGridType.ConverterInPoint)
                {
                    return (string)allGridData[point.xPos, point.yPos].GridData["LineName"] ==
                           lineDrawer.currVirtualLine.LineName;
                }
                
                if (gridType != SingleGridType.Empty)
                {
                    return false;
                }

                if (dataMap[point.xPos, point.yPos].Length > 1)
                {
                    return false;
                }
            }

            VirtualLineKeyPoint endPnt = lineDrawer.currVirtualLine.EndPoint;
            if (endPnt == null)
            {
                return true;
            }
            SingleGridType endGridType = allGridData[endPnt.xPos, endPnt.yPos].singleGridType;
            if (endGridType == SingleGridType.EndPoint||endGridType == SingleGridType.ConverterInPoint)
            {
                return (string)allGridData[endPnt.xPos, endPnt.yPos].GridData["LineName"] ==
                       lineDrawer.currVirtualLine.LineName;
            }
            if (endGridType != SingleGridType.Empty)
            {
                return false;
            }
            // EndPoint lying on an existing key point means the tip has crossed the path. For
            // example, keyPoints (3,2),(3,3) with EndPoint (3,2) is invalid.
            if (dataMap[endPnt.xPos, endPnt.yPos][0] != -1)
            {
                return false;
            }
            
            return true;
        }

        /// <summary>
        /// Hands each preview piece to the grid as a line unit, then rechecks every connection. The
        /// list is cleared without returning the pieces to the pool, so they stay on the board.
        /// hoverLineUnit isn't placed.
        /// </summary>
        private void ApplyVirtualLineToGrid()
        {
            GridHolder holder = lineDrawer.gridHolder;
            foreach (var unit in drawingVirtualLineUnits)
            {
                UnitOnGridData unitOnGridData = new UnitOnGridData
                {
                    unit = unit,
                    unitType = UnitType.LineUnit
                };
                
                holder.PlaceUnit(unitOnGridData);
            }
            
            holder.CheckAllStartPointEndPointForConnection();
            drawingVirtualLineUnits.Clear();
        }
        #endregion

        public override void OnEnter(FSMState prevState)
        {
        }
        
        public override void OnExit(FSMState nextState)
        {
            // Only clears the list. OnPointerUp has already returned the pieces to the pool before
            // switching state.
            Debug.Log("Exit Drawing State");
            currMouseOnPos = null;
            lineDrawer.currVirtualLine = null;
            drawingVirtualLineUnits.Clear();
        }

        public override void Update()
        {
            
        }
        
        public override bool ApplyPointLimitRule(Vector2Int inPos, out Vector2Int outPos)
        {
            // Clamps instead of rejecting, so dragging past the edge keeps the tip on the nearest
            // border cell. With a width of 8, x = 11 becomes 7 and x = -2 becomes 0.
            int clampedX = Mathf.Max(0,Mathf.Min(lineDrawer.gridHolder.Width - 1, inPos.x));
            int clampedY = Mathf.Max(0,Mathf.Min(lineDrawer.gridHolder.Height - 1, inPos.y));
            outPos = new Vector2Int(clampedX, clampedY);
            return true;
        }

        private bool AutoComplete(SingleGirdData gridData, int xPos, int yPos)
        {
            // Completion requires the path so far to be valid.
            if (!CheckLineValidation())
            {
                return false;
            }
            lineDrawer.currVirtualLine.keyPoints.Add(new VirtualLineKeyPoint
            {
                xPos = currMouseOnPos.Value.x,
                yPos = currMouseOnPos.Value.y
            });
            lineDrawer.currVirtualLine.EndPoint = new VirtualLineKeyPoint
            {
                xPos = xPos,
                yPos = yPos
            };
            // The redraw must come before ApplyVirtualLineToGrid, because placing reads the pieces
            // that the redraw creates for the final path.
            RefreshVirtualLineDrawing();
            ApplyVirtualLineToGrid();
            // Ends the drawing and hides the source's virtual heads. Returning true then tells the
            // caller the step is handled.
            OnPointerUp(gridData, xPos, yPos);
            return true;
        }
        
        private void ResetAllStartPointVirtual()
        {
            Vector2Int startPos = new Vector2Int(lineDrawer.currVirtualLine.StartPoint.xPos,
                lineDrawer.currVirtualLine.StartPoint.yPos);
            SingleGirdData gridData =
                lineDrawer.gridHolder.AllGridData[startPos.x,startPos.y];
            
            // Any source that isn't a start point is treated as a converter output.
            if (gridData.singleGridType ==  SingleGridType.StartPoint)
            {
                StartPointUnit startUnit = gridData.unitRefering as StartPointUnit;
                ResetAllStartPointVirtual(startUnit);
            }
            else
            {
                ConverterUnit converterUnit = gridData.unitRefering as ConverterUnit;
                ResetAllConverterOutPortVirtual(converterUnit);
            }
        }
        
        private void ResetAllStartPointVirtual(StartPointUnit startUnit)
        {
            startUnit.SetVirtualPortHeadVisible(PortDirection.Left,false);
            startUnit.SetVirtualPortHeadVisible(PortDirection.Right,false);
            startUnit.SetVirtualPortHeadVisible(PortDirection.Top,false);
            startUnit.SetVirtualPortHeadVisible(PortDirection.Bottom,false);
        }

        private void ResetAllConverterOutPortVirtual (ConverterUnit converterUnit)
        {
            converterUnit.SetAllVirtualPortHeadInvisible();
        }
    }
}
