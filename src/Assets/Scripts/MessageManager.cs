/*
 * Shows the product name and version at startup, swaps them for five guide images after 12
 * seconds, and deactivates its own object 30 seconds after that. Awake cuts the guide sprites as
 * strips from a white texture built from the alpha mask. After the object has gone to sleep,
 * enabling it again shows the guides for 10 seconds before it deactivates itself once more.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MessageManager : MonoBehaviour {
    [SerializeField]
    private Text itsTextField = null;
    [SerializeField]
    private GameObject itsGuideImages = null;
    [SerializeField]
    private Texture2D itsGuideAlpha = null;
    private Texture2D itsBaseTexture;
    private bool itsSleepingFlag;
    private void Awake() {
        Transform theRoot = itsGuideImages.transform;
        Image theSettingGuide = theRoot.Find("Guide0").GetComponent<Image>();
        Image theRotateGuide = theRoot.Find("Guide1").GetComponent<Image>();
        Image theInfoGuide = theRoot.Find("Guide2").GetComponent<Image>();
        Image theHelpGuide = theRoot.Find("Guide3").GetComponent<Image>();
        Image theCloseGuide = theRoot.Find("Guide4").GetComponent<Image>();
        Vector2 theCenter = new Vector2(0.5f, 0.5f);
        SpriteMeshType theMeshType = SpriteMeshType.FullRect;
        itsBaseTexture = AlphaTextureUtil.MakeWhiteTexture(itsGuideAlpha);
        // Each sprite is a 16-pixel-high strip with its own width; the strips step down by 16 rows
        // from y 112 to y 48, each with a centre pivot and 100 pixels per unit.
        theSettingGuide.sprite = Sprite.Create(itsBaseTexture, new Rect(0, 112, 114, 16), theCenter, 100, 0, theMeshType);
        theRotateGuide.sprite = Sprite.Create(itsBaseTexture, new Rect(0, 96, 120, 16), theCenter, 100, 0, theMeshType);
        theInfoGuide.sprite = Sprite.Create(itsBaseTexture, new Rect(0, 80, 82, 16), theCenter, 100, 0, theMeshType);
        theHelpGuide.sprite = Sprite.Create(itsBaseTexture, new Rect(0, 64, 112, 16), theCenter, 100, 0, theMeshType);
        theCloseGuide.sprite = Sprite.Create(itsBaseTexture, new Rect(0, 48, 100, 16), theCenter, 100, 0, theMeshType);
    }
    private IEnumerator Start() {
        itsTextField.text = Application.productName + " ver." + Application.version;
        yield return new WaitForSeconds(12f);
        itsTextField.enabled = false;
        yield return new WaitForSeconds(0.2f);
        itsGuideImages.SetActive(true);
        yield return new WaitForSeconds(30f);
        // The flag is set after deactivation so that OnEnable can tell a re-show apart from the
        // first enable.
        gameObject.SetActive(false);
        itsSleepingFlag = true;
    }
    /// <summary>
    /// On the first enable the flag is false, so only Start's sequence runs; the text stays
    /// disabled afterward, so a re-show displays just the guides.
    /// </summary>
    void OnEnable() {
        if (itsSleepingFlag) {
            itsSleepingFlag = false;
            StartCoroutine("ForceDisplaySequence");
        }
    }
    private IEnumerator ForceDisplaySequence() {
        yield return new WaitForSeconds(10f);
        gameObject.SetActive(false);
        itsSleepingFlag = true;
    }
}
