// The start, part 2: the player. Loads the scene, then runs frames and takes the user's keys and clicks from standard input.
using System;
using System.Globalization;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public static class Program
{
  public static int Main()
  {
    Console.OutputEncoding = Encoding.UTF8;
    Scene.Load();
    string theLine;
    // The loop ends when the program calls Application.Quit, which sets Player.hasQuit, or when
    // input runs out and ReadLine gives null. Do's result is written as it is because it is either
    // empty or already ends in a newline.
    while (!Player.hasQuit && (theLine = Console.ReadLine()) != null)
    {
      Console.Write(Do(theLine));
    }
    // This line is printed only when the program itself quit, not when standard input simply ran
    // out.
    if (Player.hasQuit) Console.WriteLine("貼り雑ぜ has quit.");
    return 0;
  }

  // 一行一コマンド。show は画面を文字で返す
  public static string Do(string theLine)
  {
    // Words are split on single spaces, so "mouse 10 20" gives ["mouse", "10", "20"] with theLast
    // "20". A blank line gives one empty word and falls to the empty case, which does nothing.
    string[] theWords = theLine.Trim().Split(' ');
    string theLast = theWords[theWords.Length - 1];
    switch (theWords[0])
    {
      case "key":
        // The key is pressed and then exactly one frame runs. Player.Frame clears the pressed keys
        // at its end, so one round of Update and coroutines sees the key and no more.
        Player.PressKey(theLast);
        Player.Frame();
        break;
      case "wait":
        Wait(Number(theLast));
        break;
      case "mouse":
        // Only the pointer moves here and no frame runs, so Update sees the new position on the
        // next key or wait.
        Input.mousePosition = new Vector3(Number(theWords[1]), Number(theLast), 0f);
        break;
      case "click":
        // A button that Usable refuses is silently ignored. Otherwise its listeners run at once,
        // outside any frame.
        Usable<Button>(theWords[1])?.onClick.Invoke();
        break;
      case "choose":
        Dropdown theDropdown = Usable<Dropdown>(theWords[1]);
        // The index is parsed with the current culture, unlike the floats that go through Number.
        if (theDropdown != null) theDropdown.value = int.Parse(theLast);
        break;
      case "slide":
        Slider theSlider = Usable<Slider>(theWords[1]);
        if (theSlider != null) theSlider.value = Number(theLast);
        break;
      case "show":
        var theText = new StringBuilder();
        foreach (GameObject theRoot in Scene.RefRoots()) Show(theRoot, 0, theText);
        return theText.AppendLine(Cursor.visible ? "cursor visible" : "cursor hidden").ToString();
      case "":
        break;
      default:
        return "unknown command: " + theLine + "\n";
    }
    return "";
  }

  public static void Wait(float theSeconds)
  {
    // The frame count is the seconds divided by the fixed step, rounded half to even by
    // Math.Round. With the 0.02 step that Scene sets, "wait 1" runs 50 frames, and "wait 0.01"
    // gives 0.5, which rounds to 0 frames. A quit during the wait ends it early.
    int theFrames = Mathf.RoundToInt(theSeconds / Time.deltaTime);
    for (int i = 0; i < theFrames && !Player.hasQuit; i++) Player.Frame();
  }

  static float Number(string theWord)
  {
    // The invariant culture makes "0.5" parse the same in every locale. A word that is not a
    // number throws FormatException, which Do does not catch.
    return float.Parse(theWord, CultureInfo.InvariantCulture);
  }

  // 使えない部品は何もしない
  static T Usable<T>(string thePath) where T : Selectable
  {
    // A bad path makes Scene.Find give null, and ?. passes that on as a null control.
    GameObject theObject = Scene.Find(thePath);
    T theControl = theObject?.GetComponent<T>();
    // Being interactable is not enough: a control inside an inactive canvas such as SettingCanvas
    // is also refused, because activeInHierarchy checks every parent.
    return theControl != null && theControl.interactable && theObject.activeInHierarchy ? theControl : null;
  }

  static void Show(GameObject theObject, int theDepth, StringBuilder theText)
  {
    // An object whose own active flag is off is left out together with its whole subtree. Each
    // level of children is indented two more spaces.
    if (!theObject.activeSelf) return;
    string theIndent = new string(' ', theDepth * 2);
    theText.Append(theIndent).Append(theObject.name);
    var theLabel = theObject.GetComponent<Text>();
    // Each further line of a label gets the indent plus two spaces, so a label "a\nb" at depth 1
    // puts b on the next line with four leading spaces.
    if (theLabel && theLabel.enabled) theText.Append(" \"").Append(theLabel.text.TrimEnd().Replace("\n", "\n" + theIndent + "  ")).Append('"');
    var theImage = theObject.GetComponent<Image>();
    // A named sprite prints its name, and an unnamed one prints its rect's x and y instead.
    if (theImage && theImage.enabled && theImage.sprite) theText.Append(" image ").Append(theImage.sprite.name != "" ? theImage.sprite.name : theImage.sprite.rect.x + "," + theImage.sprite.rect.y);
    var theDropdown = theObject.GetComponent<Dropdown>();
    if (theDropdown)
    {
      // The selected option is marked with an asterisk: the options ランダム and 順番 with value 0 print
      // as [*ランダム] [順番].
      for (int i = 0; i < theDropdown.options.Count; i++) theText.Append(i == theDropdown.value ? " [*" : " [").Append(theDropdown.options[i].text).Append(']');
    }
    var theSlider = theObject.GetComponent<Slider>();
    if (theSlider) theText.Append(" value ").Append(theSlider.value);
    var theControl = theObject.GetComponent<Selectable>();
    if (theControl && !theControl.interactable) theText.Append(" (not interactable)");
    var theRenderer = theObject.GetComponent<SpriteRenderer>();
    if (theRenderer && theRenderer.enabled && theRenderer.sprite)
    {
      Sprite theSprite = theRenderer.sprite;
      Transform theTransform = theObject.transform;
      // The invariant culture keeps dots as decimal points in this output whatever the locale.
      theText.Append(" sprite ").Append(theSprite.name != "" ? theSprite.name : theSprite.rect.width + "x" + theSprite.rect.height)
        .Append(FormattableString.Invariant($" at ({theTransform.position.x:0.00}, {theTransform.position.y:0.00}, {theTransform.position.z:0.00})"))
        .Append(FormattableString.Invariant($" angle {theTransform.eulerAngles.z:0.0} scale {theTransform.localScale.x:0.00} alpha {theRenderer.color.a:0.00}"));
    }
    theText.AppendLine();
    for (int i = 0; i < theObject.transform.childCount; i++) Show(theObject.transform.GetChild(i).gameObject, theDepth + 1, theText);
  }
}
