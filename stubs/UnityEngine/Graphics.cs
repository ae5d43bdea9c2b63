// Stand-in for the Unity engine: textures, sprites, renderers, camera, 2D colliders and Physics2D. Nothing is drawn.
using System;
using StbImageSharp;

namespace UnityEngine
{
  public enum TextureFormat { RGBA32 = 4, DXT5 = 12 }

  public enum SpriteMeshType { FullRect }

  public class Texture2D : Object
  {
    Color32[] itsPixels;

    public int width { get; private set; }
    public int height { get; private set; }

    public Texture2D(int theWidth, int theHeight, TextureFormat theFormat, bool theMipChain)
    {
      width = theWidth;
      height = theHeight;
      itsPixels = new Color32[theWidth * theHeight];
    }

    public Color32[] GetPixels32()
    {
      return (Color32[])itsPixels.Clone();
    }

    public void SetPixels32(Color32[] thePixels)
    {
      itsPixels = (Color32[])thePixels.Clone();
    }

    /// <summary>
    /// This is empty here, where Unity uploads the texture's changes to the GPU.
    /// </summary>
    public void Apply() { }

    // PNG と JPEG を読む。絵でなければ false で、そのまま
    public bool LoadImage(byte[] theData)
    {
      ImageResult theImage;
      try
      {
        theImage = ImageResult.FromMemory(theData, ColorComponents.RedGreenBlueAlpha);
      }
      catch (Exception)
      {
        return false;
      }
      if (theImage == null) return false;
      width = theImage.Width;
      height = theImage.Height;
      itsPixels = new Color32[width * height];
      for (int i = 0; i < itsPixels.Length; i++)
      {
        // テクスチャの原点は左下
        int theFrom = ((height - 1 - i / width) * width + i % width) * 4;
        itsPixels[i] = new Color32(theImage.Data[theFrom], theImage.Data[theFrom + 1], theImage.Data[theFrom + 2], theImage.Data[theFrom + 3]);
      }
      return true;
    }
  }

  public class Sprite : Object
  {
    public Rect rect { get; private set; }

    public static Sprite Create(Texture2D theTexture, Rect theRect, Vector2 thePivot, float thePixelsPerUnit, uint theExtrude, SpriteMeshType theMeshType)
    {
      // Only the rectangle is kept. Unity's sprite also keeps its texture, pivot and pixels per
      // unit, which this one drops.
      return new Sprite { rect = theRect };
    }
  }

  public class TextAsset : Object
  {
    public string text { get; }

    public TextAsset(string theText)
    {
      text = theText;
    }
  }

  public class SpriteRenderer : Behaviour
  {
    public Sprite sprite;
    public Color color = new Color(1f, 1f, 1f, 1f);
    public Vector2 size;
  }

  public class Camera : Behaviour
  {
    public float orthographicSize = 5f;
  }

  public class BoxCollider2D : Behaviour
  {
    public Vector2 size = new Vector2(1f, 1f);
  }

  public struct RaycastHit2D
  {
    public BoxCollider2D collider;
  }

  public static class Physics2D
  {
    // 点の下の箱のうち一番手前（z が小さい）。向きの付いた光線は使われない
    public static RaycastHit2D Raycast(Vector2 theOrigin, Vector2 theDirection)
    {
      var theHit = new RaycastHit2D();
      foreach (BoxCollider2D theBox in Player.Colliders())
      {
        if (!theBox || !theBox.enabled) continue;
        Transform theTransform = theBox.transform;
        Vector3 theCenter = theTransform.position;
        float theAngle = -theTransform.eulerAngles.z * Mathf.Deg2Rad;
        float theX = theOrigin.x - theCenter.x;
        float theY = theOrigin.y - theCenter.y;
        float theLocalX = theX * Mathf.Cos(theAngle) - theY * Mathf.Sin(theAngle);
        float theLocalY = theX * Mathf.Sin(theAngle) + theY * Mathf.Cos(theAngle);
        if (Mathf.Abs(theLocalX) <= theBox.size.x * theTransform.localScale.x * 0.5f
          && Mathf.Abs(theLocalY) <= theBox.size.y * theTransform.localScale.y * 0.5f
          && (theHit.collider == null || theCenter.z < theHit.collider.transform.position.z))
        {
          theHit.collider = theBox;
        }
      }
      return theHit;
    }
  }
}
