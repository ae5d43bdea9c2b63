/*
 * Tests for the rules the jobs rest on: how the first line of Config.txt sets interval and order,
 * which link files and pictures count as entries and files, how selector links are named, what the
 * settings show for a saved entry that no longer exists, and what happens without a master folder.
 * They use the same home, scene commands and helpers as the job tests.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// 仕事が拠って立つ決まり
public class RuleTests : AppTest
{
  [Fact]
  public void ConfigFirstLineChoosesOrderAndInterval()
  {
    (string, string, int, int)[] theCases =
    {
      ("A", "s2", 1, 1), // 順番、10秒
      ("G", "r3", 2, 0), // ランダム、20秒
      ("C", "s", 2, 0),  // 一文字は何も変えない
      ("D", "s0", 2, 1), // 0 は範囲外
      ("B", "x9", 2, 1), // 他の文字は順序を保つ、9 は範囲外
      ("E", "rx", 2, 0), // 数字でない
      ("H", "s12", 2, 0), // 三文字も何も変えない
      ("F", "t5", 4, 1),
    };
    // Each case gets its own entry with one 40x40 picture, and a second Config.txt line "r1" that
    // should have no effect.
    foreach ((string theName, string theKey, _, _) in theCases)
    {
      Picture(Path.Combine(itsMaster, theName, "p.png"), 40, 40);
      File.WriteAllText(Path.Combine(itsMaster, theName, "Config.txt"), theKey + "\nr1\n");
    }
    Scene.Load(320, 240);
    Do("wait 1", "key .");
    // Cases are chosen in array order, and a key that changes nothing leaves the previous entry's
    // values. For example, "x9" after "s0" keeps order 1, and "s12" after "rx" keeps (2, 0), so
    // reordering the array changes the expected values. A digit d gives interval index d−1, as in
    // s2 to 1 and t5 to 4.
    foreach ((string theName, string theKey, int theInterval, int theOrder) in theCases)
    {
      ChooseEntry(theName);
      Assert.Equal((theKey, theInterval, theOrder), (theKey, Get<Dropdown>("SettingCanvas/IntervalDropdown").value, Get<Dropdown>("SettingCanvas/OrderDropdown").value));
    }
    // The saved interval 4 comes from "t5", the last entry chosen.
    Assert.Equal(4, PlayerPrefs.GetInt("UserPrefs_IntervalIndex", 0));
  }

  [Fact]
  public void EntriesTakeOnlyLinksToFoldersAndPictures()
  {
    string theFar = Path.Combine(itsDocuments, "Far");
    string theFar2 = Path.Combine(itsDocuments, "Far2");
    Directory.CreateDirectory(theFar);
    Directory.CreateDirectory(theFar2);
    Directory.CreateDirectory(itsMaster);
    // A named link is listed by its third line and a two-line link by its folder name. A link to a
    // missing folder, a file whose first line isn't "ExternalLink", and the link with a
    // 4096-character fourth line are all left out.
    File.WriteAllLines(Path.Combine(itsMaster, "named.txt"), new[] { "ExternalLink", theFar, "遠く" });
    File.WriteAllLines(Path.Combine(itsMaster, "plain.txt"), new[] { "ExternalLink", theFar2 });
    File.WriteAllLines(Path.Combine(itsMaster, "gone.txt"), new[] { "ExternalLink", Path.Combine(itsDocuments, "Gone") });
    File.WriteAllLines(Path.Combine(itsMaster, "note.txt"), new[] { "Shopping", theFar });
    File.WriteAllLines(Path.Combine(itsMaster, "big.txt"), new[] { "ExternalLink", theFar, "大", new string('x', 4096) });
    string theDeep = Path.Combine(itsMaster, "Deep");
    Picture(Path.Combine(theDeep, "good.png"), 64, 48);
    // The Deep folder holds a 20x20 picture, a .jpg that is only text, and a .gif with only a
    // header. It also holds pictures nine and ten folders down.
    Picture(Path.Combine(theDeep, "tiny.png"), 20, 20);
    File.WriteAllText(Path.Combine(theDeep, "bad.jpg"), "no picture");
    File.WriteAllText(Path.Combine(theDeep, "note.gif"), "GIF89a");
    string theNine = Path.Combine(theDeep, "1", "2", "3", "4", "5", "6", "7", "8", "9");
    Picture(Path.Combine(theNine, "nine.png"), 50, 50);
    Picture(Path.Combine(theNine, "10", "ten.png"), 60, 60);
    // The .bmp file holds JPEG data, yet the None entry is still listed.
    Picture(Path.Combine(itsMaster, "None", "none.bmp"), 64, 48);
    Scene.Load(320, 240);
    Do("wait 1", "key .");
    List<string> theEntries = Options("SettingCanvas/TargetDropdown");
    Assert.Equal(new[] { "Deep", "None" }, new SortedSet<string>(theEntries.GetRange(0, 2)));
    Assert.Equal(new[] { "> Far2", "> 遠く" }, new SortedSet<string>(theEntries.GetRange(2, theEntries.Count - 2)));

    ChooseEntry("Deep");
    Do("choose SettingCanvas/OrderDropdown 1", "click SettingCanvas/CloseButton", "key i", "key backspace", "wait 3");
    // Four files are counted, but only 64x48, 50x50 and a slide named Absent are shown, so the
    // 60x60 picture ten folders down never appears.
    Assert.StartsWith("4 files / ", TextOf("InfoCanvas/InfoPanel/InfoText"));
    Assert.Equal(new HashSet<string> { "64x48", "50x50", "Absent" }, Shown());

    Do("key .");
    ChooseEntry("None");
    Do("click SettingCanvas/CloseButton", "key backspace", "wait 3");
    // With no usable picture the info line reads "No files  (0)", with two spaces, and only Absent
    // is shown.
    Assert.Equal("No files  (0)", TextOf("InfoCanvas/InfoPanel/InfoText"));
    Assert.Equal(new HashSet<string> { "Absent" }, Shown());
  }

  [Fact]
  public void SelectorLinesAddTheirOwnFoldersOnceAndNumberTakenNames()
  {
    Picture(Path.Combine(itsMaster, "Alpha", "a.png"), 64, 48);
    // Both Documents/One and Documents/Two hold a folder named Trip.
    foreach (string theFolder in new[] { "One", "Two" }) Directory.CreateDirectory(Path.Combine(itsDocuments, theFolder, "Trip"));
    Scene.Load(320, 240);
    Do("wait 1", "key .", "click SettingCanvas/SelectorButton");
    foreach (string theFolder in new[] { "One", "Two" })
    {
      Do("click " + Lines()[theFolder] + "/SelectButton");
      // Selecting a row writes a link named after the folder, with the folder's path as its second
      // line.
      Assert.Equal(Path.Combine(itsDocuments, theFolder), File.ReadAllLines(Path.Combine(itsMaster, theFolder + ".txt"))[1]);
      Do("click " + Lines()[theFolder] + "/OpenButton");
      Do("click " + Lines()["Trip"] + "/SelectButton", "click " + itsSelector + "ParentButton");
    }
    Assert.Equal(Path.Combine(itsDocuments, "One", "Trip"), File.ReadAllLines(Path.Combine(itsMaster, "Trip.txt"))[1]);
    // The second Trip takes the name Trip2, because Trip.txt already exists.
    Assert.Equal(Path.Combine(itsDocuments, "Two", "Trip"), File.ReadAllLines(Path.Combine(itsMaster, "Trip2.txt"))[1]);

    // After the loop the selector is back at Documents, so Parent moves to the home folder, where
    // Pictures is listed.
    Do("click " + itsSelector + "ParentButton");
    Do("click " + Lines()["Pictures"] + "/OpenButton");
    Do("click " + Lines()["貼り雑ぜ用"] + "/OpenButton");
    Do("click " + Lines()["Alpha"] + "/SelectButton");
    // Selecting a folder inside the master folder gives a message and writes no link file.
    Assert.Equal("フォルダは既に存在します。", TextOf(itsSelector + "InfoText"));
    Assert.False(File.Exists(Path.Combine(itsMaster, "Alpha.txt")));
  }

  [Fact]
  public void SettingsShowALostEntryUntilAnotherIsChosen()
  {
    Picture(Path.Combine(itsMaster, "Alpha", "a.png"), 64, 48);
    Picture(Path.Combine(itsMaster, "Beta", "b.png"), 80, 40);
    Scene.Load(320, 240);
    // The setting is changed between the two loads, so only the second load sees the entry name
    // "Gone".
    PlayerPrefs.SetString("UserPrefs_EntryName", "Gone");
    Scene.Load(320, 240);
    Do("wait 3", "key .");
    Assert.Equal(new[] { "Absent" }, Shown());
    Assert.Equal(3, Options("SettingCanvas/TargetDropdown").Count);
    // The lost entry is added as a third option, 〈行方不明〉, and is selected, while the show displays
    // only Absent.
    Assert.Equal(2, Get<Dropdown>("SettingCanvas/TargetDropdown").value);
    Assert.Equal("〈行方不明〉", Options("SettingCanvas/TargetDropdown")[2]);
    ChooseEntry("Beta");
    // Once another entry is chosen, the lost option is removed and the choice is saved.
    Assert.Equal(new[] { "Alpha", "Beta" }, new SortedSet<string>(Options("SettingCanvas/TargetDropdown")));
    Assert.Equal("Beta", Options("SettingCanvas/TargetDropdown")[Get<Dropdown>("SettingCanvas/TargetDropdown").value]);
    Assert.Equal("Beta", PlayerPrefs.GetString("UserPrefs_EntryName", ""));
  }

  [Fact]
  public void MissingOrEmptyMasterFolderLeavesNoEntries()
  {
    // No picture is written, so the master folder doesn't exist until this load creates it and
    // says so.
    Scene.Load(320, 240);
    Do("wait 1", "key .");
    Assert.True(Directory.Exists(itsMaster));
    Assert.Equal("「貼り雑ぜ用」フォルダを作りました。", TextOf("AlertCanvas/AlertPanel/AlertText"));
    Assert.Equal(new[] { "フォルダが有りません。" }, Options("SettingCanvas/TargetDropdown"));
    // The dropdown holds only the placeholder option and can't be changed.
    Assert.False(Get<Dropdown>("SettingCanvas/TargetDropdown").interactable);
    Scene.Load(320, 240);
    Do("wait 1");
    // A second load finds the folder empty and shows a different alert.
    Assert.Equal("「貼り雑ぜ用」フォルダが空です。", TextOf("AlertCanvas/AlertPanel/AlertText"));
  }
}
