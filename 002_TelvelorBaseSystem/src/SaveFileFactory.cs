/*
 * Each load reads its file, falls back to defaults, and hands the result to the callback before
 * the method returns. Each save writes first and then calls back. Read and Write share the path
 * built under the persistent data folder and the Newtonsoft serialisation.
 */
using Newtonsoft.Json;
using System.IO;
using UnityEngine;
using UnityEngine.Events;

namespace Telvelor.BaseSystem
{
    /// <summary>
    /// Reads and writes the settings and the save as JSON under Application.persistentDataPath. A
    /// missing file, or one of another version than Constant's, gives a new default object.
    /// </summary>
    public static class SaveFileFactory
    {
        public static void LoadPlayerSettings(UnityAction<PlayerSettings> callback)
        {
            PlayerSettings settings = Read<PlayerSettings>(Constant.PlayerSettingFilePath);
            // Versions are decimals compared exactly, so a file at 1.0 read by code at 1.1 is
            // replaced by defaults, and the next save overwrites what it held.
            if (settings == null || settings.Version != Constant.PlayerSettingsVersion)
            {
                settings = new PlayerSettings();
            }
            // The callback runs synchronously and may be null.
            callback?.Invoke(settings);
        }

        public static void SavePlayerSettings(PlayerSettings settings, UnityAction callback)
        {
            Write(Constant.PlayerSettingFilePath, settings);
            callback?.Invoke();
        }

        public static void LoadSaveFile(UnityAction<SaveFileStruct> callback)
        {
            SaveFileStruct saveFile = Read<SaveFileStruct>(Constant.SaveFilePath);
            if (saveFile == null || saveFile.Version != Constant.SaveFileVersion)
            {
                saveFile = new SaveFileStruct();
            }
            callback?.Invoke(saveFile);
        }

        public static void SaveSaveFile(SaveFileStruct saveFile, UnityAction callback)
        {
            Write(Constant.SaveFilePath, saveFile);
            callback?.Invoke();
        }

        /// <summary>
        /// Gives null for a missing file, and DeserializeObject gives null for an empty one, so
        /// both fall back to defaults. Text that is not valid JSON throws, and nothing here catches
        /// it.
        /// </summary>
        static T Read<T>(string relativePath) where T : class
        {
            string path = Path.Combine(Application.persistentDataPath, relativePath);
            if (!File.Exists(path))
            {
                return null;
            }
            return JsonConvert.DeserializeObject<T>(File.ReadAllText(path));
        }

        static void Write(string relativePath, object data)
        {
            string path = Path.Combine(Application.persistentDataPath, relativePath);
            // Creates any missing folders in relativePath first, so the write does not fail when
            // the folder does not exist yet.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // Replaces the whole file; Indented keeps the JSON easy to read.
            File.WriteAllText(path, JsonConvert.SerializeObject(data, Formatting.Indented));
        }
    }
}
