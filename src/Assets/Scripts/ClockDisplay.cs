/*
 * Shows the local hour and minute with digit sprites cut from one texture and tinted to match the
 * BackdropManager's current backdrop. Awake builds the sprites, and Start restores the saved
 * on/off state. The c key toggles the clock and saves the new state. While the clock is on,
 * ClockSequence redraws whenever the minute changes. SetBackdrop must be called again after the
 * backdrop changes.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class ClockDisplay : MonoBehaviour
{
  [SerializeField] GameObject itsClockPanel;
  [SerializeField] Image[] itsDigitImage = new Image[4]; // 0 ~ 3 の4個
  [SerializeField] Texture2D itsDigitAlpha;
  [SerializeField] Image itsColonImage;
  [SerializeField] Image itsBackdropImage;
  [SerializeField] BackdropManager itsBackdrop;
  [SerializeField] Color[] itsDigitColor;
  [SerializeField] Color[] itsBackdropColor;

  Texture2D itsDigitTexture;
  Sprite[] itsDigitSprite = new Sprite[10];
  readonly string itsPrefsKey = "UserPrefs_ClockActive";
  Coroutine itsClockCoroutine;

  enum enumClockPhase {
    INIT,
    ON,
    OFF,
    QUIT
  }
  enumClockPhase itsPhase;

  private void Awake()
  {
    // Every sprite below is centered and uses 200 pixels per unit. Digit cells are 30x40 in four
    // columns at x 1, 33, 65 and 97, with rows at y 87, 45 and 3 holding digits 0-3, 4-7 and 8-9.
    Vector2 thePivot = new Vector2(0.5f, 0.5f);
    float thePixel = 200;
    SpriteMeshType theMesh = SpriteMeshType.FullRect;

    // Every digit and colon sprite is cut from this texture, which is derived from itsDigitAlpha.
    itsDigitTexture = AlphaTextureUtil.MakeWhiteTexture(itsDigitAlpha);

    // テクスチャのY原点は左下なので、上の段ほどyが大きい
    itsDigitSprite[0] = Sprite.Create(itsDigitTexture, new Rect(1, 87, 30, 40), thePivot, thePixel, 0, theMesh);
    itsDigitSprite[1] = Sprite.Create(itsDigitTexture, new Rect(33, 87, 30, 40), thePivot, thePixel, 0, theMesh);
    itsDigitSprite[2] = Sprite.Create(itsDigitTexture, new Rect(65, 87, 30, 40), thePivot, thePixel, 0, theMesh);
    itsDigitSprite[3] = Sprite.Create(itsDigitTexture, new Rect(97, 87, 30, 40), thePivot, thePixel, 0, theMesh);
    itsDigitSprite[4] = Sprite.Create(itsDigitTexture, new Rect(1, 45, 30, 40), thePivot, thePixel, 0, theMesh);
    itsDigitSprite[5] = Sprite.Create(itsDigitTexture, new Rect(33, 45, 30, 40), thePivot, thePixel, 0, theMesh);
    itsDigitSprite[6] = Sprite.Create(itsDigitTexture, new Rect(65, 45, 30, 40), thePivot, thePixel, 0, theMesh);
    itsDigitSprite[7] = Sprite.Create(itsDigitTexture, new Rect(97, 45, 30, 40), thePivot, thePixel, 0, theMesh);
    itsDigitSprite[8] = Sprite.Create(itsDigitTexture, new Rect(1, 3, 30, 40), thePivot, thePixel, 0, theMesh);
    itsDigitSprite[9] = Sprite.Create(itsDigitTexture, new Rect(33, 3, 30, 40), thePivot, thePixel, 0, theMesh);

    // The colon is a narrower 10x40 cell to the right of digits 8 and 9 in the bottom row.
    itsColonImage.sprite = Sprite.Create(itsDigitTexture, new Rect(107, 3, 10, 40), thePivot, thePixel, 0, theMesh);
  }

  IEnumerator Start()
  {
    // Waits a tenth of a second before reading the saved state. The state defaults to 1, so the
    // clock is on unless the c key last turned it off.
    yield return new WaitForSeconds(0.1f);

    // 保存された設定に従って時計を表示する
    if (PlayerPrefs.GetInt(itsPrefsKey, 1) == 1)
    {
      StartClock();
    }
    else
    {
      itsPhase = enumClockPhase.OFF;
    }
  }

  void Update()
  {
    if (Input.GetKeyDown("c"))
    {
      // Any phase other than OFF counts as on here, so the key stops the clock and saves 0.
      if (itsPhase == enumClockPhase.OFF)
      {
        StartClock();
        PlayerPrefs.SetInt(itsPrefsKey, 1);
      }
      else
      {
        StopClock();
        PlayerPrefs.SetInt(itsPrefsKey, 0);
      }
    }
  }

  void StartClock()
  {
    itsPhase = enumClockPhase.ON;
    SetBackdrop();
    itsClockPanel.SetActive(true);
    itsClockCoroutine = StartCoroutine(ClockSequence());
  }

  void StopClock()
  {
    itsPhase = enumClockPhase.OFF;
    itsClockPanel.SetActive(false);
    if (itsClockCoroutine != null) StopCoroutine(itsClockCoroutine);
    itsClockCoroutine = null;
  }

  public void SetBackdrop()
  {
    // バックドロップに合わせて、Digitの色とバックドロップの色を設定します。
    // 元画像が白いので、色はかけ算で乗っかります。
    int theIndex = itsBackdrop.RefCurrentIndex();
    // itsDigitColor and itsBackdropColor each need an entry for every backdrop index, because the
    // current index reads both arrays directly.
    Color theDigitColor = itsDigitColor[theIndex];

    itsDigitImage[0].color = theDigitColor;
    itsDigitImage[1].color = theDigitColor;
    itsDigitImage[2].color = theDigitColor;
    itsDigitImage[3].color = theDigitColor;
    itsColonImage.color = theDigitColor;

    itsBackdropImage.color = itsBackdropColor[theIndex];
  }

  IEnumerator ClockSequence()
  {
    DateTime theDateTime;
    int theOldMinute;

    // 初回のみ
    theDateTime = DateTime.Now;
    theOldMinute = theDateTime.Minute;
    UpdateDisplay(theDateTime.Hour, theOldMinute);

    // 時報
    while (true)
    {
      theDateTime = DateTime.Now;

      // Polls every 0.1 s until the minute differs from the last one drawn. After a redraw it
      // sleeps 59 s, so a redraw at 10:05:00.1 resumes polling near 10:06:00.1 and catches the
      // change within a tenth of a second.
      if (theDateTime.Minute != theOldMinute)
      {
        int theNewHour = theDateTime.Hour;
        int theNewMinute = theDateTime.Minute;
        UpdateDisplay(theNewHour, theNewMinute);
        theOldMinute = theNewMinute;
      }
      else
      {
        yield return new WaitForSeconds(0.1f);
        continue;
      }

      yield return new WaitForSeconds(59);
    }
  }

  void UpdateDisplay(int theHour, int theMinute)
  {
    // 時刻書き換えましょ
    if (theHour < 10)
    {
      // Hours below 10 hide the leading digit, so 9:07 shows 9, 0, 7. At 14:30, digit 0 gets 1 and
      // digit 1 gets 4.
      itsDigitImage[0].enabled = false;
      itsDigitImage[1].sprite = itsDigitSprite[theHour];
    }
    else
    {
      itsDigitImage[0].enabled = true;
      itsDigitImage[0].sprite = itsDigitSprite[theHour / 10];
      itsDigitImage[1].sprite = itsDigitSprite[theHour % 10];
    }
    itsDigitImage[2].sprite = itsDigitSprite[theMinute / 10];
    itsDigitImage[3].sprite = itsDigitSprite[theMinute % 10];
  }

  public void QuitApp()
  {
    if (itsPhase == enumClockPhase.ON) StopClock();
    itsPhase = enumClockPhase.QUIT;
  }

}
