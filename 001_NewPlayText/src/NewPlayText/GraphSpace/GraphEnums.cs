namespace NewPlayText.GraphSpace
{
    public enum MiniGameType
    {
        HackingMinGame,
    }

    /// <summary>
    /// The screen spot an avatar is shown at.
    /// </summary>
    public enum AvatarPosition
    {
        Left,
        Middle,
        Right,
    }

    /// <summary>
    /// How a new avatar comes in: fading in place, or fading in while moving from the left or
    /// the right.
    /// </summary>
    public enum AvatarAnimation
    {
        Fade,
        FadeLeft,
        FadeRight,
    }

    public enum BGMNodeControlType
    {
        Play,
        Stop,
        StopImmediately,
    }
}
