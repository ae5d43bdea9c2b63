// Stand-in for the Unity engine: vectors, colours, rectangles, Mathf and Random (only the members called).
namespace UnityEngine
{
  public struct Vector2
  {
    public float x;
    public float y;

    public Vector2(float theX, float theY)
    {
      x = theX;
      y = theY;
    }

    public static Vector2 zero => new Vector2(0f, 0f);
  }

  public struct Vector3
  {
    public float x;
    public float y;
    public float z;

    public Vector3(float theX, float theY, float theZ)
    {
      x = theX;
      y = theY;
      z = theZ;
    }

    public static Vector3 zero => new Vector3(0f, 0f, 0f);
    public float magnitude => Mathf.Sqrt(x * x + y * y + z * z);

    public static Vector3 operator +(Vector3 theA, Vector3 theB) => new Vector3(theA.x + theB.x, theA.y + theB.y, theA.z + theB.z);
    public static Vector3 operator -(Vector3 theA, Vector3 theB) => new Vector3(theA.x - theB.x, theA.y - theB.y, theA.z - theB.z);
    public static Vector3 operator *(Vector3 theA, float theB) => new Vector3(theA.x * theB, theA.y * theB, theA.z * theB);
  }

  public struct Color
  {
    public float r;
    public float g;
    public float b;
    public float a;

    public Color(float theR, float theG, float theB, float theA)
    {
      r = theR;
      g = theG;
      b = theB;
      a = theA;
    }
  }

  public struct Color32
  {
    public byte r;
    public byte g;
    public byte b;
    public byte a;

    public Color32(byte theR, byte theG, byte theB, byte theA)
    {
      r = theR;
      g = theG;
      b = theB;
      a = theA;
    }
  }

  public struct Rect
  {
    public float x;
    public float y;
    public float width;
    public float height;

    public Rect(float theX, float theY, float theWidth, float theHeight)
    {
      x = theX;
      y = theY;
      width = theWidth;
      height = theHeight;
    }
  }

  public static class Mathf
  {
    public const float Infinity = float.PositiveInfinity;
    public const float Deg2Rad = (float)(System.Math.PI / 180.0);
    public const float Rad2Deg = (float)(180.0 / System.Math.PI);

    public static float Ceil(float theValue) => (float)System.Math.Ceiling(theValue);
    public static int CeilToInt(float theValue) => (int)System.Math.Ceiling(theValue);
    public static int RoundToInt(float theValue) => (int)System.Math.Round(theValue);
    public static float Min(float theA, float theB) => theA < theB ? theA : theB;
    public static float Abs(float theValue) => System.Math.Abs(theValue);
    public static float Sqrt(float theValue) => (float)System.Math.Sqrt(theValue);
    public static float Pow(float theValue, float thePower) => (float)System.Math.Pow(theValue, thePower);
    public static float Sin(float theAngle) => (float)System.Math.Sin(theAngle);
    public static float Cos(float theAngle) => (float)System.Math.Cos(theAngle);
    public static float Atan2(float theY, float theX) => (float)System.Math.Atan2(theY, theX);
    public static int Clamp(int theValue, int theMin, int theMax) => theValue < theMin ? theMin : (theMax < theValue ? theMax : theValue);
  }

  public static class Random
  {
    static readonly System.Random itsRandom = new System.Random();

    // 上限は含まない
    public static int Range(int theMin, int theMax) => theMax <= theMin ? theMin : itsRandom.Next(theMin, theMax);
    // 上限を含む
    public static float Range(float theMin, float theMax) => theMin + (theMax - theMin) * value;
    /// <summary>
    /// Unity documents Random.value as including 1.0; here it comes from System.Random.NextDouble,
    /// which stays below 1.0 before the float cast, so the float Range above can hardly ever return
    /// its maximum.
    /// </summary>
    public static float value => (float)itsRandom.NextDouble();
  }
}
