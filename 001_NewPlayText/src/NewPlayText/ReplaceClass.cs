/*
 * Serializable record pairing a variable name with a list of values and a showing flag; the
 * constructor leaves none of them null.
 */
using System;
using System.Collections.Generic;

namespace NewPlayText
{
    [Serializable]
    public class ReplaceClass
    {
        public bool showing;
        public string Variable;
        [UnityEngine.SerializeField]
        public List<string> Value;

        public ReplaceClass()
        {
            showing = false;
            Variable = string.Empty;
            Value = new List<string>();
        }
    }
}
