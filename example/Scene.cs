// The start, part 1: builds the scene that Unity would load (objects, serialized fields, the controls' events) and loads it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Scene builds the whole object tree by hand and writes the components' private fields by
/// reflection, as a loaded scene would. It then hooks the controls' events to their handlers, and
/// only after all that hands the roots to Player.LoadScene.
/// </summary>
public static class Scene
{
  /// <summary>
  /// This field is null until Load runs, so Find and RefRoots must be called after Load.
  /// </summary>
  static GameObject[] itsRoots;

  public static GameObject[] RefRoots()
  {
    return itsRoots;
  }

  // "SettingCanvas/FileSelector/SelectorPanel" のような道で探す
  public static GameObject Find(string thePath)
  {
    // The path is split once: "SettingCanvas/FileSelector/SelectorPanel" gives the root name
    // SettingCanvas and the rest FileSelector/SelectorPanel. Transform.Find then walks the rest
    // one name at a time, inactive children included.
    string[] theParts = thePath.Split('/', 2);
    foreach (GameObject theRoot in itsRoots)
    {
      // The first root with a matching name decides the result. If the rest of the path is not
      // under that root, null comes back without trying other roots.
      if (theRoot.name == theParts[0]) return theParts.Length == 1 ? theRoot : theRoot.transform.Find(theParts[1])?.gameObject;
    }
    return null;
  }

