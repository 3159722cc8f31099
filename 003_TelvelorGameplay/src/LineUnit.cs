/*
 * One grid cell of a drawn line. It prebuilds a lookup of child objects, one per entry-side and
 * exit-side pair in full and half length, and shows only the one matching the requested routing.
 * Every variant renders with one shared material, so a line colour set after a variant is chosen
 * recolours whatever is visible. getGridDatas reports the last routing and line name so the grid
 * can read back what this cell carries. OnEnable resets the name and OnDisable hides every
 * variant.
 */
using Newtonsoft.Json.Linq;
using Telvelor.Framework;
using System.Collections.Generic;
using UnityEngine;

namespace Telvelor.Gameplay
{
    public class LineUnit : UnitBase
    {
        public LineSettingsDataSO lineSettings;


        [Header("Turn Left")]
        public GameObject BottomLeft;
        public GameObject LeftTop;
        public GameObject TopRight;
        public GameObject RightBottom;


        [Header("Turn Right")]
        public GameObject BottomRight;
        public GameObject LeftBottom;
        public GameObject TopLeft;
        public GameObject RightTop;


        [Header("Straight")]
        public GameObject BottomTop;
        public GameObject TopBottom;
        public GameObject LeftRight;
        public GameObject RightLeft;

        [Header("Half Straight")]
        public GameObject Half_BottomTop;
        public GameObject Half_LeftRight;
        public GameObject Half_TopBottom;
        public GameObject Half_RightLeft;



        /// <summary>
        /// Full-length variants keyed by entry side; each side holds three entries, one per other
        /// side, so every pair of distinct sides maps to exactly one object.
        /// </summary>
        private Dictionary<PortDirection, List<CachedPortData>> inPortDicCached = new Dictionary<PortDirection, List<CachedPortData>>();
        /// <summary>
        /// Half-length variants are straight only: each entry side maps to its opposite side.
        /// </summary>
        private Dictionary<PortDirection, List<CachedPortData>> halfLengthCached = new Dictionary<PortDirection, List<CachedPortData>>();

        /// <summary>
        /// The variant currently shown; it is hidden before the next one is shown, so the setters
        /// leave at most one variant active.
        /// </summary>
        private GameObject currActiveObject;
        /// <summary>
        /// Reported in grid data until a setter runs, and reset by OnEnable.
        /// </summary>
        private string cachedLineName = "Unknown";
        /// <summary>
        /// Defaults to Left, the zero enum value, until a setter runs.
        /// </summary>
        private PortDirection cachedInPort;
        private PortDirection cachedOutPort;

        private Material cachedMaterial;

        public PortDirection InPortDirection { get => cachedInPort; }
        public PortDirection OutPortDirection { get => cachedOutPort; }

