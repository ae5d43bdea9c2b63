/*
 * One short xUnit test for each job of the app. Each test lays out pictures, link files or
 * Config.txt under the temporary home, loads the scene at a given size, drives it with "wait",
 * "key", "click", "choose", "slide" and "mouse" commands, then checks scene objects and
 * PlayerPrefs. Some tests call Scene.Load a second time in the same home and check what the first
 * run left behind.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// shared/jobs.md の仕事ひとつに、短いテストひとつ
public class JobTests : AppTest
{
  const string itsSetting = "SettingCanvas/";
  const string itsExtend = "SettingCanvas/ExtendSetting/ExtendPanel/";

  /// <summary>
  /// The three pictures have different sizes, so SizeOf tells which one a slide shows: a.png 64x48,
  /// b.jpg 80x40, and c.jpeg 40x90 one folder deeper. A given config becomes the single line of
  /// Config.txt.
  /// </summary>
  void ThreePictures(string theConfig = null)
  {
    string theFolder = Path.Combine(itsMaster, "Alpha");
    Picture(Path.Combine(theFolder, "a.png"), 64, 48);
    Picture(Path.Combine(theFolder, "b.jpg"), 80, 40);
    Picture(Path.Combine(theFolder, "sub", "c.jpeg"), 40, 90);
    if (theConfig != null) File.WriteAllText(Path.Combine(theFolder, "Config.txt"), theConfig + "\n");
  }

  [Fact]
  public void StartUpListsTheEntriesAndShowsTheTitle()
  {
    Picture(Path.Combine(itsMaster, "Alpha", "a.png"), 64, 48);
    Directory.CreateDirectory(Path.Combine(itsMaster, "Beta"));
    string theOutside = Path.Combine(itsDocuments, "Outside");
    Directory.CreateDirectory(theOutside);
    // A link file holds "ExternalLink", the target folder and a display name, and is expected to
    // be listed after the folders as "> 外".
    File.WriteAllLines(Path.Combine(itsMaster, "link.txt"), new[] { "ExternalLink", theOutside, "外" });
    Scene.Load(320, 240);
    Do("wait 0.5");
    // Index 0 is the back-most slide, and it is expected to be the centred title.
    SpriteRenderer theTitle = Slides()[0];
    Assert.Equal("Title", SizeOf(theTitle));
    Assert.Equal(0f, theTitle.transform.position.x);
    Assert.Equal(0f, theTitle.transform.position.y);
    Do("key .");
    List<string> theEntries = Options(itsSetting + "TargetDropdown");
    // The two folder entries are compared as a sorted set, so their order doesn't matter; only the
    // link's third place is fixed.
    Assert.Equal(new[] { "Alpha", "Beta" }, new SortedSet<string>(theEntries.GetRange(0, 2)));
    Assert.Equal("> 外", theEntries[2]);
    Assert.Equal(0, Get<Dropdown>(itsSetting + "TargetDropdown").value);
    Assert.Equal(theEntries[0], PlayerPrefs.GetString("UserPrefs_EntryName", ""));
    // The second "." closes the panel. About 10 s after the load the title is still opaque, and by
    // about 13 s it has begun to fade.
    Do("key .", "wait 9.5");
    Assert.Equal(1f, theTitle.color.a);
    Do("wait 3");
    Assert.True(theTitle.color.a < 1f);
  }

  [Fact]
  public void SlideShowShowsTheEntrysPictures()
  {
    ThreePictures();
    Scene.Load(320, 240);
    Do("wait 6");
    List<SpriteRenderer> theSlides = Slides();
    // Eight visible slides after 6 s include the title; Shown reduces them to the three picture
    // sizes, so pictures repeat.
    Assert.Equal(8, theSlides.Count);
    Assert.Equal(new HashSet<string> { "64x48", "80x40", "40x90" }, Shown());
    // The loop starts at 1 and so skips the back-most slide, which the first test expects to be
    // the title.
    for (int i = 1; i < theSlides.Count; i++)
    {
      float theAngle = theSlides[i].transform.eulerAngles.z;
      Assert.InRange(theAngle, -20f, 20f);
      Assert.Equal(1f, theSlides[i].transform.localScale.x);
      // Strictly decreasing z means no two slides share a depth; the sort alone would also allow
      // equal values.
      Assert.True(theSlides[i].transform.position.z < theSlides[i - 1].transform.position.z);
    }
    // No slide is added between 6 s and 10 s, and one is added by 11 s.
    Do("wait 4");
    Assert.Equal(8, Slides().Count);
    Do("wait 1");
    Assert.Equal(9, Slides().Count);
  }

  [Fact]
  public void ConfigTxtSetsOrderAndIntervalAndIsSaved()
  {
    // With "t3" only one picture is up after 6 s, and after 26 s the newest is b.jpg, so the
    // pictures come in name order. The config is also saved as IntervalIndex 2 and RandomMode 0.
    ThreePictures("t3");
    Scene.Load(320, 240);
    Do("wait 6");
    Assert.Equal(2, Slides().Count);
    Assert.Equal("64x48", Newest());
    Do("wait 20");
    Assert.Equal("80x40", Newest());
    Assert.Equal(2, PlayerPrefs.GetInt("UserPrefs_IntervalIndex", 0));
    Assert.Equal(0, PlayerPrefs.GetInt("UserPrefs_RandomMode", 1));
  }

  [Fact]
  public void BackspaceOrDeleteClearsAndStartsAgain()
  {
    ThreePictures("s1");
    Scene.Load(320, 240);
    // Backspace removes every slide at once, and 0.3 s later the first picture in order returns
    // alone.
    Do("wait 6", "key backspace");
    Assert.Empty(Slides());
    Do("wait 0.3");
    Assert.Equal(new[] { "64x48" }, Shown());
    Do("wait 2");
    // Within 2 more seconds at least five slides are up again, and Delete clears them the same
    // way.
    Assert.True(5 <= Slides().Count);
    Do("key delete");
    Assert.Empty(Slides());
  }

  [Fact]
  public void EscapeQuitsGracefullyAndTwiceAtOnce()
  {
    ThreePictures();
    Scene.Load(320, 240);
    // A single escape, even with the info line and the settings panel open, quits only after a
    // pause.
    Do("wait 6", "key i", "key .", "key escape");
    Assert.False(Player.hasQuit);
    Do("wait 1");
    Assert.True(Player.hasQuit);
    Assert.Empty(Slides());
    Assert.False(Active("SettingCanvas"));
    Assert.False(Active("MessageCanvas"));
    Assert.False(Active("ClockCanvas/ClockPanel"));
    Assert.False(Active("InfoCanvas/InfoPanel"));
    Assert.True(Cursor.visible);
    // Two escapes in a row quit without any wait.
    Scene.Load(320, 240);
    Do("wait 1", "key escape", "key escape");
    Assert.True(Player.hasQuit);
  }

  // Alpha と Beta で始め、設定パネルで選ばれていない方を選ぶ
  string StartWithTwoEntriesAndChooseTheOther()
  {
    Picture(Path.Combine(itsMaster, "Alpha", "a.png"), 64, 48);
    Picture(Path.Combine(itsMaster, "Beta", "b.png"), 80, 40);
    Scene.Load(320, 240);
    Do("wait 3", "key .");
    Assert.True(Active("SettingCanvas"));
    // With two options, 1 minus the selected index picks the other one: value 0 gives index 1,
    // value 1 gives index 0.
    string theOther = Options(itsSetting + "TargetDropdown")[1 - Get<Dropdown>(itsSetting + "TargetDropdown").value];
    ChooseEntry(theOther);
    return theOther;
  }

  [Fact]
  public void SettingsPanelSwitchesEntryIntervalAndOrder()
  {
    string theOther = StartWithTwoEntriesAndChooseTheOther();
    // Order option 1 is stored as RandomMode 0 and interval option 1 as IntervalIndex 1.
    Do("choose SettingCanvas/IntervalDropdown 1", "choose SettingCanvas/OrderDropdown 1", "click SettingCanvas/CloseButton");
    Assert.False(Active("SettingCanvas"));
    Do("wait 6");
    Assert.Equal(theOther == "Alpha" ? "64x48" : "80x40", Newest());
    Assert.Equal(theOther, PlayerPrefs.GetString("UserPrefs_EntryName", ""));
    Assert.Equal(1, PlayerPrefs.GetInt("UserPrefs_IntervalIndex", 0));
    Assert.Equal(0, PlayerPrefs.GetInt("UserPrefs_RandomMode", 1));
    // Opening help while the settings panel is up closes that panel.
    Do("key .", "key h");
    Assert.False(Active("SettingCanvas"));
    Assert.True(Active("HelpCanvas"));
  }

  [Fact]
  public void ExtendedSettingsChangeScaleProtrusionAndBackdrop()
  {
    ThreePictures();
    Scene.Load(320, 240);
    Do("wait 3", "key .", "click SettingCanvas/ExtendButton");
    string[] theTexts = { itsExtend + "ScaleMinText", itsExtend + "ScaleMaxText", itsExtend + "ProtrusionText" };
    // The defaults read 100%, 100% and 0%; at slider value 5 they read 50% for the lower scale,
    // 200% for the upper and 50% for protrusion.
    Assert.Equal(new[] { "100%", "100%", "0%" }, Array.ConvertAll(theTexts, TextOf));
    Do("slide " + itsExtend + "ScaleMinSlider 5", "slide " + itsExtend + "ScaleMaxSlider 5", "slide " + itsExtend + "ProtrusionSlider 5");
    Assert.Equal(new[] { "50%", "200%", "50%" }, Array.ConvertAll(theTexts, TextOf));
    // Backdrop 2 changes the backdrop sprite and also the clock colours, which are compared as
    // exact floats.
    Do("choose " + itsExtend + "BackdropDropdown 2");
    Assert.Equal("Backdrop2", Get<SpriteRenderer>("Backdrop").sprite.name);
    Assert.Equal(0.2f, Get<Image>("ClockCanvas/ClockPanel/Backdrop").color.r);
    Assert.Equal(0.9f, Get<Image>("ClockCanvas/ClockPanel/Digit3").color.g);
    // The selector and extend buttons switch between two panels, and only one of them is active at
    // a time.
    Do("click SettingCanvas/SelectorButton");
    Assert.False(Active(itsExtend));
    Assert.True(Active(itsSelector));
    Do("click SettingCanvas/ExtendButton");
    Assert.True(Active(itsExtend));
    Assert.False(Active(itsSelector));
    Do("click SettingCanvas/CloseButton", "key backspace", "wait 3");
    // After a restart, the wider scale range gives at least one slide a scale other than 1.
    Assert.Contains(Slides(), theSlide => theSlide.transform.localScale.x != 1f);
    Assert.Equal(5, PlayerPrefs.GetInt("UserPrefs_ScaleRangeMax", 0));
  }

  [Fact]
  public void FolderSelectorAddsAFolderAsALink()
  {
    Picture(Path.Combine(itsMaster, "Alpha", "a.png"), 64, 48);
    string theTrip = Path.Combine(itsDocuments, "Photos", "Trip");
    Directory.CreateDirectory(theTrip);
    Directory.CreateDirectory(Path.Combine(itsDocuments, "Empty"));
    // Hidden folders are left out of the list, and the Open button is enabled only for a folder
    // that has subfolders.
    Directory.CreateDirectory(Path.Combine(itsDocuments, ".hidden"));
    Scene.Load(320, 240);
    Do("wait 1", "key .", "click SettingCanvas/SelectorButton");
    Assert.Equal(itsDocuments, TextOf(itsSelector + "CurrentDirText"));
    Assert.Equal(new[] { "Empty", "Photos" }, new SortedSet<string>(Lines().Keys));
    Assert.True(Get<Button>(Lines()["Photos"] + "/OpenButton").interactable);
    Assert.False(Get<Button>(Lines()["Empty"] + "/OpenButton").interactable);
    Do("click " + Lines()["Photos"] + "/OpenButton");
    Assert.Equal(Path.GetDirectoryName(theTrip), TextOf(itsSelector + "CurrentDirText"));
    Assert.Equal(new[] { "Trip" }, Lines().Keys);
    Do("click " + Lines()["Trip"] + "/SelectButton");
    Assert.Equal("フォルダを追加しました。アプリケーションを再起動して下さい。", TextOf(itsSelector + "InfoText"));
    // A link made by the selector has only two lines, with no display name, and after a reload it
    // is listed under its folder name as "> Trip".
    Assert.Equal(new[] { "ExternalLink", theTrip }, File.ReadAllLines(Path.Combine(itsMaster, "Trip.txt")));
    Do("click " + itsSelector + "ParentButton");
    Assert.Equal(itsDocuments, TextOf(itsSelector + "CurrentDirText"));
    Scene.Load(320, 240);
    Do("wait 1", "key .");
    Assert.Contains("> Trip", Options(itsSetting + "TargetDropdown"));
  }

  [Fact]
  public void HelpShowsFourPages()
  {
    Scene.Load(320, 240);
    Do("wait 1", "key h");
    Assert.True(Active("HelpCanvas"));
    // Page 0 must match Help/Help0.txt from the build output exactly.
    Assert.Equal(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Help", "Help0.txt")), TextOf("HelpCanvas/HelpText"));
    Assert.False(Get<Button>("HelpCanvas/Page0").interactable);
    Do("click HelpCanvas/Page3");
    Assert.StartsWith("【フォルダの追加】", TextOf("HelpCanvas/HelpText"));
    Assert.False(Get<Button>("HelpCanvas/Page3").interactable);
    Assert.True(Get<Button>("HelpCanvas/Page0").interactable);
    Do("key .");
    Assert.True(Active("SettingCanvas"));
    Assert.False(Active("HelpCanvas"));
    Do("key h", "click HelpCanvas/CloseButton");
    Assert.False(Active("HelpCanvas"));
    Do("key h");
    Assert.True(Active("HelpCanvas"));
  }

  static string Clock(DateTime theTime)
  {
    // Each digit is a cell in a 4-column grid: x = 1 + 32·(d mod 4), y = 87 − 42·(d div 4). For
    // example, 9 gives 1+32, 87−84, which is "33,3". A leading hour digit below 10 is hidden and
    // reads "-".
    string Digit(int theDigit) => (1 + 32 * (theDigit % 4)) + "," + (87 - 42 * (theDigit / 4));
    return (theTime.Hour < 10 ? "-" : Digit(theTime.Hour / 10)) + " " + Digit(theTime.Hour % 10) + " "
      + Digit(theTime.Minute / 10) + " " + Digit(theTime.Minute % 10);
  }

  [Fact]
  public void ClockShowsTheTimeAndIsSwitchedByC()
  {
    DateTime theBefore = DateTime.Now;
    Scene.Load(320, 240);
    Do("wait 0.5");
    Assert.True(Active("ClockCanvas/ClockPanel"));
    var theShown = new List<string>();
    for (int i = 0; i < 4; i++)
    {
      Image theDigit = Get<Image>("ClockCanvas/ClockPanel/Digit" + i);
      theShown.Add(theDigit.enabled ? theDigit.sprite.rect.x + "," + theDigit.sprite.rect.y : "-");
    }
    // Comparing against the time before the load and the time now allows for a minute ticking over
    // during the test.
    Assert.Contains(string.Join(" ", theShown), new[] { Clock(theBefore), Clock(DateTime.Now) });
    Do("key c");
    Assert.False(Active("ClockCanvas/ClockPanel"));
    Do("key c");
    Assert.True(Active("ClockCanvas/ClockPanel"));
    // The clock is left hidden before the reload, and it stays hidden after it.
    Do("key c");
    Scene.Load(320, 240);
    Do("wait 0.5");
    Assert.False(Active("ClockCanvas/ClockPanel"));
  }

  [Fact]
  public void InfoLineTellsCountTimeAndLastPicture()
  {
    ThreePictures();
    Scene.Load(320, 240);
    Do("wait 3", "key i");
    Assert.True(Active("InfoCanvas/InfoPanel"));
    string theInfo = TextOf("InfoCanvas/InfoPanel/InfoText");
    // The info line should read "3 files / Nms > d:L (n)"; the regex captures the newest picture's
    // one-letter name and a count.
    var theMatch = System.Text.RegularExpressions.Regex.Match(theInfo, @"^3 files / \d+ms > \d:(\w) \((\d+)\)$");
    Assert.True(theMatch.Success, theInfo);
    Assert.Equal(new Dictionary<string, string> { ["a"] = "64x48", ["b"] = "80x40", ["c"] = "40x90" }[theMatch.Groups[1].Value], Newest());
    // The count equals the visible slides minus one, which leaves the title out.
    Assert.Equal(Slides().Count - 1, int.Parse(theMatch.Groups[2].Value));
    Do("key i");
    Assert.False(Active("InfoCanvas/InfoPanel"));
  }

  [Fact]
  public void MessageShowsNameThenGuideAndComesBackOnOtherKeys()
  {
    Scene.Load(320, 240);
    Do("wait 1", "key i");
    Assert.Equal("貼り雑ぜ ver.1.0", TextOf("MessageCanvas/MessagePanel/MessageText"));
    // The info panel sits at y −300 while the message shows and at −330 once it has gone.
    Assert.Equal(-300f, Scene.Find("InfoCanvas/InfoPanel").transform.localPosition.y);
    Do("wait 11.5");
    Assert.False(Get<Text>("MessageCanvas/MessagePanel/MessageText").enabled);
    Assert.True(Active("MessageCanvas/MessagePanel/GuideImages"));
    Do("wait 30");
    Assert.False(Active("MessageCanvas"));
    Assert.Equal(-330f, Scene.Find("InfoCanvas/InfoPanel").transform.localPosition.y);
    // The c and i keys don't bring the message back, but x does, for a span that ends between 9.9
    // s and 10.1 s.
    Do("key c", "key i", "key i");
    Assert.False(Active("MessageCanvas"));
    Do("key x");
    Assert.True(Active("MessageCanvas"));
    Assert.Equal(-300f, Scene.Find("InfoCanvas/InfoPanel").transform.localPosition.y);
    Do("wait 9.9");
    Assert.True(Active("MessageCanvas"));
    Do("wait 0.2");
    Assert.False(Active("MessageCanvas"));
  }

  [Fact]
  public void CursorHidesWhenTheMouseRests()
  {
    Scene.Load(320, 240);
    Do("wait 0.1");
    Assert.True(Cursor.visible);
    // After about 1.6 s with no mouse move the cursor hides, and a move shows it again.
    Do("wait 1.5");
    Assert.False(Cursor.visible);
    Do("mouse 100 100", "wait 0.2");
    Assert.True(Cursor.visible);
    Do("wait 1.5");
    Assert.False(Cursor.visible);
    // The cursor stays visible while the settings panel is open and after an escape.
    Do("key .", "wait 2");
    Assert.True(Cursor.visible);
    Do("key .", "wait 1.5");
    Assert.False(Cursor.visible);
    Do("key escape", "wait 1");
    Assert.True(Cursor.visible);
  }

  [Fact]
  public void CoveredSlidesFadeWhileOnesInViewStay()
  {
    Picture(Path.Combine(itsMaster, "Alpha", "a.png"), 200, 150);
    // The picture has the same size as the screen, so each slide covers most of the ones behind
    // it.
    Scene.Load(200, 150);
    Transform theShow = Scene.Find("SlideShow").transform;
    int theGone = 0;
    // The loop waits in 10 s steps, up to 300 s, until in one pass some child from index 1 on is
    // disabled or partly transparent; theGone is that pass's count.
    for (int theTime = 0; theTime < 300 && theGone == 0; theTime += 10)
    {
      Do("wait 10");
      for (int i = 1; i < theShow.childCount; i++)
      {
        var theSlide = theShow.GetChild(i).GetComponent<SpriteRenderer>();
        if (!theSlide.enabled || theSlide.color.a < 1f) theGone++;
      }
    }
    List<SpriteRenderer> theSlides = Slides();
    Do("wait 0.2");
    Assert.Equal(1f, theSlides[theSlides.Count - 1].color.a);
    // At least one covered slide has faded, but not all of them, and the newest is still opaque
    // 0.2 s later.
    Assert.InRange(theGone, 1, theShow.childCount - 3);
  }

  [Fact]
  public void SettingsAreKeptBetweenRuns()
  {
    string theOther = StartWithTwoEntriesAndChooseTheOther();
    Do("choose SettingCanvas/IntervalDropdown 3", "choose SettingCanvas/OrderDropdown 1", "click SettingCanvas/ExtendButton",
      "slide " + itsExtend + "ScaleMinSlider 2", "slide " + itsExtend + "ScaleMaxSlider 3", "slide " + itsExtend + "ProtrusionSlider 1",
      "choose " + itsExtend + "BackdropDropdown 1", "click SettingCanvas/CloseButton", "key c");
    // A value under the key UserPrefs_EntryNme, which none of these tests read from the app, is
    // expected to be gone after the load.
    PlayerPrefs.SetString("UserPrefs_EntryNme", "old");
    Scene.Load(320, 240);
    Do("wait 1", "key .", "click SettingCanvas/ExtendButton");
    Assert.Equal(theOther, Options(itsSetting + "TargetDropdown")[Get<Dropdown>(itsSetting + "TargetDropdown").value]);
    Assert.Equal(3, Get<Dropdown>(itsSetting + "IntervalDropdown").value);
    Assert.Equal(1, Get<Dropdown>(itsSetting + "OrderDropdown").value);
    // Slider 2 reads 76% for the lower scale and slider 3 reads 152% for the upper, while
    // protrusion 1 reads 10%, the same 10% per step as 5 giving 50%.
    Assert.Equal("76%", TextOf(itsExtend + "ScaleMinText"));
    Assert.Equal("152%", TextOf(itsExtend + "ScaleMaxText"));
    Assert.Equal("10%", TextOf(itsExtend + "ProtrusionText"));
    Assert.Equal("Backdrop1", Get<SpriteRenderer>("Backdrop").sprite.name);
    Assert.Equal(1, Get<Dropdown>(itsExtend + "BackdropDropdown").value);
    Assert.False(Active("ClockCanvas/ClockPanel"));
    Assert.Equal("none", PlayerPrefs.GetString("UserPrefs_EntryNme", "none"));
  }
}
