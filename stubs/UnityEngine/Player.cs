// Stand-in for the Unity engine: the player loop (scene load, frames, coroutines), time, input, prefs and the platform.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
  // スタートがシーンを読み込み、フレームを回す
  public static class Player
  {
    internal static bool itsLoaded;
    internal static bool itsQuit;
    internal static long itsFrame;
    internal static float itsStep = 0.02f;
    internal static List<Coroutine> itsCoroutines = new List<Coroutine>();
    static GameObject[] itsRoots = new GameObject[0];
    static List<BoxCollider2D> itsColliders; // 木が変わるまで使う
    static readonly Dictionary<(Type, string), MethodInfo> itsMethods = new Dictionary<(Type, string), MethodInfo>();

    public static bool hasQuit => itsQuit;

    // 何も無いところから読み込む。全ての Awake と OnEnable を呼ぶ
    public static void LoadScene(GameObject[] theRoots, float theStep)
    {
      itsLoaded = false;
      itsQuit = false;
      itsFrame = 0;
      itsStep = theStep;
      itsCoroutines.Clear();
      Input.itsKeys.Clear();
      Input.mousePosition = new Vector3(0f, 0f, 0f);
      Cursor.visible = true;
      PlayerPrefs.itsPrefs = null;
      itsRoots = theRoots;
      itsColliders = null;
      itsLoaded = true;
      foreach (GameObject theRoot in theRoots)
      {
        if (theRoot.activeSelf) Change(theRoot, true);
      }
    }

    public static void PressKey(string theName)
    {
      Input.itsKeys.Add(theName);
    }

    // 1フレーム: 時間、Start、Update、コルーチン
    public static void Frame()
    {
      itsFrame++;
      var theBehaviours = new List<MonoBehaviour>();
      foreach (GameObject theRoot in itsRoots) Collect(theRoot, theBehaviours);
      foreach (MonoBehaviour theBehaviour in theBehaviours)
      {
        if (Live(theBehaviour) && !theBehaviour.itsStarted)
        {
          theBehaviour.itsStarted = true;
          if (Call(theBehaviour, "Start") is IEnumerator theRoutine) theBehaviour.StartCoroutine(theRoutine);
        }
      }
      foreach (MonoBehaviour theBehaviour in theBehaviours)
      {
        if (Live(theBehaviour) && theBehaviour.itsStarted) Call(theBehaviour, "Update");
      }
      foreach (Coroutine theCoroutine in itsCoroutines.ToArray())
      {
        if (!theCoroutine.itsStopped && theCoroutine.itsFrame <= itsFrame && theCoroutine.itsTime <= Time.itsTime + 1e-4) Step(theCoroutine);
      }
      itsCoroutines.RemoveAll(theCoroutine => theCoroutine.itsStopped);
      Input.itsKeys.Clear();
    }

    static bool Live(MonoBehaviour theBehaviour)
    {
      return theBehaviour && theBehaviour.itsOn && theBehaviour.enabled && theBehaviour.gameObject.activeInHierarchy;
    }

    internal static void Collect<T>(GameObject theObject, List<T> theList) where T : class
    {
      if (!theObject.activeSelf) return;
      foreach (Component theComponent in theObject.itsComponents)
      {
        if (theComponent is T theFound) theList.Add(theFound);
      }
      foreach (Transform theChild in theObject.transform.itsChildren) Collect(theChild.gameObject, theList);
    }

    internal static List<BoxCollider2D> Colliders()
    {
      if (itsColliders == null)
      {
        itsColliders = new List<BoxCollider2D>();
        foreach (GameObject theRoot in itsRoots) Collect(theRoot, itsColliders);
      }
      return itsColliders;
    }

    internal static void Step(Coroutine theCoroutine)
    {
      bool theMore;
      try
      {
        theMore = theCoroutine.itsRoutine.MoveNext();
      }
      catch (Exception theException)
      {
        Console.Error.WriteLine(theException);
        theMore = false;
      }
      if (!theMore)
      {
        theCoroutine.itsStopped = true;
        return;
      }
      theCoroutine.itsFrame = itsFrame + 1;
      theCoroutine.itsTime = theCoroutine.itsRoutine.Current is WaitForSeconds theWait ? Time.itsTime + theWait.itsSeconds : 0;
    }

    internal static void StopAll(MonoBehaviour theBehaviour)
    {
      foreach (Coroutine theCoroutine in itsCoroutines)
      {
        if (theCoroutine.itsOwner == theBehaviour) theCoroutine.itsStopped = true;
      }
    }

    // 木の有効・無効が変わった: Awake / OnEnable か OnDisable を呼ぶ
    internal static void Change(GameObject theObject, bool theActive)
    {
      itsColliders = null;
      foreach (Component theComponent in theObject.itsComponents.ToArray())
      {
        if (!(theComponent is MonoBehaviour theBehaviour) || !theBehaviour) continue;
        if (theActive)
        {
          if (!theBehaviour.itsAwoken)
          {
            theBehaviour.itsAwoken = true;
            Call(theBehaviour, "Awake");
          }
          if (theBehaviour && theBehaviour.enabled && !theBehaviour.itsOn)
          {
            theBehaviour.itsOn = true;
            Call(theBehaviour, "OnEnable");
          }
        }
        else
        {
          StopAll(theBehaviour);
          if (theBehaviour.itsOn)
          {
            theBehaviour.itsOn = false;
            Call(theBehaviour, "OnDisable");
          }
        }
      }
      foreach (Transform theChild in theObject.transform.itsChildren.ToArray())
      {
        if (theChild.gameObject.activeSelf) Change(theChild.gameObject, theActive);
      }
    }

    // 例外はプレイヤーのログへ出して続ける
    internal static object Call(MonoBehaviour theBehaviour, string theName)
    {
      Type theType = theBehaviour.GetType();
      if (!itsMethods.TryGetValue((theType, theName), out MethodInfo theMethod))
      {
        theMethod = theType.GetMethod(theName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes);
        itsMethods[(theType, theName)] = theMethod;
      }
      try
      {
        return theMethod?.Invoke(theBehaviour, null);
      }
      catch (TargetInvocationException theException)
      {
        Console.Error.WriteLine(theException.InnerException);
        return null;
      }
    }
  }

  public static class Time
  {
    static readonly Stopwatch itsClock = Stopwatch.StartNew();

    /// <summary>
    /// Time advances only with frames, as the frame count times the fixed step, so 50 frames at
    /// 0.02 make Time.time 1. Unity's Time.time follows real time, and its deltaTime varies.
    /// </summary>
    internal static double itsTime => Player.itsFrame * (double)Player.itsStep;
    public static float time => (float)itsTime;
    public static float deltaTime => Player.itsStep;
    public static float realtimeSinceStartup => (float)itsClock.Elapsed.TotalSeconds;
  }

  public enum KeyCode { Escape = 27 }

  // 押されたキーはそのフレームだけ
  public static class Input
  {
    internal static HashSet<string> itsKeys = new HashSet<string>();

    /// <summary>
    /// mousePosition is settable here so that Program can move the pointer; in Unity it is
    /// read-only.
    /// </summary>
    public static Vector3 mousePosition { get; set; }
    public static bool anyKeyDown => 0 < itsKeys.Count;

    public static bool GetKeyDown(string theName)
    {
      return itsKeys.Contains(theName);
    }

    public static bool GetKeyDown(KeyCode theKey)
    {
      return itsKeys.Contains(theKey.ToString().ToLowerInvariant());
    }
  }

  // ~/.config/unity3d/<productName>/prefs に UTF-8 で保存する
  public static class PlayerPrefs
  {
    internal static Dictionary<string, object> itsPrefs;

    static string FilePath()
    {
      string theConfig = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.DoNotVerify);
      return Path.Combine(theConfig, "unity3d", Application.productName, "prefs");
    }

    static Dictionary<string, object> Prefs()
    {
      if (itsPrefs == null)
      {
        itsPrefs = new Dictionary<string, object>();
        if (File.Exists(FilePath()))
        {
          foreach (string theLine in File.ReadAllLines(FilePath()))
          {
            string[] theParts = theLine.Split('\t', 3);
            if (theParts.Length == 3) itsPrefs[theParts[0]] = theParts[1] == "i" ? int.Parse(theParts[2]) : theParts[2];
          }
        }
      }
      return itsPrefs;
    }

    static void Save()
    {
      var theLines = new List<string>();
      foreach (KeyValuePair<string, object> thePair in itsPrefs)
      {
        theLines.Add(thePair.Key + (thePair.Value is int ? "\ti\t" : "\ts\t") + thePair.Value);
      }
      Directory.CreateDirectory(Path.GetDirectoryName(FilePath()));
      File.WriteAllLines(FilePath(), theLines);
    }

    public static int GetInt(string theKey, int theDefault)
    {
      return Prefs().TryGetValue(theKey, out object theValue) && theValue is int theInt ? theInt : theDefault;
    }

    public static string GetString(string theKey, string theDefault)
    {
      return Prefs().TryGetValue(theKey, out object theValue) && theValue is string theString ? theString : theDefault;
    }

    public static void SetInt(string theKey, int theValue)
    {
      Prefs()[theKey] = theValue;
      // Every set rewrites the whole file at once, whereas Unity writes preferences to disk on
      // quit or on PlayerPrefs.Save.
      Save();
    }

    public static void SetString(string theKey, string theValue)
    {
      Prefs()[theKey] = theValue;
      Save();
    }

    public static void DeleteKey(string theKey)
    {
      if (Prefs().Remove(theKey)) Save();
    }
  }

  public static class Application
  {
    public static bool isEditor => false;
    public static string productName { get; set; } = "";
    public static string version { get; set; } = "";

    public static void Quit()
    {
      // Quit only raises the flag that Program's loops check. Unlike Unity, no OnApplicationQuit,
      // OnDisable or OnDestroy messages are sent.
      Player.itsQuit = true;
    }
  }

  public static class Screen
  {
    public static int width { get; private set; } = 1280;
    public static int height { get; private set; } = 720;

    public static void SetResolution(int theWidth, int theHeight, bool theFullScreen)
    {
      width = theWidth;
      height = theHeight;
    }
  }

  public static class Cursor
  {
    public static bool visible { get; set; } = true;
  }
}
