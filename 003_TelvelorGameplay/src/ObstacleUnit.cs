/*
 * Blocking piece that registers as an obstacle and fills its whole Size_Width by Size_Height
 * footprint with Obstacle cells.
 */
using Newtonsoft.Json.Linq;

namespace Telvelor.Gameplay
{
    public class ObstacleUnit : UnitBase
    {
        private void Awake()
        {
            RegisterSelfToHolder();
        }


        public override void RegisterSelfToHolder()
        {
            var gridData = new UnitOnGridData
            {
                unitType = UnitType.ObstacleUnit,
                unit = this
            };
            gridHolder.PlaceUnit(gridData);
        }

        public override SingleGirdData[,] getGridDatas()
        {
            // Every cell shares this one empty JObject, so obstacle cells carry no per-cell data.
            // A zero width or height yields an empty array.
            var data = new JObject();

            var temp = new SingleGirdData[Size_Width, Size_Height];

            for (int i = 0; i < Size_Width; i++)
            {
                for (int j = 0; j < Size_Height; j++)
                {
                    temp[i, j] = new SingleGirdData()
                    {
                        singleGridType = SingleGridType.Obstacle,
                        GridData = data,
                    };
                }
            }

            return temp;
        }
    }
}
