using System;
using System.Collections.Generic;

namespace NewPlayText.GraphSpace
{
    /// <summary>
    /// A graph's variables, one value per language. Each ReplaceClass holds a variable's values in
    /// the order of Languages: Value[i] is the value for Languages[i].
    /// </summary>
    [Serializable]
    public class DialogueProfile
    {
        public List<string> Languages = new List<string> { "English", "中文" };

        public List<ReplaceClass> ReplaceClasses = new List<ReplaceClass>();

        /// <summary>
        /// Sets the variable's value for one language. A new variable gets an entry, a language
        /// not in Languages is added to it, and the entry's value list grows to reach its slot.
        /// </summary>
        public void SetValue(string key, string value, string language)
        {
            int languageIndex = Languages.IndexOf(language);
            if (languageIndex < 0)
            {
                Languages.Add(language);
                languageIndex = Languages.Count - 1;
            }

            ReplaceClass replaceClass = FindReplaceClass(key);
            if (replaceClass == null)
            {
                replaceClass = new ReplaceClass();
                replaceClass.Variable = key;
                ReplaceClasses.Add(replaceClass);
            }
            if (replaceClass.Value == null)
            {
                replaceClass.Value = new List<string>();
            }
            while (replaceClass.Value.Count <= languageIndex)
            {
                replaceClass.Value.Add(string.Empty);
            }
            replaceClass.Value[languageIndex] = value;
        }

        /// <summary>
        /// The variable's value in that language when set. Otherwise the value of the first
        /// language that has one, so a name set only under "中文" still shows in English. Null when
        /// the variable is unknown or has no value in any language.
        /// </summary>
        public string GetValue(string key, string language)
        {
            ReplaceClass replaceClass = FindReplaceClass(key);
            if (replaceClass == null || replaceClass.Value == null)
            {
                return null;
            }

            int languageIndex = Languages.IndexOf(language);
            if (languageIndex >= 0 && languageIndex < replaceClass.Value.Count && !string.IsNullOrEmpty(replaceClass.Value[languageIndex]))
            {
                return replaceClass.Value[languageIndex];
            }

            foreach (string value in replaceClass.Value)
            {
                if (!string.IsNullOrEmpty(value))
                {
                    return value;
                }
            }
            return null;
        }

        ReplaceClass FindReplaceClass(string key)
        {
            foreach (ReplaceClass replaceClass in ReplaceClasses)
            {
                if (replaceClass.Variable == key)
                {
                    return replaceClass;
                }
            }
            return null;
        }
    }
}
