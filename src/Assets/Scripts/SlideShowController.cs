/*
 * Runs a slide show. Start puts up a title slide and picks the file source, then shows one slide
 * per interval until Escape requests quitting. Once quitting is requested, it clears the slides,
 * stops the clock and info display and exits. Slides live in a ring of 100 SlideObjectController
 * slots that each ShowNext advances, and file order comes from itsRandomTable, either shuffled or
 * sequential. Update handles keys, and a two-character config key can override random mode, rush
 * mode and interval, all saved in PlayerPrefs.
 */
using System.Collections;
using UnityEngine;

public class SlideShowController : MonoBehaviour
{
  // メインオブジェクト
  [SerializeField] ClockDisplay itsClockDisplay;
  [SerializeField] InfoManager  itsInfoManager;

  // UIコンポーネント
  [SerializeField] GameObject itsSettingCanvas;
  [SerializeField] GameObject itsHelpCanvas;
  [SerializeField] GameObject itsMessageCanvas;

  // スライドオブジェクト
  [SerializeField] GameObject itsSlideObject;
  /// <summary>
  /// Slot 0 starts as the title slide; ShowNext creates the other objects the first time it reaches
  /// each slot.
  /// </summary>
  SlideObjectController[] itsSlideArray = new SlideObjectController[100];

  // スライド用スプライト
  [SerializeField] Sprite itsTitleSprite;
  [SerializeField] Sprite itsAbsentSprite;

  // キャッシュ
  Transform itsTransform;
  SlideFileAccess itsSlideFile;
  MouseTracker itsMouseTracker;

  // 動作状態
  //   uiMode: 0  スライドショー
  //           1  設定パネル
  //           2  ヘルプパネル
  int itsUiMode;

  // スライドショー進行管理
  int itsNextSlideIndex;

  // インターバル値管理
  int itsIntervalIndex;
  float itsIntervalValue = 5f;
  readonly string itsPrefsKeyIntervalIndex = "UserPrefs_IntervalIndex";
  /// <summary>
  /// Interval choices in seconds; both the saved index and the config-key index point into this
  /// table.
  /// </summary>
  readonly int[] itsIntervalTable = { 5, 10, 20, 30, 45, 60, 90 };

  // 起動時連発
  int itsStartupCount = 6;

  // 遷移時間
  float itsSlideTime;

  // ランダムモード
  bool itsRandomMode = true;
  readonly string itsPrefsKeyRandomMode = "UserPrefs_RandomMode";

  // 瞬間風速モード
  bool itsRushMode = true;

  // フラグ
  bool itsOperationFlag;
  /// <summary>
  /// Set by ClearSlide to cut the current interval wait short; the main loop resets it after each
  /// slide.
  /// </summary>
  bool itsClearFlag;
  bool itsQuitRequest;

  // ファイル選択用
  int itsFileCount;
  int itsFileIndex;
  int itsFileTarget = -1;
  string[] itsEntryNames;
  readonly string itsPrefsKeyEntryName = "UserPrefs_EntryName";
  readonly Vector2 itsZeroVector = Vector2.zero;

  // 表示順序圧縮
  int[] itsRandomTable;

  // 重複画像圧縮
  bool itsPresenceTestingFlag;
  /// <summary>
  /// Counts slides shown since the last clear; a duplicate test starts once it reaches 10.
  /// </summary>
  int itsPresenceTestingCount;

  private void Awake()
  {
    // インスタンスを取っとく
    itsTransform = transform;
    itsSlideFile = GetComponent<SlideFileAccess>();
    itsMouseTracker = GetComponent<MouseTracker>();
    itsIntervalIndex = PlayerPrefs.GetInt(itsPrefsKeyIntervalIndex, 0);
    itsIntervalValue = itsIntervalTable[itsIntervalIndex];
    itsRandomMode = PlayerPrefs.GetInt(itsPrefsKeyRandomMode, 1) != 0;

    // スライドオブジェクトが参照するフレーム重なり判定用データ
    SlideObjectController.SetupClass();
  }