  public static void Load(int theWidth = 1280, int theHeight = 720)
  {
    // The product name is set first because PlayerPrefs builds its file path from it.
    Application.productName = "貼り雑ぜ";
    Application.version = "1.0";
    Screen.SetResolution(theWidth, theHeight, false);

    GameObject theCamera = Make("Main Camera", null, true, typeof(Camera), typeof(CameraSetup));

    // These are three blank 64 by 64 sprites. The renderer starts on the first one, and
    // BackdropManager gets all three.
    Sprite[] theBackdrops = { Blank("Backdrop0", 64, 64), Blank("Backdrop1", 64, 64), Blank("Backdrop2", 64, 64) };
    GameObject theBackdrop = Make("Backdrop", null, true, typeof(SpriteRenderer), typeof(BackdropManager));
    theBackdrop.GetComponent<SpriteRenderer>().sprite = theBackdrops[0];
    var theBackdropManager = theBackdrop.GetComponent<BackdropManager>();
    Set(theBackdropManager, "itsAlterSprite", theBackdrops);

    // Four components share this one object, so each can reach the others through GetComponent.
    GameObject theShow = Make("SlideShow", null, true, typeof(SlideShowController), typeof(SlideFileAccess), typeof(MouseTracker), typeof(PrefsCleaner));
    var theController = theShow.GetComponent<SlideShowController>();
    var theFileAccess = theShow.GetComponent<SlideFileAccess>();
    // Prefabs is an inactive root. SlideObject under it keeps activeSelf true but is inactive in
    // the hierarchy, so LoadScene does not wake it, Frame never updates it, and Physics2D does not
    // collect its collider.
    GameObject thePrefabs = Make("Prefabs", null, false);
    GameObject theSlide = Make("SlideObject", thePrefabs, true, typeof(SpriteRenderer), typeof(BoxCollider2D), typeof(SlideObjectController));

    // 時計
    GameObject theClockCanvas = Make("ClockCanvas", null, true, typeof(ClockDisplay));
    var theClock = theClockCanvas.GetComponent<ClockDisplay>();
    // The panel starts inactive, so show leaves out its images until something activates it.
    GameObject theClockPanel = Make("ClockPanel", theClockCanvas, false);
    Set(theClock, "itsClockPanel", theClockPanel);
    // Each Add makes a separate active child holding one component, here an Image named Backdrop.
    Set(theClock, "itsBackdropImage", Add<Image>("Backdrop", theClockPanel));
    var theDigits = new Image[4];
    for (int i = 0; i < 4; i++) theDigits[i] = Add<Image>("Digit" + i, theClockPanel);
    Set(theClock, "itsDigitImage", theDigits);
    Set(theClock, "itsColonImage", Add<Image>("Colon", theClockPanel));
    // A blank 128 by 128 texture; nothing is loaded into it here.
    Set(theClock, "itsDigitAlpha", new Texture2D(128, 128, TextureFormat.RGBA32, false));
    Set(theClock, "itsBackdrop", theBackdropManager);
    // These are three colours, as many as there are backdrop sprites and backdrop dropdown
    // options.
    Set(theClock, "itsDigitColor", new[] { new Color(1f, 1f, 1f, 1f), new Color(0.1f, 0.1f, 0.1f, 1f), new Color(1f, 0.9f, 0.6f, 1f) });
    Set(theClock, "itsBackdropColor", new[] { new Color(0f, 0f, 0f, 0.5f), new Color(1f, 1f, 1f, 0.5f), new Color(0.2f, 0.1f, 0f, 0.5f) });

    // メッセージ
    GameObject theMessageCanvas = Make("MessageCanvas", null, true, typeof(MessageManager));
    GameObject theMessagePanel = Make("MessagePanel", theMessageCanvas, true);
    // The panel is placed relative to its canvas. Nothing in the tree is rotated or scaled, so
    // Transform.position is just the sum of the local positions.
    theMessagePanel.transform.localPosition = new Vector3(0f, -330f, 0f);
    var theMessage = theMessageCanvas.GetComponent<MessageManager>();
    Set(theMessage, "itsTextField", Add<Text>("MessageText", theMessagePanel));
    GameObject theGuides = Make("GuideImages", theMessagePanel, false);
    // Only the GuideImages parent is handed to MessageManager, and the five images are its
    // children. The parent starts inactive.
    for (int i = 0; i < 5; i++) Add<Image>("Guide" + i, theGuides);
    Set(theMessage, "itsGuideImages", theGuides);
    Set(theMessage, "itsGuideAlpha", new Texture2D(128, 128, TextureFormat.RGBA32, false));

    // 情報
    GameObject theInfoCanvas = Make("InfoCanvas", null, true, typeof(InfoManager));
    var theInfo = theInfoCanvas.GetComponent<InfoManager>();
    GameObject theInfoPanel = Make("InfoPanel", theInfoCanvas, false);
    theInfoPanel.transform.localPosition = new Vector3(0f, -300f, 0f);
    Set(theInfo, "itsTextField", Add<Text>("InfoText", theInfoPanel));
    Set(theInfo, "itsPanel", theInfoPanel);
    // InfoManager gets the message panel object as well as its own panel.
    Set(theInfo, "itsMessage", theMessagePanel);

    // 設定
    GameObject theSettingCanvas = Make("SettingCanvas", null, false, typeof(SettingManager));
    var theSetting = theSettingCanvas.GetComponent<SettingManager>();
    var theTarget = Add<Dropdown>("TargetDropdown", theSettingCanvas);
    var theInterval = Add<Dropdown>("IntervalDropdown", theSettingCanvas);
    var theOrder = Add<Dropdown>("OrderDropdown", theSettingCanvas);
    // Only OrderDropdown gets options here; the target and interval dropdowns start empty.
    theOrder.AddOptions(new List<string> { "ランダム", "順番" });
    var theSelectorButton = Add<Button>("SelectorButton", theSettingCanvas);
    var theExtendButton = Add<Button>("ExtendButton", theSettingCanvas);
    var theCloseButton = Add<Button>("CloseButton", theSettingCanvas);
    Set(theSetting, "itsMasterController", theController);
    Set(theSetting, "itsTargetDropdown", theTarget);
    Set(theSetting, "itsIntervalDropdown", theInterval);
    Set(theSetting, "itsOrderDropdown", theOrder);
    // The handlers are bound to this SettingManager instance through method groups.
    theTarget.onValueChanged.AddListener(theSetting.ChangeTargetDropdown);
    theInterval.onValueChanged.AddListener(theSetting.ChangeIntervalDropdown);
    theOrder.onValueChanged.AddListener(theSetting.ChangeOrderDropdown);
    // SettingCanvas/CloseButton and HelpCanvas/CloseButton share a name, and Find tells them apart
    // by their roots.
    theCloseButton.onClick.AddListener(theSetting.CloseSetting);

    // フォルダ選択
    GameObject theSelectorObject = Make("FileSelector", theSettingCanvas, true, typeof(FileSelector));
    var theSelector = theSelectorObject.GetComponent<FileSelector>();
    GameObject theSelectorPanel = Make("SelectorPanel", theSelectorObject, false);
    Set(theSelector, "itsSlideFileAccess", theFileAccess);
    Set(theSelector, "itsSelectorPanel", theSelectorPanel);
    Set(theSelector, "itsCurrentDirText", Add<Text>("CurrentDirText", theSelectorPanel));
    var theParentButton = Add<Button>("ParentButton", theSelectorPanel);
    Set(theSelector, "itsParentButton", theParentButton);
    Set(theSelector, "itsInfoText", Add<Text>("InfoText", theSelectorPanel));
    // Passing typeof(RectTransform) makes the GameObject constructor build a RectTransform as the
    // transform, and Make skips adding it a second time.
    GameObject theContent = Make("ScrollContent", theSelectorPanel, true, typeof(RectTransform));
    Set(theSelector, "itsScrollContent", theContent);
    // LineTemplate starts inactive. Its buttons are bound to the template's own
    // SelectorLineManager, and Object.Instantiate passes event fields through Remap when it copies
    // the tree.
    GameObject theLineTemplate = Make("LineTemplate", theContent, false, typeof(SelectorLineManager));
    Set(theSelector, "itsScrollTemplate", theLineTemplate);
    var theLine = theLineTemplate.GetComponent<SelectorLineManager>();
    var theSelectButton = Add<Button>("SelectButton", theLineTemplate);
    var theOpenButton = Add<Button>("OpenButton", theLineTemplate);
    Set(theLine, "itsSelectButton", theSelectButton);
    Set(theLine, "itsOpenButton", theOpenButton);
    // Set finds fields by their exact name, so this string must keep the same spelling as the
    // field in SelectorLineManager.
    Set(theLine, "itsSubDirectryName", Add<Text>("NameText", theLineTemplate));
    theSelectButton.onClick.AddListener(theLine.SelectDirectory);
    theOpenButton.onClick.AddListener(theLine.OpenDirectory);
    theParentButton.onClick.AddListener(theSelector.GoParent);
    theSelectorButton.onClick.AddListener(theSelector.OpenSelector);
    Set(theSetting, "itsFileSelector", theSelector);

    // 拡張設定
    GameObject theExtendObject = Make("ExtendSetting", theSettingCanvas, true, typeof(ExtendSetting));
    var theExtend = theExtendObject.GetComponent<ExtendSetting>();
    GameObject theExtendPanel = Make("ExtendPanel", theExtendObject, false);
    Set(theExtend, "itsExtendPanel", theExtendPanel);
    // Each slider has a maximum of 5 with whole-number steps and calls its ExtendSetting handler
    // when its value changes.
    Slider theScaleMin = AddSlider("ScaleMinSlider", theExtendPanel, theExtend.ChangeScaleRangeMinSlider);
    Slider theScaleMax = AddSlider("ScaleMaxSlider", theExtendPanel, theExtend.ChangeScaleRangeMaxSlider);
    Slider theProtrusion = AddSlider("ProtrusionSlider", theExtendPanel, theExtend.ChangeProtrusionSlider);
    Set(theExtend, "itsScaleRangeMinSlider", theScaleMin);
    Set(theExtend, "itsScaleRangeMaxSlider", theScaleMax);
    Set(theExtend, "itsProtrusionSlider", theProtrusion);
    Set(theExtend, "itsScaleRangeMinText", Add<Text>("ScaleMinText", theExtendPanel));
    Set(theExtend, "itsScaleRangeMaxText", Add<Text>("ScaleMaxText", theExtendPanel));
    Set(theExtend, "itsProtrusionText", Add<Text>("ProtrusionText", theExtendPanel));
    var theBackdropDropdown = Add<Dropdown>("BackdropDropdown", theExtendPanel);
    theBackdropDropdown.AddOptions(new List<string> { "背景1", "背景2", "背景3" });
    theBackdropDropdown.onValueChanged.AddListener(theExtend.ChangeBackdropDropdown);
    Set(theExtend, "itsBackdropManager", theBackdropManager);
    Set(theExtend, "itsBackdropDropdown", theBackdropDropdown);
    Set(theExtend, "itsClockDisplay", theClock);
    theExtendButton.onClick.AddListener(theExtend.OpenExtend);
    Set(theSetting, "itsExtendSetting", theExtend);

    // ヘルプ
    GameObject theHelpCanvas = Make("HelpCanvas", null, false, typeof(HelpManager));
    var theHelp = theHelpCanvas.GetComponent<HelpManager>();
    var thePages = new Button[4];
    var theTexts = new TextAsset[4];
    for (int i = 0; i < 4; i++)
    {
      // Each pass needs a fresh copy of i. Without it the lambda below would capture the shared
      // loop variable, and every page button would call MovePage(4).
      int thePage = i;
      thePages[i] = Add<Button>("Page" + i, theHelpCanvas);
      thePages[i].onClick.AddListener(() => theHelp.MovePage(thePage));
      // Help0.txt to Help3.txt are read from a Help folder beside the program. A missing file
      // makes File.ReadAllText throw, and Load stops there.
      theTexts[i] = new TextAsset(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Help", "Help" + i + ".txt")));
    }
    Add<Button>("CloseButton", theHelpCanvas).onClick.AddListener(theHelp.CloseHelp);
    Set(theHelp, "itsPageButton", thePages);
    Set(theHelp, "itsHelpText", theTexts);
    Set(theHelp, "itsMasterController", theController);
    Set(theHelp, "itsHelpField", Add<Text>("HelpText", theHelpCanvas));

    // 警告
    GameObject theAlertCanvas = Make("AlertCanvas", null, true, typeof(AlertManager));
    // AlertManager gets no fields set here; its panel and text are only children of its canvas.
    Add<Text>("AlertText", Make("AlertPanel", theAlertCanvas, false));

    // スライドショー
    Set(theController, "itsClockDisplay", theClock);
    Set(theController, "itsInfoManager", theInfo);
    Set(theController, "itsSettingCanvas", theSettingCanvas);
    Set(theController, "itsHelpCanvas", theHelpCanvas);
    Set(theController, "itsMessageCanvas", theMessageCanvas);
    Set(theController, "itsSlideObject", theSlide);
    // These are blank sprites of 400 by 300 and 200 by 150, which show lists as Title and Absent.
    Set(theController, "itsTitleSprite", Blank("Title", 400, 300));
    Set(theController, "itsAbsentSprite", Blank("Absent", 200, 150));
    Set(theFileAccess, "itsInfoManager", theInfo);

    // The order of the roots matters: LoadScene wakes them in this order, Frame collects
    // behaviours for Start and Update in it, and show prints in it.
    itsRoots = new[] { theCamera, theBackdrop, theShow, thePrefabs, theClockCanvas, theInfoCanvas, theSettingCanvas, theHelpCanvas, theMessageCanvas, theAlertCanvas };
    // Awake and OnEnable run only here, after every Set, so they see their fields filled. A step
    // of 0.02 makes 50 frames per simulated second.
    Player.LoadScene(itsRoots, 0.02f);
  }

  /// <summary>
  /// The types go to the constructor only to choose the kind of transform, and are then added as
  /// components in the order given. The parent is set before SetActive, so activeInHierarchy
  /// already takes the parent into account.
  /// </summary>
  static GameObject Make(string theName, GameObject theParent, bool theActive, params Type[] theTypes)
  {
    var theObject = new GameObject(theName, theTypes);
    foreach (Type theType in theTypes)
    {
      if (theType != typeof(RectTransform)) theObject.AddComponent(theType);
    }
    if (theParent != null) theObject.transform.parent = theParent.transform;
    theObject.SetActive(theActive);
    return theObject;
  }

  static T Add<T>(string theName, GameObject theParent) where T : Component
  {
    // The child is always active, and only the returned component is kept by the caller.
    return Make(theName, theParent, true, typeof(T)).GetComponent<T>();
  }

  static Slider AddSlider(string theName, GameObject theParent, UnityEngine.Events.UnityAction<float> theCall)
  {
    var theSlider = Add<Slider>(theName, theParent);
    theSlider.maxValue = 5f;
    theSlider.wholeNumbers = true;
    theSlider.onValueChanged.AddListener(theCall);
    return theSlider;
  }

  // シーンが直列化した値を入れる
  static void Set(Component theComponent, string theField, object theValue)
  {
    // Only non-public instance fields are searched, as with private [SerializeField] fields. A
    // misspelt name or a public field makes GetField return null, and the call then throws
    // NullReferenceException.
    theComponent.GetType().GetField(theField, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(theComponent, theValue);
  }

  // 絵の無い置き換え
  static Sprite Blank(string theName, int theWidth, int theHeight)
  {
    // The sprite's rect covers the whole texture, with the pivot at its centre and 100 pixels per
    // unit. The name set here is what show prints.
    var theTexture = new Texture2D(theWidth, theHeight, TextureFormat.RGBA32, false);
    Sprite theSprite = Sprite.Create(theTexture, new Rect(0f, 0f, theWidth, theHeight), new Vector2(0.5f, 0.5f), 100f, 0, SpriteMeshType.FullRect);
    theSprite.name = theName;
    return theSprite;
  }
}
