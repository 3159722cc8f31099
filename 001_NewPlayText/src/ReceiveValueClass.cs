/*
 * Serializable string value, empty by default, paired with an inspector-hidden guid.
 */
using System;
using UnityEngine;
[Serializable]
public class ReceiveValueClass {
    [HideInInspector]
    public string guid;
    public string Value = String.Empty;
}