  IEnumerator Start()
  {
    itsMouseTracker.SetAutoMode(true);

    // こまごました待ち
    yield return new WaitForSeconds(0.25f);
    ShowTitle();
    yield return new WaitForSeconds(0.1f);
    InitializeTarget();

    // 一回フレームを更新する
    yield return null;
    itsOperationFlag = true;
    yield return new WaitForSeconds(1.9f);


    while (!itsQuitRequest)
    {
      ShowNext();
      itsSlideTime = Time.time;
      yield return new WaitForSeconds(0.15f);

      if (itsUiMode == 0) System.GC.Collect();

      // 10回目以降、判定中でなければ
      // 重複画像圧縮シーケンスを起動する
      if (!itsPresenceTestingFlag)
      {
        itsPresenceTestingCount++;
        // Only ClearSlide resets the count, so once it reaches 10 a new test starts on every slide
        // that finds the previous test finished.
        if (10 <= itsPresenceTestingCount)
        {
          itsPresenceTestingFlag = true;
          StartCoroutine(PresenceTestSequence());
        }
      }

      // 起動時連発の回数が残っていれば短いWaitで次へ進む。
      // それ以外はインターバルが過ぎるまで待つ。
      if (0 < itsStartupCount)
      {
        // The first six slides, and six more after a rush-mode clear, follow each other after only
        // an extra 0.33 s.
        itsStartupCount--;
        yield return new WaitForSeconds(0.33f);
        itsClearFlag = false;
        continue;
      }

      // Waits in 0.1 s steps until the interval has passed since itsSlideTime, counting the 0.15 s
      // pause already spent, or until a clear or quit is requested.
      while (!itsQuitRequest && !itsClearFlag)
      {
        if (Time.time < itsSlideTime + itsIntervalValue)
          yield return new WaitForSeconds(0.1f);
        else
          break;
      }
      itsClearFlag = false;
    }


    // ここからお片付け
    yield return new WaitForSeconds(0.1f);
    foreach (SlideObjectController obj in itsSlideArray) obj?.ClearSlide();
    if (0 < itsUiMode)
    {
      itsSettingCanvas.SetActive(false);
      itsHelpCanvas.SetActive(false);
    }
    if (itsMessageCanvas.activeSelf) itsMessageCanvas.SetActive(false);

    itsClockDisplay.QuitApp();
    itsInfoManager.QuitApp();

    yield return new WaitForSeconds(0.1f);
    itsMouseTracker.SetAutoMode(false);
    yield return new WaitForSeconds(0.1f);

    if (Application.isEditor) print("QUIT");
    else Application.Quit();
  }

  // 重複画像圧縮シーケンス
  IEnumerator PresenceTestSequence()
  {
    // x, y とも2pix毎に確認
    int theStepX = Mathf.RoundToInt(Screen.width * 0.5f);
    int theStepY = Mathf.RoundToInt(Screen.height * 0.5f);
    // Yields a frame every theStepBreak rows. For 540 rows this is ceil(2.7) = 3, which spreads
    // the scan over 180 frames.
    int theStepBreak = Mathf.CeilToInt(0.005f * theStepY);

    float theOffsetX = Screen.width * 0.005f;
    float theOffsetY = Screen.height * 0.005f;

    // 先に一回フレームを消費する
    yield return null;

    // 判定を開始する
    foreach (SlideObjectController obj in itsSlideArray)
      obj?.PresenceTest();

    // Every slide object starts a test before the scan, and each one hit gets PresenceHit. A
    // zero-direction ray reports only a collider containing its start point.
    RaycastHit2D hit;
    for (int theIndexY = 0; theIndexY < theStepY; theIndexY++)
    {
      for (int x = 0; x < theStepX; x++)
      {
        hit = Physics2D.Raycast(new Vector2(x * 0.02f - theOffsetX, theIndexY * 0.02f - theOffsetY), itsZeroVector);
        if (hit.collider) hit.collider.GetComponent<SlideObjectController>()?.PresenceHit();
      }
      if (theIndexY % theStepBreak == 0) yield return null;
    }

    // 終わりを告げる
    itsPresenceTestingFlag = false;
  }

