/*
 * Data kept on disk between runs: the player's settings and the save file. Each is stamped with a
 * version from Constant, so files of another version can be told apart.
 */
using System;

namespace Telvelor.BaseSystem
{
    [Serializable]
    public class PlayerSettings
    {
        public enum LanguageEnum
        {
            English, ChineseSimplified
        }

        /// <summary>
        /// SaveFileFactory throws away a file whose version differs from this one and uses fresh
        /// defaults instead.
        /// </summary>
        public decimal Version = Constant.PlayerSettingsVersion;

        public bool isFullScreen = false;

        /// <summary>
        /// Width first, then height.
        /// </summary>
        public int[] Resolution = new int[] { 1600, 900 };

        public float MusicVolume = 1f;
        public float SFX_Volume = 1f;

        public LanguageEnum Language = LanguageEnum.English;
    }

    [Serializable]
    public class SaveFileStruct
    {
        public decimal Version = Constant.SaveFileVersion;
    }
}
