/*
 * Collects fixed values shared across the base system: save format versions, the default time
 * scale, addressable asset paths, save file locations and scene identifiers.
 */
using System;
using UnityEngine;

namespace Telvelor.BaseSystem
{
    public static class Constant
    {
        #region Version
        public static readonly decimal SaveFileVersion = 0.1m;
        public static readonly decimal PlayerSettingsVersion = 0.1m;
        #endregion

        #region DefaultValue
        public const float DefaultTimeScale = 1f;
        #endregion

        #region AddressablePath
        public const string GameUIPath = "Assets/Prefabs/UI/GameUI.prefab";
        public const string LoadingPanelPath = "Assets/Prefabs/UI/LoadingPanel.prefab";
        public const string AudioSettingsPath = "Assets/Data/Settings/Audio Settings.asset";
        #endregion

        #region SaveFile
        public const string SaveFolderPath = "SaveFiles";
        /// <summary>
        /// Concatenated at compile time from the save folder and the file name.
        /// </summary>
        public const string SaveFilePath = SaveFolderPath + "/Main.save";
        public const string PlayerSettingFilePath = "Settings.json";
        #endregion

        #region Scene
        /// <summary>
        /// Passed to LoadSceneAsyn by bare name; the two scenes below are addressable asset paths.
        /// </summary>
        public const string InitSceneName = "InitEverything";
        public const string GameMainLevelName = "Assets/Scenes/Main/DialogScene.unity";
        /// <summary>
        /// CheckStatus compares this with the active scene's path, so it must stay a full asset
        /// path.
        /// </summary>
        public const string MainMenuSceneName = "Assets/Scenes/Menu/MainMenuScene.unity";
        #endregion

    
    }
}