        private void Awake()
        {
            var bottomLeft = new CachedPortData(PortDirection.Bottom, PortDirection.Left, BottomLeft);
            PutDataIntoDicForCache(bottomLeft);

            var leftTop = new CachedPortData(PortDirection.Left, PortDirection.Top, LeftTop);
            PutDataIntoDicForCache(leftTop);

            var topRight = new CachedPortData(PortDirection.Top, PortDirection.Right, TopRight);
            PutDataIntoDicForCache(topRight);

            var rightBottom = new CachedPortData(PortDirection.Right, PortDirection.Bottom, RightBottom);
            PutDataIntoDicForCache(rightBottom);

            var bottomRight = new CachedPortData(PortDirection.Bottom, PortDirection.Right, BottomRight);
            PutDataIntoDicForCache(bottomRight);

            var leftBottom = new CachedPortData(PortDirection.Left, PortDirection.Bottom, LeftBottom);
            PutDataIntoDicForCache(leftBottom);

            var topLeft = new CachedPortData(PortDirection.Top, PortDirection.Left, TopLeft);
            PutDataIntoDicForCache(topLeft);

            var rightTop = new CachedPortData(PortDirection.Right, PortDirection.Top, RightTop);
            PutDataIntoDicForCache(rightTop);

            var bottomTop = new CachedPortData(PortDirection.Bottom, PortDirection.Top, BottomTop);
            PutDataIntoDicForCache(bottomTop);

            var topBottom = new CachedPortData(PortDirection.Top, PortDirection.Bottom, TopBottom);
            PutDataIntoDicForCache(topBottom);

            var leftRight = new CachedPortData(PortDirection.Left, PortDirection.Right, LeftRight);
            PutDataIntoDicForCache(leftRight);

            var rightLeft = new CachedPortData(PortDirection.Right, PortDirection.Left, RightLeft);
            PutDataIntoDicForCache(rightLeft);


            var half_BottomTop = new CachedPortData(PortDirection.Bottom, PortDirection.Top, Half_BottomTop);
            halfLengthCached.AddEX(half_BottomTop.InPortDir, half_BottomTop);

            var half_LeftRight = new CachedPortData(PortDirection.Left, PortDirection.Right, Half_LeftRight);
            halfLengthCached.AddEX(half_LeftRight.InPortDir, half_LeftRight);

            var half_TopBottom = new CachedPortData(PortDirection.Top, PortDirection.Bottom, Half_TopBottom);
            halfLengthCached.AddEX(half_TopBottom.InPortDir, half_TopBottom);

            var half_RightLeft = new CachedPortData(PortDirection.Right, PortDirection.Left, Half_RightLeft);
            halfLengthCached.AddEX(half_RightLeft.InPortDir, half_RightLeft);


            // The first renderer found supplies the material. Assigning that instance to every
            // child renderer of every variant makes them all share it, so one SetColor call later
            // recolours the line whatever variant is active. Variants without renderers are
            // skipped.
            foreach (var keySet in inPortDicCached.Keys)
            {
                var valSet = inPortDicCached[keySet];

                foreach (var dataSet in valSet)
                {
                    var childRenderer = dataSet.Unit.GetComponentsInChildren<Renderer>();
                    if (childRenderer.Length == 0) continue;
                    // The material is taken only once, so the half-length loop below reuses the
                    // one taken from the full-length variants.
                    if (cachedMaterial == null)
                    {
                        cachedMaterial = childRenderer[0].material;
                    }

                    foreach (var renderer in childRenderer)
                    {
                        renderer.material = cachedMaterial;
                    }
                }
            }

            foreach (var keySet in halfLengthCached.Keys)
            {
                var valSet = halfLengthCached[keySet];

                foreach (var dataSet in valSet)
                {
                    var childRenderer = dataSet.Unit.GetComponentsInChildren<Renderer>();
                    if (childRenderer.Length == 0) continue;
                    if (cachedMaterial == null)
                    {
                        cachedMaterial = childRenderer[0].material;
                    }
                    foreach (var renderer in childRenderer)
                    {
                        renderer.material = cachedMaterial;
                    }
                }
            }
        }


        private void OnEnable()
        {
            // Each enable starts with an unknown line name, so data from a previous use is not
            // reported.
            cachedLineName = "Unknown";
        }