  void Update()
  {
    // ESCキーで必ず中断可能で、二回押したら情け容赦なく終了する
    if (Input.GetKeyDown(KeyCode.Escape))
    {
      // 二回目以降のEscは即刻終了
      if (itsQuitRequest)
      {
        itsMouseTracker.SetAutoMode(false);
        if (Application.isEditor) print("ABORT");
        else Application.Quit();
        return;
      }

      // 初回Escは穏やかな終了を試みる
      itsOperationFlag = false; // 操作を受け付けない
      itsQuitRequest = true;    // 終了要求
      return;
    }


    // 操作可能なら、キー入力に応じて変更をかける
    if (itsOperationFlag)
    {
      if (Input.GetKeyDown("backspace") || Input.GetKeyDown("delete"))
      {
        ClearSlide();
        return;
      }

      if (Input.GetKeyDown("[.]") || Input.GetKeyDown("."))
      {
        // The period key on the keypad or main keyboard toggles settings from the slide show and
        // switches to settings from help; h mirrors this for help. Mouse auto mode is off while a
        // panel is open.
        if (itsUiMode == 0)
        {
          itsSettingCanvas.SetActive(true);
          itsMouseTracker.SetAutoMode(false);
          itsUiMode = 1;
          return;
        }
        if (itsUiMode == 1)
        {
          itsSettingCanvas.SetActive(false);
          itsMouseTracker.SetAutoMode(true);
          itsUiMode = 0;
          return;
        }
        if (itsUiMode == 2)
        {
          itsHelpCanvas.SetActive(false);
          itsSettingCanvas.SetActive(true);
          itsUiMode = 1;
          return;
        }
        return;
      }

      if (Input.GetKeyDown("h"))
      {
        if (itsUiMode == 0)
        {
          itsHelpCanvas.SetActive(true);
          itsMouseTracker.SetAutoMode(false);
          itsUiMode = 2;
          return;
        }
        if (itsUiMode == 2)
        {
          itsHelpCanvas.SetActive(false);
          itsMouseTracker.SetAutoMode(true);
          itsUiMode = 0;
          return;
        }
        if (itsUiMode == 1)
        {
          itsSettingCanvas.SetActive(false);
          itsHelpCanvas.SetActive(true);
          itsUiMode = 2;
          return;
        }
        return;
      }

      // スライドショー中に c, i 以外のキーが押されたらメッセージを出す
      if ((itsUiMode == 0) &&
        Input.anyKeyDown &&
       (!Input.GetKeyDown("c")) &&
       (!Input.GetKeyDown("i")) &&
       (!itsMessageCanvas.activeSelf))
      {
        itsMessageCanvas.SetActive(true);
        return;
      }
    }
  }

  void InitializeTarget()
  {
    string theEntryName;
    int theEntryIndex = -1;

    // ファイル選択初期化
    itsEntryNames = itsSlideFile.RefEntryName();
    if (itsEntryNames != null)
    {
      theEntryName = PlayerPrefs.GetString(itsPrefsKeyEntryName, "");
      if (0 < theEntryName.Length)
      {
        for (int i = 0; i < itsEntryNames.Length; i++)
        {
          if (theEntryName == itsEntryNames[i])
          {
            theEntryIndex = i;
            break;
          }
        }
        // A saved name missing from the list leaves itsFileTarget at -1. A match selects that
        // entry without saving it again.
        if (0 <= theEntryIndex)
        {
          itsFileTarget = theEntryIndex;
          SetupTarget();
        }
        return;
      }

      // 保存されたエントリ名がなければ、第0要素にする
      print("default");
      ChangeTarget(0);
    }
  }

  public void ChangeTarget(int theTarget)
  {
    itsFileTarget = theTarget;
    SetupTarget();
    // Saves the entry name rather than the index, because InitializeTarget finds the entry again
    // by name.
    PlayerPrefs.SetString(itsPrefsKeyEntryName, itsEntryNames[itsFileTarget]);
  }

