/*
 * Builds a new white RGBA32 texture whose per-pixel alpha is the inverse of the source's red
 * channel, so dark source pixels become opaque white and bright ones become transparent.
 */
using UnityEngine;
using UnityEngine.UI;

public class AlphaTextureUtil  {
    public static Texture2D MakeWhiteTexture(Texture2D theAlphaTexture) {
        Texture2D theWhiteTexture = new Texture2D(theAlphaTexture.width, theAlphaTexture.height, TextureFormat.RGBA32, false);
        Color32[] thePixels = theAlphaTexture.GetPixels32();
        int thePixelCount = thePixels.Length;
        Color32 theBaseColor = new Color32(255, 255, 255, 255);
        for(int i = 0; i<thePixelCount; i++) {
            // Red 0 gives alpha 255, and red 200 gives alpha 55.
            theBaseColor.a = (byte)(255 - thePixels[i].r);
            thePixels[i] = theBaseColor;
        }
        theWhiteTexture.SetPixels32(thePixels);
        theWhiteTexture.Apply();
        return theWhiteTexture;
    }
}