        /// <summary>
        /// Hides every variant, not only currActiveObject; currActiveObject itself keeps its
        /// reference.
        /// </summary>
        private void OnDisable()
        {
            foreach (var keySet in inPortDicCached.Keys)
            {
                var valSet = inPortDicCached[keySet];

                foreach (var dataSet in valSet)
                {
                    dataSet.Unit.SetActive(false);
                }
            }

            foreach (var keySet in halfLengthCached.Keys)
            {
                var valSet = halfLengthCached[keySet];

                foreach (var dataSet in valSet)
                {
                    dataSet.Unit.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Files the variant under its entry side for the lookup in SetPortDirectionDisplay.
        /// </summary>
        private void PutDataIntoDicForCache(CachedPortData data)
        {
            inPortDicCached.AddEX(data.InPortDir, data);
        }

        public void SetPortDirectionDisplay(PortDirection inPort, PortDirection outPort, string LineName, bool isValidation)
        {
            // The routing is cached before the lookup, so getGridDatas reports the requested sides
            // even when no variant matches.
            cachedLineName = LineName;
            cachedInPort = inPort;
            cachedOutPort = outPort;



            // The key lookup cannot miss because Awake fills all four sides; the exit lookup
            // misses when in and out are the same side, which leaves the current variant visible.
            // Example: Bottom in and Left out shows BottomLeft.
            var data = inPortDicCached[inPort].Find(x => x.OutPortDir == outPort);
            if (data == null) return;
            if (currActiveObject != null)
            {
                currActiveObject.SetActive(false);
            }

            currActiveObject = data.Unit;
            currActiveObject.SetActive(true);



            // Valid lines take their colours from the settings entry whose LineName matches; an
            // unknown name returns with the new variant shown but the previous colours kept.
            // Invalid lines use the single InvalidLineColor set.
            if (isValidation)
            {
                var colorData = lineSettings.lineColorDatas.Find(x => x.LineName == LineName);

                if(colorData == null) return;

                cachedMaterial.SetColor("_LineEdgeColor", colorData.LineEdgeColor);
                cachedMaterial.SetColor("_LineBaseColor", colorData.LineBaseColor);
                cachedMaterial.SetColor("_LineWireColor", colorData.LineWireColor);
            }
            else
            {
                cachedMaterial.SetColor("_LineEdgeColor", lineSettings.InvalidLineColor.LineEdgeColor);
                cachedMaterial.SetColor("_LineBaseColor", lineSettings.InvalidLineColor.LineBaseColor);
                cachedMaterial.SetColor("_LineWireColor", lineSettings.InvalidLineColor.LineWireColor);
            }
        }


        /// <summary>
        /// Same flow as SetPortDirectionDisplay, but over the half-length straight variants, so
        /// only opposite sides match. Example: Left in and Right out shows Half_LeftRight, while
        /// Left in and Top out changes only the cached routing.
        /// </summary>
        public void SetHalfDirection(PortDirection inPort,PortDirection outPort,string LineName, bool isValidation)
        {
            cachedLineName = LineName;
            cachedInPort = inPort;
            cachedOutPort = outPort;
            var data = halfLengthCached[inPort].Find(x => x.OutPortDir == outPort);
            if (data == null) return;
            if (currActiveObject != null)
            {
                currActiveObject.SetActive(false);
            }

            currActiveObject = data.Unit;
            currActiveObject.SetActive(true);

            if (isValidation)
            {
                var colorData = lineSettings.lineColorDatas.Find(x => x.LineName == LineName);

                if(colorData == null) return;
                
                cachedMaterial.SetColor("_LineEdgeColor", colorData.LineEdgeColor);
                cachedMaterial.SetColor("_LineBaseColor", colorData.LineBaseColor);
                cachedMaterial.SetColor("_LineWireColor", colorData.LineWireColor);
            }
            else
            {
                cachedMaterial.SetColor("_LineEdgeColor", lineSettings.InvalidLineColor.LineEdgeColor);
                cachedMaterial.SetColor("_LineBaseColor", lineSettings.InvalidLineColor.LineBaseColor);
                cachedMaterial.SetColor("_LineWireColor", lineSettings.InvalidLineColor.LineWireColor);
            }
        }




        /// <summary>
        /// Packs the cached name and sides, as ints, into a single Line cell; the ints follow
        /// PortDirection numbering, e.g. Top is 2.
        /// </summary>
        public override SingleGirdData[,] getGridDatas()
        {
            var data = new JObject();
            data.Add("LineName", cachedLineName);
            data.Add("InPort", (int)cachedInPort);
            data.Add("OutPort", (int)cachedOutPort);

            var temp = new SingleGirdData[1, 1];

            temp[0, 0] = new SingleGirdData()
            {
                singleGridType = SingleGridType.Line,
                GridData = data,
            };

            return temp;
        }
    }

    /// <summary>
    /// Record tying one entry side and one exit side to the object that draws that routing.
    /// </summary>
    public class CachedPortData
    {
        public PortDirection InPortDir;
        public PortDirection OutPortDir;
        public GameObject Unit;

        public CachedPortData(PortDirection inPortDir, PortDirection outPortDir, GameObject unit)
        {
            InPortDir = inPortDir;
            OutPortDir = outPortDir;
            Unit = unit;
        }
    }
}