  void SetupTarget()
  {
    itsFileCount = itsSlideFile.SelectTarget(itsFileTarget);
    string theConfigKey = itsSlideFile.RefConfigKey();

    // Starts at the last position, so the first SetNextFile wraps to position 0.
    itsFileIndex = itsFileCount - 1;
    MakeRandomTable();

    // The first character picks the mode: 'r' random with rush, 's' sequential with rush, 't'
    // sequential without rush; anything else keeps both modes. The second character is a 1-based
    // interval index, so "s3" means sequential rush play every 20 s.
    if (theConfigKey.Length == 2)
    {
      bool theRandomMode;
      switch (theConfigKey[0])
      {
        case 'r':
          theRandomMode = true;
          itsRushMode = true;
          break;
        case 's':
          theRandomMode = false;
          itsRushMode = true;
          break;
        case 't':
          theRandomMode = false;
          itsRushMode = false;
          break;
        default:
          theRandomMode = itsRandomMode;
          break;
      }

      // ランダムモードが変わったら表を作り直して保存する
      if (theRandomMode != itsRandomMode)
      {
        itsRandomMode = theRandomMode;
        ResetRandomTable();
        PlayerPrefs.SetInt(itsPrefsKeyRandomMode, itsRandomMode ? 1 : 0);
      }

      // Rush以外は瞬間風速カウンタをゼロにする
      if (!itsRushMode) itsStartupCount = 0;

      try
      {
        // A non-digit character throws and returns, and 0 or a digit above the table length is
        // ignored; either way the interval stays as it was.
        int theInterval = int.Parse(theConfigKey[1].ToString());

        if ((0 < theInterval) && (theInterval <= itsIntervalTable.Length))
        {
          itsIntervalIndex = theInterval - 1;
          itsIntervalValue = itsIntervalTable[itsIntervalIndex];
          PlayerPrefs.SetInt(itsPrefsKeyIntervalIndex, itsIntervalIndex);
        }
      }
      catch (System.Exception)
      {
        return;
      }
    }
    else
    {
      // 設定キーが取れなかったとき用
      itsRushMode = true;
    }
  }


  void ShowTitle()
  {
    // The title takes slot 0 and fades after 10 s through CloseTitle; regular slides start at slot
    // 1.
    GameObject theObject = Instantiate(itsSlideObject, itsTransform);
    theObject.name = "SlideObject_00";
    itsSlideArray[0] = theObject.GetComponent<SlideObjectController>();
    itsSlideArray[0].ShowSlide(itsTitleSprite, 0, true);
    itsNextSlideIndex = 1;
    StartCoroutine(CloseTitle());
  }

  IEnumerator CloseTitle()
  {
    yield return new WaitForSeconds(10);
    itsSlideArray[0].FadeSlide();
  }

  void ShowNext()
  {
    Sprite theSprite;

    // 表示先のスライド番号
    int theShowIndex = itsNextSlideIndex;

    // 既存のスライドを一段進める
    foreach (SlideObjectController obj in itsSlideArray) obj?.StepSlide();

    // 表示先のスライドオブジェクトがまだなければ作る
    if (itsSlideArray[theShowIndex] == null)
    {
      GameObject theObject = Instantiate(itsSlideObject, itsTransform);
      theObject.name = "SlideObject_" + theShowIndex.ToString("D2");
      itsSlideArray[theShowIndex] = theObject.GetComponent<SlideObjectController>();
    }

    // Reorders the table around the current position before the index advances. The sprite then
    // comes from the new position's table entry, or itsAbsentSprite when none is available.
    NextRandomTable(itsFileIndex);
    SetNextFile();

    if (0 < itsFileCount)
      theSprite = itsSlideFile.GetSlide(itsRandomTable[itsFileIndex]) ?? itsAbsentSprite;
    else
      theSprite = itsAbsentSprite;

    itsSlideArray[theShowIndex].ShowSlide(theSprite, 20, false);

    // Slot indexes run 1 to 99 and then wrap to 0, so the title object is reused after slot 99.
    itsNextSlideIndex = (itsNextSlideIndex < 99) ? itsNextSlideIndex + 1 : 0;
  }

