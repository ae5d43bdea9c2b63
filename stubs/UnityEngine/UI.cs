// Stand-in for the Unity engine: UnityEngine.UI controls and the UnityEngine.Events events that the start wires. Nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.Events
{
  public delegate void UnityAction();
  public delegate void UnityAction<T0>(T0 theArg);

  public abstract class UnityEventBase
  {
    protected List<Delegate> itsCalls = new List<Delegate>();

    // 複製のとき、呼び先を複製側へ向け直す
    internal UnityEventBase CloneWith(Func<object, object> theRemap)
    {
      var theClone = (UnityEventBase)MemberwiseClone();
      // Listeners added by code are kept in the copy, retargeted through theRemap; Unity does not
      // serialize those, so its copies lose them.
      theClone.itsCalls = new List<Delegate>();
      foreach (Delegate theCall in itsCalls)
      {
        object theTarget = theRemap(theCall.Target);
        theClone.itsCalls.Add(theTarget == theCall.Target ? theCall : Delegate.CreateDelegate(theCall.GetType(), theTarget, theCall.Method));
      }
      return theClone;
    }
  }

  public class UnityEvent : UnityEventBase
  {
    public void AddListener(UnityAction theCall) => itsCalls.Add(theCall);

    public void Invoke()
    {
      foreach (UnityAction theCall in itsCalls.ToArray()) theCall();
    }
  }

  public class UnityEvent<T0> : UnityEventBase
  {
    public void AddListener(UnityAction<T0> theCall) => itsCalls.Add(theCall);

    public void Invoke(T0 theArg)
    {
      foreach (UnityAction<T0> theCall in itsCalls.ToArray()) theCall(theArg);
    }
  }
}

namespace UnityEngine.UI
{
  public class Graphic : MonoBehaviour
  {
    public Color color = new Color(1f, 1f, 1f, 1f);
  }

  public class Text : Graphic
  {
    public string text = "";
  }

  public class Image : Graphic
  {
    public Sprite sprite;
  }

  public class Selectable : MonoBehaviour
  {
    public bool interactable = true;
  }

  public class Button : Selectable
  {
    public UnityEvent onClick = new UnityEvent();
  }

  public class Dropdown : Selectable
  {
    public class OptionData
    {
      public string text;
    }

    public List<OptionData> options = new List<OptionData>();
    public UnityEvent<int> onValueChanged = new UnityEvent<int>();
    int itsValue;

    public int value
    {
      get => itsValue;
      set
      {
        int theOld = itsValue;
        SetValueWithoutNotify(value);
        if (itsValue != theOld) onValueChanged.Invoke(itsValue);
      }
    }

    public void SetValueWithoutNotify(int theValue)
    {
      // Unity ignores a new value while a Dropdown has no options; this stub still clamps to the
      // empty range 0 to -1 and stores that.
      itsValue = Mathf.Clamp(theValue, 0, options.Count - 1);
    }

    public void ClearOptions()
    {
      options.Clear();
      itsValue = 0;
    }

    public void AddOptions(List<string> theOptions)
    {
      foreach (string theOption in theOptions) options.Add(new OptionData { text = theOption });
    }
  }

  public class Slider : Selectable
  {
    public float minValue;
    public float maxValue = 1f;
    public bool wholeNumbers;
    public UnityEvent<float> onValueChanged = new UnityEvent<float>();
    float itsValue;

    public float value
    {
      get => itsValue;
      set
      {
        float theOld = itsValue;
        SetValueWithoutNotify(value);
        if (itsValue != theOld) onValueChanged.Invoke(itsValue);
      }
    }

    public void SetValueWithoutNotify(float theValue)
    {
      theValue = theValue < minValue ? minValue : (maxValue < theValue ? maxValue : theValue);
      itsValue = wholeNumbers ? Mathf.RoundToInt(theValue) : theValue;
    }
  }
}
