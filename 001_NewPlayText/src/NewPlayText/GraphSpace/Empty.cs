using System;

namespace NewPlayText.GraphSpace
{
    /// <summary>
    /// The type of every dialogue port. A port only marks a link; no value goes through it.
    /// </summary>
    [Serializable]
    public class Empty
    {
    }
}
