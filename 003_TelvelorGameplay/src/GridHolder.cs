/*
 * Holds one level's board as a Width×Height array of cell records plus a list of placed units,
 * turns pointer positions into cell coordinates for the LineDrawer, and decides when the level is
 * solved. Units write their footprint cells into the board through PlaceUnit, and line cells carry
 * a JObject with LineName, InPort and OutPort entries that link neighbouring cells. Removing a
 * line walks those links both ways from one cell, clears every cell it finds, returns the unit
 * objects to the CachePool and reruns the connection check. That check marks each start, converter
 * and end port as connected or not; once every end unit is reached, it leaves the scene for the
 * next level or for a dialogue graph. Awake must run before PlaceUnit or any input, because it
 * builds the array they index.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using NewPlayText;
using NewPlayText.GraphSpace;
using Telvelor.BaseSystem;
using Telvelor.Framework;
using UnityEngine;

namespace Telvelor.Gameplay
{
    /// <summary>
    /// Board state for one level scene; positions are cell coordinates with x growing to the right
    /// and y growing upward, as the direction table (Top = (0, 1)) shows.
    /// </summary>
    public class GridHolder : MonoBehaviour
    {
        /// <summary>
        /// Scene name loaded additively when the level is solved; when it is null or empty,
        /// GoBackDialogue is played instead.
        /// </summary>
        public string NextLevelName;
        public DialogueGraph GoBackDialogue;
        /// <summary>
        /// Board size in cells; Awake reads it to size AllGridData, and every bounds check below
        /// uses it.
        /// </summary>
        public int Width;
        public int Height;
        /// <summary>
        /// Every placed unit with its type tag; lookups here match a unit by its origin (Pos_X,
        /// Pos_Y), and the connection check filters units by unitType.
        /// </summary>
        [HideInInspector] 
        public List<UnitOnGridData> UnitDatas = new List<UnitOnGridData>();
        public LineDrawer LineDrawer;
        public MouseClickProjector MouseClickProjector;
        /// <summary>
        /// Indexed [x, y]; Awake fills it with Empty cells, after which PlaceUnit swaps in the
        /// unit's own cell objects rather than copying into the existing ones.
        /// </summary>
        [HideInInspector] 
        public SingleGirdData[,] AllGridData;

        /// <summary>
        /// Maps a port side to a one-cell step: Top (0, 1), Bottom (0, -1), Left (-1, 0), Right (1,
        /// 0); any other value gives (0, 0), a step that stays in place.
        /// </summary>
        public static Vector2Int GetDirectionFromPort(PortDirection direction)
        {
            Vector2Int[] allDir =
            {
                new Vector2Int(0, 1), new Vector2Int(0, -1), new Vector2Int(-1, 0), new Vector2Int(1, 0)
            };
            switch (direction)
            {
                case PortDirection.Top: return allDir[0];
                case PortDirection.Bottom: return allDir[1];
                case PortDirection.Left: return allDir[2];
                case PortDirection.Right: return allDir[3];
                default: return new Vector2Int(0, 0);
            }
        }

        /// <summary>
        /// Gives the opposite side, which is how two neighbouring cells are matched: a port facing
        /// Right meets a cell whose side facing it is Left. Any other value throws.
        /// </summary>
        public static PortDirection InvertPortDirection(PortDirection portDirection)
        {
            switch (portDirection)
            {
                case PortDirection.Top: return PortDirection.Bottom;
                case PortDirection.Bottom: return PortDirection.Top;
                case PortDirection.Left: return PortDirection.Right;
                case PortDirection.Right: return PortDirection.Left;
                default: throw new Exception("PortDirection Invalid");
            }
        }

        /// <summary>
        /// Inverse of GetDirectionFromPort, for unit steps only; for example (-1, 0) gives Left.
        /// Any other vector logs an error and returns Top.
        /// </summary>
        public static PortDirection GetPortDirection(Vector2Int vectorDir)
        {
            Vector2Int[] allDir =
            {
                new Vector2Int(0, 1), new Vector2Int(0, -1), new Vector2Int(-1, 0), new Vector2Int(1, 0)
            };
            if (vectorDir == allDir[0]) return PortDirection.Top;
            if (vectorDir == allDir[1]) return PortDirection.Bottom;
            if (vectorDir == allDir[2]) return PortDirection.Left;
            if (vectorDir == allDir[3]) return PortDirection.Right;
            Debug.LogError("Cannot get correct port direction from vector direction. ");
            return PortDirection.Top;
        }

        /// <summary>
        /// Builds a fresh board of Empty cells, each knowing its own coordinates and holding no
        /// unit; a Width or Height of zero gives an empty array, and a negative one throws.
        /// </summary>
        private void Awake()
        {
            AllGridData = new SingleGirdData[Width, Height];
            for (int x = 0; x < AllGridData.GetLength(0); x++)
            {
                for (int y = 0; y < AllGridData.GetLength(1); y++)
                {
                    SingleGirdData data = new SingleGirdData();
                    data.unitRefering = null;
                    data.singleGridType = SingleGridType.Empty;
                    data.xPos = x;
                    data.yPos = y;

                    AllGridData[x, y] = data;
                }
            }
        }

        /// <summary>
        /// Stamps the unit's footprint onto the board: footprint cell (x, y) lands at the unit
        /// origin plus (x, y), so origin (4, 2) puts footprint cell (1, 0) at (5, 2). The footprint
        /// must lie on the board, or the array write throws.
        /// </summary>
        public void PlaceUnit(UnitOnGridData unitOnGridData)
        {
            SingleGirdData[,] Grids = unitOnGridData.unit.getGridDatas();
            for (int x = 0; x < Grids.GetLength(0); x++)
            {
                for (int y = 0; y < Grids.GetLength(1); y++)
                {
                    var unitPos_X = unitOnGridData.unit.Pos_X + x;
                    var unitPos_Y = unitOnGridData.unit.Pos_Y + y;
                    Grids[x, y].xPos = unitPos_X;
                    Grids[x, y].yPos = unitPos_Y;
                    // Each cell points back at its unit, so lookups on the board can reach the
                    // unit.
                    Grids[x, y].unitRefering = unitOnGridData.unit;
                    AllGridData[unitPos_X, unitPos_Y] = Grids[x, y];
                }
            }

            // Registered after the cells are written, so RemoveLineFromPoint and the connection
            // check can find it by origin.
            UnitDatas.Add(unitOnGridData);

            DebugLogAllGridData();
        }

        /// <summary>
        /// Floors a board-space point to a cell. Unlike the other handlers, it leaves range
        /// checking to the current LineDrawer state, which may reject the cell or return a
        /// different one; the returned cell is the one used.
        /// </summary>
        public void HoverOn(Vector2 PointInGrid)
        {
            int X = Mathf.FloorToInt(PointInGrid.x);
            int Y = Mathf.FloorToInt(PointInGrid.y);

            if (!LineDrawer.LimitPointRule(new Vector2Int(X, Y), out var outPos)) return;

            var grid = AllGridData[outPos.x, outPos.y];
            LineDrawer.OnHoverOnGrid(grid, outPos.x, outPos.y);
        }

        /// <summary>
        /// Floors a board-space point, so (2.7, -0.2) becomes (2, -1), and drops the event when
        /// that cell is off the board.
        /// </summary>
        public void PointeDown(Vector2 PointInGrid)
        {
            int X = Mathf.FloorToInt(PointInGrid.x);
            int Y = Mathf.FloorToInt(PointInGrid.y);

            if (X >= Width || X < 0 || Y >= Height || Y < 0) return;
            var grid = AllGridData[X, Y];
            LineDrawer.OnPointerDown(grid, X, Y);
        }

        /// <summary>
        /// Same flooring and range check as PointeDown, forwarded as a pointer release.
        /// </summary>
        public void PointerUp(Vector2 PointInGrid)
        {
            int X = Mathf.FloorToInt(PointInGrid.x);
            int Y = Mathf.FloorToInt(PointInGrid.y);
            if (X >= Width || X < 0 || Y >= Height || Y < 0) return;
            var grid = AllGridData[X, Y];
            LineDrawer.OnPointerUp(grid, X, Y);
        }

        /// <summary>
        /// Right-click release: logs the cell type and position, then forwards the cell to the
        /// current LineDrawer state.
        /// </summary>
        public void RightClickUp(Vector2 PointInGrid)
        {
            int X = Mathf.FloorToInt(PointInGrid.x);
            int Y = Mathf.FloorToInt(PointInGrid.y);
            if (X >= Width || X < 0 || Y >= Height || Y < 0) return;

            var grid = AllGridData[X, Y];
            Debug.Log($"Right Click On Type: {grid.singleGridType} | X: {X} | Y: {Y}");
            LineDrawer.RightClick(grid, X, Y);
        }

        /// <summary>
        /// Deletes the whole line through the given cell. It collects that cell and its unit,
        /// follows the line's OutPort links forward and its InPort links back, then clears every
        /// collected cell and unit. The unit is found as the first entry whose origin equals (xPos,
        /// yPos), so each line cell is expected to be the origin of its own unit.
        /// </summary>
        public void RemoveLineFromPoint(SingleGirdData data, int xPos, int yPos)
        {
            List<SingleGirdData> gridsData = new List<SingleGirdData>();
            List<UnitOnGridData> unitsData = new List<UnitOnGridData>();
            gridsData.Add(data);
            UnitOnGridData currUnitData = UnitDatas.Find(x => x.unit.Pos_X == xPos && x.unit.Pos_Y == yPos);
            if (currUnitData == null)
            {
                Debug.LogError("数据不匹配！！！");
            }
            unitsData.Add(currUnitData);
            
            
            // Forward first, then backward; both walks start from data, so together the collected
            // cells cover the line from its first cell to its last.
            GetLineUnitRecursive(data, gridsData, unitsData, false);
            GetLineUnitRecursive(data, gridsData, unitsData, true);

            // Each collected cell becomes Empty with a fresh JObject and no unit, which drops its
            // LineName and port entries so later walks and checks skip it.
            foreach (SingleGirdData singleGird in gridsData)
            {
                AllGridData[singleGird.xPos, singleGird.yPos].GridData = new JObject();
                AllGridData[singleGird.xPos, singleGird.yPos].singleGridType = SingleGridType.Empty;
                AllGridData[singleGird.xPos, singleGird.yPos].unitRefering = null;
            }
            
            // The unit objects go back to the CachePool under their GameObject name and leave
            // UnitDatas, so origin lookups no longer find them.
            for (int i = 0; i < unitsData.Count; i++)
            {
                CachePool.I().PutObject(unitsData[i].unit.gameObject.name, unitsData[i].unit.gameObject);
                UnitDatas.Remove(unitsData[i]);
            }
            
            gridsData.Clear();
            unitsData.Clear();
            
            
            // Port states are recomputed from the changed board, and this can also finish the
            // level.
            CheckAllStartPointEndPointForConnection();
        }

        /// <summary>
        /// Removes every line leaving one converter out port. The port cell is the converter origin
        /// plus the port offset, and each of its four neighbours that is on the board is checked.
        /// </summary>
        public void ClearOutPortConnectedLine(ConverterUnit converter, ConverterOutPort outPort)
        {
            Vector2Int[] allDir =
            {
                new Vector2Int(0, 1), new Vector2Int(0, -1), new Vector2Int(-1, 0), new Vector2Int(1, 0)
            };
            
            foreach (Vector2Int dir in allDir)
            {
                int checkPos_X = converter.Pos_X + outPort.Pos_X + dir.x;
                int checkPos_Y = converter.Pos_Y + outPort.Pos_Y + dir.y;

                if (checkPos_X >= 0 && checkPos_X < Width && checkPos_Y >= 0 && checkPos_Y < Height)
                {
                    PortDirection port = GetPortDirection(dir);
                    var singleGridData = AllGridData[checkPos_X, checkPos_Y];

                    if (singleGridData.singleGridType == SingleGridType.Line)
                    {
                        // A line cell touching this out port belongs to it only if its InPort
                        // points back toward the port cell, so lines merely passing alongside are
                        // left in place.
                        if (singleGridData.GridData["InPort"].Value<int>() == (int)InvertPortDirection(port))
                        {
                            // Each match removes a whole line and reruns the connection check.
                            RemoveLineFromPoint(singleGridData, checkPos_X, checkPos_Y);
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Walks one line cell by cell from currGrid, appending each next cell and its unit; the
        /// forward walk follows OutPort and the backward walk follows InPort. It stops at the board
        /// edge, at a non-line cell, at another line's cell, or where the next cell's matching port
        /// does not face back. For example, going forward from (2, 3) with OutPort Right, (3, 3) is
        /// taken only if its InPort is Left. Recursion depth grows with line length.
        /// </summary>
        private void GetLineUnitRecursive(SingleGirdData currGrid, List<SingleGirdData> gridsData, List<UnitOnGridData> unitsData, bool isBackward)
        {
            string lineName = currGrid.GridData["LineName"].Value<string>();
            PortDirection port = (PortDirection)currGrid.GridData[isBackward ? "InPort" : "OutPort"].Value<int>();
            Vector2Int nextPos = GetDirectionFromPort(port);
            int checkPos_X = currGrid.xPos + nextPos.x;
            int checkPos_Y = currGrid.yPos + nextPos.y;
            if (checkPos_X >= Width || checkPos_X < 0 || checkPos_Y >= Height || checkPos_Y < 0) return;
            var nextGrid = AllGridData[checkPos_X, checkPos_Y];
            if (nextGrid.singleGridType != SingleGridType.Line) return;

            if (nextGrid.GridData["LineName"].Value<string>() != lineName) return;
            // In a backward walk the next cell is matched by its OutPort, and in a forward walk by
            // its InPort.
            PortDirection nextPort = InvertPortDirection((PortDirection)nextGrid.GridData[isBackward ? "OutPort" : "InPort"].Value<int>());
            if (port != nextPort) return;
            
            gridsData.Add(nextGrid);
            UnitOnGridData nextUnitData = UnitDatas.Find(x => x.unit.Pos_X == nextGrid.xPos && x.unit.Pos_Y == nextGrid.yPos);
            if (nextUnitData == null)
            {
                Debug.LogError("数据不匹配！！！");
            }
            unitsData.Add(nextUnitData);
            
            GetLineUnitRecursive(nextGrid, gridsData, unitsData, isBackward);
        }

        /// <summary>
        /// The cell at (x, y), or null off the board, where a unit on the border has no neighbour.
        /// </summary>
        private SingleGirdData GetGridDataOnBoard(int x, int y)
        {
            if (x >= Width || x < 0 || y >= Height || y < 0) return null;
            return AllGridData[x, y];
        }

        /// <summary>
        /// Has an empty body; PlaceUnit calls it after each placement.
        /// </summary>
        private void DebugLogAllGridData()
        {
        }

        /// <summary>
        /// Sets every port's connected state from its neighbouring cells and finishes the level
        /// when all end units are reached. A port counts as connected when an adjacent line cell
        /// faces it: outgoing sides (start units, converter out ports) need the line's InPort to
        /// point back at them, and incoming sides (converter in ports, end units) need its OutPort
        /// to. Only the adjacent cell is tested; the line is not followed to its other end.
        /// </summary>
        public void CheckAllStartPointEndPointForConnection()
        {
            Vector2Int[] allDir =
            {
                new Vector2Int(0, 1), new Vector2Int(0, -1), new Vector2Int(-1, 0), new Vector2Int(1, 0)
            };
            // Start units are checked only around their origin cell, and an entry whose unit is
            // not a StartPointUnit is skipped.
            var allStartPointUnitData = UnitDatas.FindAll(x => x.unitType == UnitType.StartUnit);
            foreach (var unitData in allStartPointUnitData)
            {
                StartPointUnit startPointUnit = unitData.unit as StartPointUnit;
                if (startPointUnit == null) continue;
                
                bool isStartPointConnectedToEnd = false;
                
                foreach (Vector2Int dir in allDir)
                {
                    int checkPos_X = startPointUnit.Pos_X + dir.x;
                    int checkPos_Y = startPointUnit.Pos_Y + dir.y;
                    
                    PortDirection port = GetPortDirection(dir);
                    var singleGridData = GetGridDataOnBoard(checkPos_X, checkPos_Y);

                    // The side is off the board or not a line, so it shows no port head.
                    if (singleGridData == null || singleGridData.singleGridType != SingleGridType.Line)
                    {
                        startPointUnit.SetPortHeadVisible(port, false);
                        continue;
                    }
                  
                    // For a start at (0, 0) and a line cell at (1, 0), the port is Right, so the
                    // cell must have InPort Left.
                    if (singleGridData.GridData["InPort"].Value<int>() == (int)InvertPortDirection(port))
                    {
                        startPointUnit.SetPortHeadVisible(port, true);
                        isStartPointConnectedToEnd = true;
                    }
                    else
                    {
                        startPointUnit.SetPortHeadVisible(port, false);
                    }
                }
                startPointUnit.SetIsConnectToEnd(isStartPointConnectedToEnd);
            }


            // Converter ports sit at the converter origin plus the port offset; each side of each
            // port is judged on its own, and its head is shown or hidden to match.
            var allConverterUnitData = UnitDatas.FindAll(x => x.unitType == UnitType.ConverterUnit);
            foreach (var unitData in allConverterUnitData)
            {
                ConverterUnit converterUnit = unitData.unit as ConverterUnit;
                //InPort
                foreach (ConverterInPort converterUnitConverterInPort in converterUnit.converterInPorts)
                {
                    bool isConverterInPortConnectedToStart = false;
                    foreach (Vector2Int dir in allDir)
                    {
                        int checkPos_X = converterUnit.Pos_X + converterUnitConverterInPort.Pos_X + dir.x;
                        int checkPos_Y = converterUnit.Pos_Y + converterUnitConverterInPort.Pos_Y + dir.y; 
                        
                        Vector2Int portPos = new Vector2Int(converterUnit.Pos_X + converterUnitConverterInPort.Pos_X, converterUnit.Pos_Y + converterUnitConverterInPort.Pos_Y);
                        
                        PortDirection port = GetPortDirection(dir);
                        var singleGridData = GetGridDataOnBoard(checkPos_X, checkPos_Y);
                        if (singleGridData == null || singleGridData.singleGridType != SingleGridType.Line)
                        {
                            
                            converterUnit.SetInPortHeadVisible(portPos, port, false);
                            continue;
                        }
                        
                        // An in port is fed by a line whose OutPort points back at it.
                        if (singleGridData.GridData["OutPort"].Value<int>() == (int)InvertPortDirection(port))
                        {
                            isConverterInPortConnectedToStart = true;
                            converterUnit.SetInPortHeadVisible(portPos, port, true);
                        }
                        else
                        {
                            converterUnit.SetInPortHeadVisible(portPos, port, false);
                        }
                    }
                    converterUnitConverterInPort.SetIsConnectToStart(isConverterInPortConnectedToStart);
                }



                //OutPort
                foreach (ConverterOutPort converterUnitConverterOutPort in converterUnit.converterOutPorts)
                {
                    bool isConverterOutPortConnectedToEnd = false;
                    foreach (Vector2Int dir in allDir)
                    {
                        int checkPos_X = converterUnit.Pos_X + converterUnitConverterOutPort.Pos_X + dir.x;
                        int checkPos_Y = converterUnit.Pos_Y + converterUnitConverterOutPort.Pos_Y + dir.y;

                        Vector2Int portPos = new Vector2Int(converterUnit.Pos_X + converterUnitConverterOutPort.Pos_X, converterUnit.Pos_Y + converterUnitConverterOutPort.Pos_Y);
                        
                        PortDirection port = GetPortDirection(dir);
                        var singleGridData = GetGridDataOnBoard(checkPos_X, checkPos_Y);
                        
                        if (singleGridData == null || singleGridData.singleGridType != SingleGridType.Line)
                        {
                            converterUnit.SetOutPortHeadVisible(portPos, port, false);
                            continue;
                        }
            
                        // An out port feeds a line whose InPort points back at it.
                        if (singleGridData.GridData["InPort"].Value<int>() == (int)InvertPortDirection(port))
                        {
                            isConverterOutPortConnectedToEnd = true;
                            converterUnit.SetOutPortHeadVisible(portPos, port, true);
                        }
                        else
                        {
                            converterUnit.SetOutPortHeadVisible(portPos, port, false);
                        }
                    }
                    converterUnitConverterOutPort.SetIsConnectToEnd(isConverterOutPortConnectedToEnd);
                }
            }


            // Starts true, so a board with no end units counts as solved.
            bool isAllEndPointConnectedToStart = true;
            var allEndPointUnitData = UnitDatas.FindAll(x => x.unitType == UnitType.EndUnit);
            foreach (var unitData in allEndPointUnitData)
            {
                EndPointUnit endPointUnit = unitData.unit as EndPointUnit;
                
                if (endPointUnit == null) continue;
                
                bool isEndPointConnectedToStart = false;
                foreach (Vector2Int dir in allDir)
                {
                    int checkPos_X = endPointUnit.Pos_X + dir.x;
                    int checkPos_Y = endPointUnit.Pos_Y + dir.y;
                    
                    PortDirection port = GetPortDirection(dir);
                    var singleGridData = GetGridDataOnBoard(checkPos_X, checkPos_Y);

                    if (singleGridData == null || singleGridData.singleGridType != SingleGridType.Line)
                    {
                        endPointUnit.SetPortHeadVisible(port, false);
                        continue;
                    }
                    
                    if (singleGridData.GridData["OutPort"].Value<int>() == (int)InvertPortDirection(port))
                    {
                        endPointUnit.SetPortHeadVisible(port, true);
                        isEndPointConnectedToStart = true;
                    }
                    else
                    {
                        endPointUnit.SetPortHeadVisible(port, false);
                    }
                }
                endPointUnit.SetIsConnectToStart(isEndPointConnectedToStart);
                // One unconnected end unit is enough to keep the level running.
                if (isEndPointConnectedToStart == false)
                {
                    isAllEndPointConnectedToStart = false;
                }
            }
            
            if (isAllEndPointConnectedToStart)
            {
                GoToNextLevel();
            }
        }

        /// <summary>
        /// Goes to NextLevelName when it is set, and otherwise back to the GoBackDialogue graph.
        /// </summary>
        private void GoToNextLevel()
        {
            if (!string.IsNullOrEmpty(NextLevelName))
            {
                StartCoroutine(IE_GoToNextLevel());
            }
            else
            {
                StartCoroutine(IE_GoBackToDialogue());
            }
        }

        /// <summary>
        /// Disables MouseClickProjector before a 1.6 second wait, so that component is off while
        /// the level ends. It then returns each line unit object and the hover preview to the pool
        /// under the LineDrawer.LineUnit key, unloads this scene and loads the next one additively.
        /// </summary>
        System.Collections.IEnumerator IE_GoToNextLevel()
        {
            MouseClickProjector.enabled = false;
            yield return new WaitForSeconds(1.6f);

            foreach (UnitOnGridData unitOnGridData in UnitDatas)
            {
                if (unitOnGridData.unitType == UnitType.LineUnit)
                {
                	CachePool.I().PutObject(LineDrawer.LineUnit, unitOnGridData.unit.gameObject);
                }
            }

            CachePool.I().PutObject(LineDrawer.LineUnit, LineDrawer.board.drawingState.hoverLineUnit.gameObject);
            
            InGameSceneMgr.I().UnloadScene(gameObject.scene);
            InGameSceneMgr.I().LoadAdditiveScene(NextLevelName);
        }
        
        /// <summary>
        /// Same shutdown with a 1.5 second wait; the dialogue graph is started before this scene is
        /// unloaded.
        /// </summary>
        System.Collections.IEnumerator IE_GoBackToDialogue()
        {
            MouseClickProjector.enabled = false;
            yield return new WaitForSeconds(1.5f);

            PlayText.I().StartPlayGraph(GoBackDialogue);
            InGameSceneMgr.I().UnloadScene(gameObject.scene);
        }
    }
    
    /// <summary>
    /// Pairs a placed unit with the type tag that the connection check uses to find it.
    /// </summary>
    [Serializable]
    public class UnitOnGridData
    {
        public UnitType unitType;
        public UnitBase unit;
    }

    /// <summary>
    /// One board cell. For line cells, GridData holds LineName plus InPort and OutPort as
    /// PortDirection ints, which the walk and the checks above read; cleared cells get a new empty
    /// JObject.
    /// </summary>
    public class SingleGirdData
    {
        public UnitBase unitRefering;
        public int xPos;
        public int yPos;
        public SingleGridType singleGridType;
        public JObject GridData = new JObject();
    }
}
