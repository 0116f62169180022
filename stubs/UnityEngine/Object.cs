// Unity 引擎的替身（stand-in for the Unity engine）：对象、组件、协程与帧循环
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        //没有场景切换，无需处理
        public static void DontDestroyOnLoad(Object target)
        {
        }
    }

    public class ScriptableObject : Object
    {
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
    }

    public class GameObject : Object
    {
        /// <summary>
        /// The name is dropped; in Unity it becomes the object's name.
        /// </summary>
        public GameObject(string name)
        {
        }

        //与引擎一样，添加组件时调用其Awake
        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T();
            component.gameObject = this;
            MethodInfo awake = typeof(T).GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (awake != null)
                awake.Invoke(component, null);
            return component;
        }
    }

    public class MonoBehaviour : Component
    {
        //等待下一帧继续的协程
        static List<IEnumerator> mWaiting = new List<IEnumerator>();
        //本帧正在继续的协程
        static List<IEnumerator> mThisFrame;

        /// <summary>
        /// 立即执行到第一个yield，之后在以后的帧里继续
        /// </summary>
        public void StartCoroutine(IEnumerator routine)
        {
            Step(routine);
        }

        static void Step(IEnumerator routine)
        {
            try
            {
                if (routine.MoveNext())
                    mWaiting.Add(routine);
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
        }

        /// <summary>
        /// 宿主的主循环：运行一帧，返回是否还有协程
        /// </summary>
        public static bool RunFrame()
        {
            Time.NextFrame();
            mThisFrame = mWaiting;
            mWaiting = new List<IEnumerator>();
            for (int i = 0; mThisFrame != null && i < mThisFrame.Count; i++)
            {
                IEnumerator routine = mThisFrame[i];
                // Only an unfinished WWW holds a coroutine back; any other yielded value resumes
                // it on the next frame, even one that Unity would wait on.
                WWW www = routine.Current as WWW;
                if (www != null && !www.isDone)
                    mWaiting.Add(routine);
                else
                    Step(routine);
            }
            mThisFrame = null;
            return mWaiting.Count > 0;
        }

        //退出程序时停止所有协程
        internal static void StopAllRoutines()
        {
            mWaiting.Clear();
            mThisFrame = null;
        }
    }

    public static class Time
    {
        static readonly System.Diagnostics.Stopwatch mClock = System.Diagnostics.Stopwatch.StartNew();
        static float mLastFrameTime;

        public static float deltaTime { get; private set; }

        public static float realtimeSinceStartup
        {
            get { return (float)mClock.Elapsed.TotalSeconds; }
        }

        internal static void NextFrame()
        {
            //一帧至少1毫秒，不空转
            System.Threading.Thread.Sleep(1);
            float now = realtimeSinceStartup;
            deltaTime = now - mLastFrameTime;
            mLastFrameTime = now;
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        public static void LogWarning(object message)
        {
            Console.WriteLine("Warning: " + message);
        }

        public static void LogError(object message)
        {
            Console.Error.WriteLine("Error: " + message);
        }
    }
}
