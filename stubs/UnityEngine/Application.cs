// Unity 引擎的替身（stand-in for the Unity engine）：平台与路径、PlayerPrefs、Resources、JSON
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13,
    }

    /// <summary>
    /// 平台与路径由宿主程序设置
    /// </summary>
    public static class Application
    {
        public static RuntimePlatform platform = RuntimePlatform.LinuxPlayer;
        public static string dataPath;
        public static string persistentDataPath;
        public static string streamingAssetsPath;

        public static void OpenURL(string url)
        {
            // Only prints the URL; Unity would open it in a browser.
            Console.WriteLine("OpenURL: " + url);
        }

        //结束宿主的帧循环
        public static void Quit()
        {
            // Unity would end the application; this stub only drops the waiting coroutines, so the
            // host's RunFrame returns false.
            MonoBehaviour.StopAllRoutines();
        }
    }

    /// <summary>
    /// 保存在persistentDataPath下的文件里，下次运行仍可读取
    /// </summary>
    public static class PlayerPrefs
    {
        static string FilePath
        {
            get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); }
        }

        static Dictionary<string, string> Load()
        {
            if (!File.Exists(FilePath))
                return new Dictionary<string, string>();
            return JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath));
        }

        public static string GetString(string key, string defaultValue)
        {
            string value;
            return Load().TryGetValue(key, out value) ? value : defaultValue;
        }

        public static void SetString(string key, string value)
        {
            Dictionary<string, string> prefs = Load();
            prefs[key] = value;
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(FilePath, JsonSerializer.Serialize(prefs));
        }
    }

    public class TextAsset : Object
    {
        public TextAsset(string text)
        {
            this.text = text;
        }

        public string text { get; private set; }
    }

    /// <summary>
    /// 从dataPath/Resources读取：TextAsset为name.txt，ScriptableObject为name.json
    /// </summary>
    public static class Resources
    {
        public static T Load<T>(string path) where T : Object
        {
            string file = Path.Combine(Application.dataPath, "Resources", path);
            if (typeof(T) == typeof(TextAsset))
                return File.Exists(file + ".txt") ? new TextAsset(File.ReadAllText(file + ".txt")) as T : null;
            return File.Exists(file + ".json") ? JsonUtility.FromJson<T>(File.ReadAllText(file + ".json")) : null;
        }

        public static void UnloadUnusedAssets()
        {
            // Unity returns an AsyncOperation and unloads unused assets; here it only forces a
            // garbage collection.
            GC.Collect();
        }
    }

    public static class JsonUtility
    {
        static readonly JsonSerializerOptions mOptions = new JsonSerializerOptions { IncludeFields = true };

        //只填充公有字段，文本里没有的字段保留默认值
        public static T FromJson<T>(string json)
        {
            return JsonSerializer.Deserialize<T>(json, mOptions);
        }
    }
}
