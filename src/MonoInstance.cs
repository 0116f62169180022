/*
 * Lazily creates one persistent GameObject with this component, so plain classes can reach
 * MonoBehaviour features through Instance.
 */
using UnityEngine;

/// <summary>
/// 用于需要使用mono方法调用的类，作为静态的单件模式
/// </summary>
public class MonoInstance : MonoBehaviour
{
    static MonoInstance instance = null;
    public static MonoInstance Instance
    {
        get
        {
            if (instance == null)
            {
                // AddComponent runs Awake at once, so the new object is marked to survive scene
                // loads.
                instance = new GameObject("MonoInstance").AddComponent<MonoInstance>();
            }
            return instance;
        }
    }

    /// <summary>
    /// 防止Destory
    /// </summary>
    void Awake()
    {
        DontDestroyOnLoad(gameObject);
    }


    /// <summary>
    /// 释放Monoinstance
    /// </summary>
    void OnDestroy()
    {
        // Clearing the field lets the next Instance access create a fresh object.
        instance = null;
    }
}
