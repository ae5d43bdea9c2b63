// Stand-in for the Unity engine: objects, components and their tree. Nothing is drawn.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
  [AttributeUsage(AttributeTargets.Field)]
  public class SerializeField : Attribute { }

  public class Object
  {
    [NonSerialized] internal bool itsDestroyed;
    string itsName = "";

    public virtual string name { get => itsName; set => itsName = value; }

    public static implicit operator bool(Object theObject)
    {
      return !ReferenceEquals(theObject, null) && !theObject.itsDestroyed;
    }

    // 木ごと複製し、木の中を指す参照は複製先に向け直す
    public static GameObject Instantiate(GameObject theOriginal, Transform theParent)
    {
      var theMap = new Dictionary<Object, Object>();
      GameObject theClone = CloneTree(theOriginal, theMap);
      foreach (KeyValuePair<Object, Object> thePair in theMap)
      {
        if (thePair.Key is Transform theFrom)
        {
          var theTo = (Transform)thePair.Value;
          theTo.localPosition = theFrom.localPosition;
          theTo.eulerAngles = theFrom.eulerAngles;
          theTo.localScale = theFrom.localScale;
        }
        else if (thePair.Key is Component)
        {
          for (Type theType = thePair.Key.GetType(); theType != typeof(Component); theType = theType.BaseType)
          {
            foreach (FieldInfo theField in theType.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
              // Every field not marked NonSerialized is copied, including private fields without
              // SerializeField, whereas Unity copies only serialized fields. Arrays and lists are
              // shared with the original rather than copied.
              if (!theField.IsDefined(typeof(NonSerializedAttribute))) theField.SetValue(thePair.Value, Remap(theField.GetValue(thePair.Key), theMap));
            }
          }
        }
      }
      theClone.transform.parent = theParent;
      if (Player.itsLoaded && theClone.activeInHierarchy) Player.Change(theClone, true);
      return theClone;
    }

    static GameObject CloneTree(GameObject theOriginal, Dictionary<Object, Object> theMap)
    {
      // The clone keeps the original's name, where Unity appends (Clone).
      var theClone = new GameObject(theOriginal.name, theOriginal.transform.GetType());
      theClone.itsActiveSelf = theOriginal.itsActiveSelf;
      theMap[theOriginal] = theClone;
      theMap[theOriginal.transform] = theClone.transform;
      foreach (Component theComponent in theOriginal.itsComponents)
      {
        if (theComponent is Transform) continue;
        theMap[theComponent] = theClone.AddComponent(theComponent.GetType());
      }
      foreach (Transform theChild in theOriginal.transform.itsChildren)
      {
        CloneTree(theChild.gameObject, theMap).transform.parent = theClone.transform;
      }
      return theClone;
    }

    static object Remap(object theValue, Dictionary<Object, Object> theMap)
    {
      if (theValue is Object theObject && theMap.TryGetValue(theObject, out Object theClone)) return theClone;
      if (theValue is UnityEventBase theEvent) return theEvent.CloneWith(theTarget => Remap(theTarget, theMap));
      return theValue;
    }

    public static void Destroy(Object theObject)
    {
      // Destroy takes effect at once, where Unity waits until after the current Update loop. No
      // OnDisable or OnDestroy is called. Destroying a GameObject only marks it, leaving its
      // components and children in the tree.
      theObject.itsDestroyed = true;
      if (theObject is Component theComponent)
      {
        theComponent.gameObject.itsComponents.Remove(theComponent);
        if (theComponent is MonoBehaviour theBehaviour) Player.StopAll(theBehaviour);
      }
    }
  }

  public sealed class GameObject : Object
  {
    internal List<Component> itsComponents = new List<Component>();
    internal bool itsActiveSelf = true;

    public Transform transform { get; }

    // typeof(RectTransform) を渡すと RectTransform を持つ
    public GameObject(string theName, params Type[] theComponents)
    {
      name = theName;
      transform = Array.IndexOf(theComponents, typeof(RectTransform)) < 0 ? new Transform() : new RectTransform();
      transform.gameObject = this;
      itsComponents.Add(transform);
    }

    public bool activeSelf => itsActiveSelf;
    public bool activeInHierarchy => itsActiveSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

    public void SetActive(bool theValue)
    {
      bool theWasActive = activeInHierarchy;
      itsActiveSelf = theValue;
      if (Player.itsLoaded && theWasActive != activeInHierarchy) Player.Change(this, theValue);
    }

    public T GetComponent<T>() where T : class
    {
      foreach (Component theComponent in itsComponents)
      {
        if (theComponent is T theFound) return theFound;
      }
      return null;
    }

    public Component AddComponent(Type theType)
    {
      var theComponent = (Component)Activator.CreateInstance(theType);
      theComponent.gameObject = this;
      itsComponents.Add(theComponent);
      return theComponent;
    }
  }

  public class Component : Object
  {
    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;
    public override string name { get => gameObject.name; set => gameObject.name = value; }

    public T GetComponent<T>() where T : class
    {
      return gameObject.GetComponent<T>();
    }
  }

  public class Behaviour : Component
  {
    public bool enabled { get; set; } = true;
  }

  public class MonoBehaviour : Behaviour
  {
    [NonSerialized] internal bool itsAwoken;
    [NonSerialized] internal bool itsStarted;
    [NonSerialized] internal bool itsOn; // OnEnable 済みで OnDisable 前

    public static void print(object theMessage)
    {
      Console.Error.WriteLine(theMessage);
    }

    public Coroutine StartCoroutine(IEnumerator theRoutine)
    {
      var theCoroutine = new Coroutine { itsOwner = this, itsRoutine = theRoutine };
      Player.itsCoroutines.Add(theCoroutine);
      Player.Step(theCoroutine);
      return theCoroutine;
    }

    public Coroutine StartCoroutine(string theMethodName)
    {
      return StartCoroutine((IEnumerator)Player.Call(this, theMethodName));
    }

    public void StopCoroutine(Coroutine theCoroutine)
    {
      if (theCoroutine != null) theCoroutine.itsStopped = true;
    }
  }

  public sealed class Coroutine
  {
    internal MonoBehaviour itsOwner;
    internal IEnumerator itsRoutine;
    internal long itsFrame;
    internal double itsTime;
    internal bool itsStopped;
  }

  public sealed class WaitForSeconds
  {
    internal float itsSeconds;

    public WaitForSeconds(float theSeconds)
    {
      itsSeconds = theSeconds;
    }
  }

  public class Transform : Component
  {
    internal Transform itsParent;
    internal List<Transform> itsChildren = new List<Transform>();
    public Vector3 localPosition;
    public Vector3 eulerAngles; // 親は回さないので local と同じ
    public Vector3 localScale = new Vector3(1f, 1f, 1f);

    public Transform parent
    {
      get => itsParent;
      set
      {
        // Only the parent changes and localPosition stays, so the world position moves. Unity's
        // parent setter keeps the world position, rotation and scale instead.
        itsParent?.itsChildren.Remove(this);
        itsParent = value;
        itsParent?.itsChildren.Add(this);
      }
    }

    // 親は回さず拡げないので、位置は足し算で足りる
    public Vector3 position
    {
      get => itsParent == null ? localPosition : itsParent.position + localPosition;
      set => localPosition = itsParent == null ? value : value - itsParent.position;
    }

    public int childCount => itsChildren.Count;

    public Transform GetChild(int theIndex)
    {
      return itsChildren[theIndex];
    }

    // 非アクティブな子も探す。"a/b" で孫も
    public Transform Find(string thePath)
    {
      Transform theFound = this;
      foreach (string theName in thePath.Split('/'))
      {
        Transform theNext = null;
        foreach (Transform theChild in theFound.itsChildren)
        {
          if (theChild.name == theName)
          {
            theNext = theChild;
            break;
          }
        }
        if (theNext == null) return null;
        theFound = theNext;
      }
      return theFound;
    }

    // 自分の向きで動かす（z 軸回りだけ）
    public void Translate(Vector3 theStep)
    {
      float theAngle = eulerAngles.z * Mathf.Deg2Rad;
      float theCos = Mathf.Cos(theAngle);
      float theSin = Mathf.Sin(theAngle);
      localPosition = localPosition + new Vector3(theStep.x * theCos - theStep.y * theSin, theStep.x * theSin + theStep.y * theCos, theStep.z);
    }
  }

  public class RectTransform : Transform
  {
    public enum Axis { Horizontal, Vertical }

    public Vector2 sizeDelta;

    public void SetSizeWithCurrentAnchors(Axis theAxis, float theSize)
    {
      if (theAxis == Axis.Horizontal) sizeDelta.x = theSize;
      else sizeDelta.y = theSize;
    }
  }
}
