/*
 * Base for grid pieces: holds the grid owner, the position and the footprint size. Subclasses
 * override registration and the per-cell description, which by default do nothing and return null.
 */
using Telvelor.Framework;
using UnityEngine;

namespace Telvelor.Gameplay
{
    public class UnitBase : MonoBehaviour
    {
        [Header("Unit Base")]
        public GridHolder gridHolder;
        public int Pos_X;
        public int Pos_Y;

        public int Size_Width;
        public int Size_Height;

        public virtual SingleGirdData[,] getGridDatas()
        {
            return null;
        }

        public virtual void RegisterSelfToHolder()
        {

        }
    }
}
