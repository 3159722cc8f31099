using System;
using TMPro;

namespace NewPlayText
{
    /// <summary>
    /// Types a passage into a text box one character at a time, driven by UpdateTick. For example,
    /// at 18 characters a second, "Hello" is fully shown after about 0.28 s.
    /// </summary>
    [Serializable]
    public class TextDisplayer
    {
        public enum Status
        {
            Idle,
            Typing,
            TextEnd,
        }

        public Status status { get; private set; } = Status.Idle;

        TMP_Text textTarget;
        float charsPerSecond;
        float currentSpeed;

        string fullText = string.Empty;
        // Characters typed so far, with the fraction of the next one.
        float typedProgress;
        Action onFinished;

        public void Setup(TMP_Text text, float charsPerSecond)
        {
            textTarget = text;
            this.charsPerSecond = charsPerSecond;
        }

        /// <summary>
        /// Empties the text box and types text from its start. onFinished runs once, from
        /// UpdateTick, when the whole text shows.
        /// </summary>
        public void StartPlayText(string text, Action onFinished)
        {
            fullText = text;
            typedProgress = 0f;
            currentSpeed = charsPerSecond;
            this.onFinished = onFinished;
            status = Status.Typing;
            textTarget.text = string.Empty;
        }

        /// <summary>
        /// Types on by deltaTime's worth of characters; at a high speed several appear at once.
        /// </summary>
        public void UpdateTick(float deltaTime)
        {
            if (status != Status.Typing)
            {
                return;
            }
            typedProgress = Math.Min(typedProgress + deltaTime * currentSpeed, fullText.Length);
            textTarget.text = fullText.Substring(0, (int)typedProgress);
            if ((int)typedProgress == fullText.Length)
            {
                status = Status.TextEnd;
                onFinished.Invoke();
            }
        }

        /// <summary>
        /// Types the rest of the passage at PlayText.SkippingTypingSpeed, from where it is.
        /// </summary>
        public void StartSkipping()
        {
            currentSpeed = PlayText.SkippingTypingSpeed;
        }
    }
}
