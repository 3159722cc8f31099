using System;
using System.Globalization;
using TMPro;

namespace NewPlayText
{
    /// <summary>
    /// Types a passage into a text box one character at a time. UpdateTick drives it. For
    /// example, at 18 characters a second, "Hello" is fully shown after about 0.28 s.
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
        // Where each character starts in fullText. A character is one text element, so a
        // surrogate pair or a letter with its accents appears whole.
        int[] charStarts = new int[0];
        // Characters typed so far, with the fraction of the next one.
        float typedProgress;
        int shownChars;
        Action onFinished;

        /// <summary>
        /// Sets the text box and the typing speed. Any passage being typed is dropped.
        /// </summary>
        public void Setup(TMP_Text text, float charsPerSecond)
        {
            textTarget = text;
            this.charsPerSecond = charsPerSecond;
            currentSpeed = charsPerSecond;
            onFinished = null;
            status = Status.Idle;
        }

        /// <summary>
        /// Empties the text box and starts typing text from its start. onFinished runs once, from
        /// UpdateTick, when the whole text shows.
        /// </summary>
        public void StartPlayText(string text, Action onFinished)
        {
            fullText = text ?? string.Empty;
            charStarts = StringInfo.ParseCombiningCharacters(fullText);
            typedProgress = 0f;
            shownChars = 0;
            currentSpeed = charsPerSecond;
            this.onFinished = onFinished;
            status = Status.Typing;
            ShowText(string.Empty);
        }

        /// <summary>
        /// Types on by deltaTime's worth of characters; at a high speed several appear at once. A
        /// speed of zero or less shows the whole text at once.
        /// </summary>
        public void UpdateTick(float deltaTime)
        {
            if (status != Status.Typing)
            {
                return;
            }

            int totalChars = charStarts.Length;
            if (currentSpeed > 0f)
            {
                typedProgress += Math.Max(0f, deltaTime) * currentSpeed;
            }
            else
            {
                typedProgress = totalChars;
            }

            int typedChars = typedProgress >= totalChars ? totalChars : (int)typedProgress;
            if (typedChars != shownChars)
            {
                shownChars = typedChars;
                int length = shownChars < totalChars ? charStarts[shownChars] : fullText.Length;
                ShowText(fullText.Substring(0, length));
            }

            if (shownChars >= totalChars)
            {
                status = Status.TextEnd;
                // Cleared before the call, so it runs once even if it starts another passage.
                Action finished = onFinished;
                onFinished = null;
                finished?.Invoke();
            }
        }

        /// <summary>
        /// Types the rest of the passage at PlayText.SkippingTypingSpeed, from where it is.
        /// </summary>
        public void StartSkipping()
        {
            if (status == Status.Typing)
            {
                currentSpeed = PlayText.SkippingTypingSpeed;
            }
        }

        void ShowText(string text)
        {
            if (textTarget != null)
            {
                textTarget.text = text;
            }
        }
    }
}
