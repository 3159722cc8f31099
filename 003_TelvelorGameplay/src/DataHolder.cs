/*
 * Enumerations shared by gameplay units: port sides, unit kinds and per-cell grid contents. Values
 * are explicit because LineUnit writes PortDirection into grid JSON as an int.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using UnityEngine;

namespace Telvelor.Gameplay
{
    [Serializable]
    public enum PortDirection
    {
        Left = 0,
        Right = 1,
        Top = 2,
        Bottom = 3,
    }

    [Serializable]
    public enum UnitType
    {
        StartUnit = 0,
        LineUnit = 1 ,
        EndUnit = 2, 
        ConverterUnit = 3,
        ObstacleUnit = 4,
    }
    public enum SingleGridType
    {
        Empty = 0,
        StartPoint = 1,
        EndPoint = 2,
        Line = 3,
        Obstacle = 4,
        ConverterInPoint = 5,
        ConverterOutPoint = 6,
        ConverterBody = 7,
    }
}