  void SetNextFile()
  {
    if (0 < itsFileCount)
      itsFileIndex = (itsFileIndex + 1) % itsFileCount;
    else
      itsFileIndex = 0;
  }

  void MakeRandomTable()
  {
    if (0 < itsFileCount)
    {
      itsRandomTable = new int[itsFileCount];
      ResetRandomTable();
    }
    else
    {
      itsRandomTable = null;
    }
  }

  void ResetRandomTable()
  {
    for (int x = 0; x < itsFileCount; x++)
      itsRandomTable[x] = x;

    // With more than 3 files in random mode, each position swaps with a different position. y is
    // drawn from 0 to count-2 and shifted past x, so with 5 files and x = 2 a draw of 2 becomes 3.
    if (itsRandomMode && (3 < itsFileCount))
    {
      for (int x = 0; x < itsFileCount; x++)
      {
        int y = Random.Range(0, itsFileCount - 1);
        if (x <= y) y++;
        int theWork = itsRandomTable[x];
        itsRandomTable[x] = itsRandomTable[y];
        itsRandomTable[y] = theWork;
      }
    }
  }

  void NextRandomTable(int theCurrentIndex)
  {
    if (itsRandomMode && (3 < itsFileCount))
    {
      // y ranges from 0 to count/2-1. A positive y swaps the current entry with the one y
      // positions behind it, wrapping around, so with 10 files at position 1 and y = 3, positions
      // 8 and 1 swap.
      int y = Random.Range(0, itsFileCount / 2);
      if (0 < y)
      {
        int x = (itsFileIndex + itsFileCount - y) % itsFileCount;
        int theWork = itsRandomTable[x];
        itsRandomTable[x] = itsRandomTable[theCurrentIndex];
        itsRandomTable[theCurrentIndex] = theWork;
      }
    }
  }

  public void ChangeInterval(int theIndex)
  {
    if ((0 <= theIndex) && (theIndex < itsIntervalTable.Length))
    {
      itsIntervalIndex = theIndex;
      itsIntervalValue = itsIntervalTable[itsIntervalIndex];
      PlayerPrefs.SetInt(itsPrefsKeyIntervalIndex, itsIntervalIndex);
    }
  }

  public void ChangeRandomMode(bool theValue)
  {
    if (theValue != itsRandomMode)
    {
      itsRandomMode = theValue;
      // Switching modes also restores rush mode and restarts the order at position 0 on the next
      // slide.
      itsRushMode = true;
      ResetRandomTable();
      itsFileIndex = itsFileCount - 1;
      PlayerPrefs.SetInt(itsPrefsKeyRandomMode, itsRandomMode ? 1 : 0);
    }
  }

  void ClearSlide()
  {
    // ここからお片付け
    foreach (SlideObjectController obj in itsSlideArray) obj?.ClearSlide();

    // The burst is restored only in rush mode. Clearing also ends the current wait, restarts the
    // duplicate-test count and restarts the file order at position 0.
    if (itsRushMode) itsStartupCount = 6; // まぁ既定値やね
    itsPresenceTestingCount = 0;
    itsClearFlag = true;
    itsFileIndex = itsFileCount - 1;
  }

  public void UiClosed()
  {
    itsMouseTracker.SetAutoMode(true);
    itsUiMode = 0;
  }

  public int RefFileTarget()
  {
    return itsFileTarget;
  }

  public string[] RefEntryName()
  {
    return itsEntryNames;
  }

  public int[] RefIntervalTable()
  {
    return itsIntervalTable;
  }

  public int RefIntervalIndex()
  {
    return itsIntervalIndex;
  }

  public bool RefRandomMode()
  {
    return itsRandomMode;
  }

}
