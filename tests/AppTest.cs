/*
 * Base class for the app tests: each instance sets up a new temporary home with Pictures and
 * Documents, points HOME at it, and removes the whole tree on Dispose. Helpers write blank
 * pictures, feed command lines one by one to Program.Do, and read the scene back through
 * slash-separated object paths passed to Scene.Find. Slides, Shown and Newest all go through one
 * z-sorted list of enabled slide renderers, and ChooseEntry and Lines turn a visible name into a
 * dropdown index or into a selector row path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using StbImageWriteSharp;
using UnityEngine;
using UnityEngine.UI;

// エンジンの状態は静的なので、一つずつ走らせる
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

// 新しい HOME（Pictures と Documents だけ）で、example のシーンを動かす
public abstract class AppTest : IDisposable
{
  /// <summary>
  /// A fresh GUID, formatted "N" (hex digits with no hyphens), gives each test instance its own
  /// folder, so the files of one test never reach the next.
  /// </summary>
  protected readonly string itsHome = Path.Combine(Path.GetTempPath(), "harimaze-" + Guid.NewGuid().ToString("N"));
  protected readonly string itsMaster;
  protected readonly string itsDocuments;
  protected const string itsSelector = "SettingCanvas/FileSelector/SelectorPanel/";

  protected AppTest()
  {
    // Only the path is built here; the master folder itself is not created, so a test that writes
    // no picture starts without it.
    itsMaster = Path.Combine(itsHome, "Pictures", "貼り雑ぜ用");
    itsDocuments = Path.Combine(itsHome, "Documents");
    Directory.CreateDirectory(Path.Combine(itsHome, "Pictures"));
    Directory.CreateDirectory(itsDocuments);
    // HOME belongs to the whole process, so each constructor overwrites the value set by the one
    // before; this holds only because the tests run one at a time.
    Environment.SetEnvironmentVariable("HOME", itsHome);
  }

  public void Dispose()
  {
    // The recursive delete also removes whatever the app wrote under the home during the test.
    Directory.Delete(itsHome, true);
  }

  // .png か .jpg の絵を書く
  protected static void Picture(string thePath, int theWidth, int theHeight)
  {
    Directory.CreateDirectory(Path.GetDirectoryName(thePath));
    using FileStream theStream = File.Create(thePath);
    var theWriter = new ImageWriter();
    // The buffer stays all zero, 3 bytes per RGB pixel, so every picture is plain black; a 64x48
    // picture, for example, is 9216 bytes.
    var theData = new byte[theWidth * theHeight * 3];
    // The test is case-sensitive and only ".png" gives PNG data; every other name, ".jpeg" and
    // ".bmp" included, gets JPEG data at quality 90.
    if (thePath.EndsWith(".png")) theWriter.WritePng(theData, theWidth, theHeight, ColorComponents.RedGreenBlue, theStream);
    else theWriter.WriteJpg(theData, theWidth, theHeight, ColorComponents.RedGreenBlue, theStream, 90);
  }

  protected static void Do(params string[] theLines)
  {
    foreach (string theLine in theLines) Program.Do(theLine);
  }

  protected static T Get<T>(string thePath) where T : Component
  {
    return Scene.Find(thePath).GetComponent<T>();
  }

  protected static string TextOf(string thePath)
  {
    return Get<Text>(thePath).text;
  }

  protected static bool Active(string thePath)
  {
    // Trimming the trailing slash lets panel prefixes such as itsSelector be passed as they are.
    return Scene.Find(thePath.TrimEnd('/')).activeInHierarchy;
  }

  // 見えているスライド。新しいものほど前（z が小さい）
  protected static List<SpriteRenderer> Slides()
  {
    var theSlides = new List<SpriteRenderer>();
    Transform theShow = Scene.Find("SlideShow").transform;
    for (int i = 0; i < theShow.childCount; i++)
    {
      var theRenderer = theShow.GetChild(i).GetComponent<SpriteRenderer>();
      if (theRenderer.enabled) theSlides.Add(theRenderer);
    }
    // The sort runs from the largest z to the smallest, so the list goes from the back-most slide
    // to the front-most, and the last element is the newest.
    theSlides.Sort((theA, theB) => theB.transform.position.z.CompareTo(theA.transform.position.z));
    return theSlides;
  }

  protected static string SizeOf(SpriteRenderer theSlide)
  {
    Sprite theSprite = theSlide.sprite;
    // A named sprite gives its name, such as "Title" or "Absent"; an unnamed one gives its size,
    // so a 64x48 picture gives "64x48".
    return theSprite.name != "" ? theSprite.name : theSprite.rect.width + "x" + theSprite.rect.height;
  }

  protected static HashSet<string> Shown()
  {
    var theSizes = new HashSet<string>();
    foreach (SpriteRenderer theSlide in Slides()) theSizes.Add(SizeOf(theSlide));
    // Dropping "Title" leaves only picture slides, and the set collapses pictures that are shown
    // more than once.
    theSizes.Remove("Title");
    return theSizes;
  }

  protected static string Newest()
  {
    List<SpriteRenderer> theSlides = Slides();
    return SizeOf(theSlides[theSlides.Count - 1]);
  }

  protected static List<string> Options(string thePath)
  {
    var theOptions = new List<string>();
    foreach (Dropdown.OptionData theOption in Get<Dropdown>(thePath).options) theOptions.Add(theOption.text);
    return theOptions;
  }

  // 設定パネルで、名前の項目を選ぶ
  protected static void ChooseEntry(string theName)
  {
    // The dropdown is chosen by the option's position in its current list, so the same name can
    // give a different index once the list changes.
    Do("choose SettingCanvas/TargetDropdown " + Options("SettingCanvas/TargetDropdown").IndexOf(theName));
  }

  // 選択パネルの見えている行: 名前 → 道
  protected static Dictionary<string, string> Lines()
  {
    var theLines = new Dictionary<string, string>();
    Transform theContent = Scene.Find(itsSelector + "ScrollContent").transform;
    for (int i = 0; i < theContent.childCount; i++)
    {
      GameObject theLine = theContent.GetChild(i).gameObject;
      // Only active rows are kept, keyed by their NameText; a later row with the same name
      // replaces an earlier one.
      if (theLine.activeSelf) theLines[theLine.transform.Find("NameText").GetComponent<Text>().text] = itsSelector + "ScrollContent/" + theLine.name;
    }
    return theLines;
  }
}
