/*
 * Builds a list of slide sources on Awake: the subfolders of a master folder inside the user's
 * Pictures folder, plus outside folders named by small link text files in it. RefEntryName exposes
 * their display names. SelectTarget(index) scans the chosen entry's tree for images, sorts them
 * and keeps the Config.txt key. GetSlide(index) then turns one of those images into a Sprite.
 * AddExternalPath writes a new link file into the master folder. itsMasterDirectoryStatus is set
 * once in Awake and gates RefEntryName and AddExternalPath, and InfoManager is told the slide
 * count, scan time and current file name.
 */
using System;
using System.IO;
using UnityEngine;

public class SlideFileAccess : MonoBehaviour {
    /// <summary>
    /// Receives the slide count and scan time from SelectTarget and the shown file name from
    /// GetSlide.
    /// </summary>
    [SerializeField] private InfoManager itsInfoManager;
    private string itsMasterPath;
    /// <summary>
    /// Value 2 is set only when at least one entry was found, and only then are itsEntryPath and
    /// itsEntryName filled.
    /// </summary>
    private int itsMasterDirectoryStatus; //0:作れない, 1:空, 2:良い
    /// <summary>
    /// Parallel arrays of length itsEntryCount, subfolders first and link targets after them.
    /// </summary>
    private string[] itsEntryPath;
    private string[] itsEntryName;
    private int itsEntryCount;
    private string itsTargetPath;
    /// <summary>
    /// Sorted image paths of the current target, valid for indices below itsSlideCount.
    /// </summary>
    private string[] itsSlidePath;
    /// <summary>
    /// Holds the first line of Config.txt when it is exactly two characters. Otherwise it holds "="
    /// (wrong length), "?" (read failed), or "-" (no file or no images). It stays null until
    /// SelectTarget runs.
    /// </summary>
    private string itsConfigKey;
    private int itsSlideCount;
    private int itsTargetIndex = -1;
    private readonly Vector2 itsSpritePivot = new Vector2(0.5f, 0.5f);

    private void Awake() {
        // Sized 8 and regrown to the file count when there are more files, so one link per file
        // always fits.
        var theLinkPaths = new string[8];
        var theLinkNames = new string[8];
        int theDirsCount = 0;
        int theFilesCount = 0;
        int theLinksCount = 0;

        itsMasterPath = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
        itsMasterPath = Path.Combine(itsMasterPath, "貼り雑ぜ用");
        if (Directory.Exists(itsMasterPath)) {
            //システムにセキュアな領域にマスターフォルダがある場合
            //OSによってはセキュア領域でもFileInfoで参照出来ない為、
            //SerializableなLengthを使わない

            string[] theDirs;
            string[] theFiles;
            bool theStatus = false;

            try {
                // A failed listing becomes null, so it counts as zero entries instead of aborting
                // Awake.
                theDirs = Directory.GetDirectories(itsMasterPath);
            }
            catch (Exception) {
                theDirs = null;
            }
            if (theDirs != null) {
                // The folder counts as readable when either listing succeeds.
                theStatus = true;
                theDirsCount = theDirs.Length;
            }


            try {
                theFiles = Directory.GetFiles(itsMasterPath);
            }
            catch (Exception) {
                theFiles = null;
            }
            if (theFiles != null) {
                theStatus = true;
                theFilesCount = theFiles.Length;
                if (8 < theFilesCount) {
                    theLinkPaths = new string[theFilesCount];
                    theLinkNames = new string[theFilesCount];
                }
                if (0 < theFilesCount) {
                    theLinksCount = 0;
                    int j;
                    for (j = 0; j < theFilesCount; j++) {
                        if (Path.GetExtension(theFiles[j]) == ".txt") {
                            try {
                                // Only text files under 4096 bytes are read as links.
                                if (new FileInfo(theFiles[j]).Length < 4096) {
                                    string[] theInput = File.ReadAllLines(theFiles[j]);
                                    int theLen = theInput.Length;
                                    // Link format is a first line "ExternalLink", a second line
                                    // naming an existing directory, and an optional third line
                                    // used as the display name.
                                    if ((2 <= theLen) && (theInput[0] == "ExternalLink")
                                        && Directory.Exists(theInput[1])) {
                                        theLinkPaths[theLinksCount] = theInput[1];
                                        theLinkNames[theLinksCount] = (3 <= theLen) ? theInput[2] : "";
                                        theLinksCount++;
                                    }
                                }
                            }
                            catch (Exception) {
                                // An unreadable link file is skipped. Only the editor logs it.
                                if (Application.isEditor) {
                                    print("Exception " + theFiles[j]);
                                }
                            }
                        }
                    }
                }
            }
            if (theStatus) {
                // Example: 3 subfolders and 2 valid links give 5 entries, with the links at
                // indices 3 and 4.
                itsEntryCount = theDirsCount + theLinksCount;
                if (0 < itsEntryCount) {
                    itsMasterDirectoryStatus = 2;
                    itsEntryPath = new string[itsEntryCount];
                    itsEntryName = new string[itsEntryCount];
                    if (0 < theDirsCount) {
                        //「進入禁止マーク」は、つけない
                        int j;
                        for (j = 0; j < theDirsCount; j++) {
                            itsEntryPath[j] = theDirs[j];
                            // The name is taken with GetFileNameWithoutExtension, so a folder
                            // called "a.b" is listed as "a". Normalize applies Unicode form C.
                            itsEntryName[j] = Path.GetFileNameWithoutExtension(itsEntryPath[j]).Normalize();
                        }
                    }
                    if (0 < theLinksCount) {
                        int j; int k;
                        for (j = 0; j < theLinksCount; j++) {
                            k = j + theDirsCount;
                            itsEntryPath[k] = theLinkPaths[j];
                            if (0 < theLinkNames[j].Length) {
                                // Links get a "> " prefix so they stand apart from subfolders in
                                // the list.
                                itsEntryName[k] = "> " + theLinkNames[j];
                            }
                            else {
                                itsEntryName[k] = "> " + Path.GetFileNameWithoutExtension(itsEntryPath[k]).Normalize();
                            }
                        }
                    }

                }
                else {
                    itsMasterDirectoryStatus = 1;
                    AlertManager.ShowAlert("「貼り雑ぜ用」フォルダが空です。");
                }
            }
            else {
                // Both listings failed. Status 1 is kept, as for an empty folder, but with a
                // different alert.
                itsMasterDirectoryStatus = 1;
                AlertManager.ShowAlert("「貼り雑ぜ用」フォルダを読めません。");
            }
        }
        else {
            // No master folder exists, so one is created. Status 1 means it was created and status
            // 0 means creation failed, which later blocks AddExternalPath.
            itsEntryPath = null;
            itsMasterDirectoryStatus = 1;
            try {
                Directory.CreateDirectory(itsMasterPath);
            }
            catch (Exception) {
                itsMasterDirectoryStatus = 0;
            }
            AlertManager.ShowAlert(itsMasterDirectoryStatus == 0 ?
                "「貼り雑ぜ用」フォルダを作れません。" : "「貼り雑ぜ用」フォルダを作りました。");
        }
    }

    /// <summary>
    /// Returns the internal array itself, or null unless at least one entry exists.
    /// </summary>
    public string[] RefEntryName() {
        if (itsMasterDirectoryStatus == 2) {
            return itsEntryName;
        }
        return null;
    }

    /// <summary>
    /// Returns the number of slides and stores the paths for GetSlide. The list from
    /// SelectTargetSub always ends with the config key, so 5 images give a count of 6. The key is
    /// then popped, leaving 5 slides. A count of 1 means the list holds only the key and no images.
    /// </summary>
    public int SelectTarget(int theSelectIndex) {
        float theCheckTime = Time.realtimeSinceStartup;

        // Reset first so an out-of-range index leaves 0 slides.
        itsSlideCount = 0;
        if ((0 <= theSelectIndex) && (theSelectIndex < itsEntryCount)) {
            System.Collections.Generic.List<string> theFilesList = new System.Collections.Generic.List<string>();
            itsTargetIndex = theSelectIndex;
            itsTargetPath = itsEntryPath[itsTargetIndex];
            // Depth 0 makes the scan read Config.txt and append its key last.
            SelectTargetSub(itsTargetPath, theFilesList, 0);
            itsSlideCount = theFilesList.Count;
            // 0個の場合0-1= -1 で色々問題がある 2017 11 7 
            if (1 < itsSlideCount) {
                itsSlideCount--;
                itsConfigKey = theFilesList[itsSlideCount];
                theFilesList.RemoveAt(itsSlideCount);
                // Sorts the full paths with the default string comparer, so files in subfolders
                // are ordered by their whole path.
                theFilesList.Sort();
                itsSlidePath = new string[itsSlideCount];
                theFilesList.CopyTo(itsSlidePath, 0);
            }
            else {
                //枚数が1枚以下
                itsSlideCount = 0;
                // itsSlidePath keeps its old contents here, but itsSlideCount of 0 makes GetSlide
                // reject every index.
                itsConfigKey = "-";
            }
        }
        else {
            itsSlideCount = 0;
            itsConfigKey = "-";
        }
        // Elapsed time is in seconds of real time.
        itsInfoManager.SetSlideCount(itsSlideCount, Time.realtimeSinceStartup - theCheckTime);

        return itsSlideCount;
    }

    public string RefConfigKey() {
        return itsConfigKey;
    }

    /// <summary>
    /// Adds every image under theDirectory to theFileSet, recursing into subfolders. At depth 0 it
    /// also appends the config key as the last element.
    /// </summary>
    private void SelectTargetSub(string theDirectory, System.Collections.Generic.List<string> theFileSet, int theDepth) {
        string[] theFiles;
        int theFilesCount;
        string theExt;
        string theConfigKey;
        string[] theDirs;

        //リンクファイルを見ずにフォルダの最深部から掘って行くだけで必要充分
        if (theDepth == 0) {
            string theConfigPath = Path.Combine(theDirectory, "Config.txt");
            if (File.Exists(theConfigPath)) {
                try {
                    // An empty Config.txt makes the [0] index throw, which the catch turns into
                    // "?".
                    theConfigKey = File.ReadAllLines(theConfigPath)[0];
                    if (theConfigKey.Length != 2) {
                        theConfigKey = "=";
                    }
                }
                catch (Exception) {
                    theConfigKey = "?";
                }
            }
            else {
                theConfigKey = "-";
            }
        }
        else {
            theConfigKey = "";
        }

        try {
            theFiles = Directory.GetFiles(theDirectory);
        }
        catch (Exception) {
            theFiles = null;
        }
        if (theFiles != null) {
            theFilesCount = theFiles.Length;
            if (0 < theFilesCount) {
                int j;
                for (j = 0; j < theFilesCount; j++) {
                    theExt = Path.GetExtension(theFiles[j]);
                    // Extension checks are exact, so ".JPG" or ".PNG" files are not collected.
                    if ((theExt == ".jpg") || (theExt == ".jpeg") || (theExt == ".png")) {
                        theFileSet.Add(theFiles[j]);
                    }
                }
            }
        }

        // Folders at depth 9 are still searched for images but not descended, so ten levels are
        // scanned in all.
        if (theDepth < 9) {
            try {
                theDirs = Directory.GetDirectories(theDirectory);
            }
            catch (Exception) {
                theDirs = null;
            }
            if (theDirs != null) {
                int theDirsCount = theDirs.Length;
                if (0 < theDirsCount) {
                    int j;
                    for (j = 0; j < theDirsCount; j++) {
                        SelectTargetSub(theDirs[j], theFileSet, theDepth + 1);
                    }
                }
            }
        }

        //構成鍵は末尾に置く
        if (theDepth == 0) {
            // Appended after the recursion so that SelectTarget finds the key at the end.
            theFileSet.Add(theConfigKey);
        }
    }

    public int RefSlideCount() {
        return itsSlideCount;
    }

    /// <summary>
    /// Returns null for an index out of range, a read failure, or an image under 32 pixels on
    /// either side. In each of these cases the shown name becomes "--".
    /// </summary>
    public Sprite GetSlide(int theIndex) {
        Sprite theSprite = null;

        if ((0 <= theIndex) && (theIndex < itsSlideCount)) {
            byte[] theBytes = null;
            try {
                theBytes = File.ReadAllBytes(itsSlidePath[theIndex]);
            }
            catch (Exception) {
                theBytes = null;
            }
            if (theBytes != null) {
                Texture2D theTexture = new Texture2D(4, 4, TextureFormat.DXT5, false);
                // LoadImage resizes the texture to the decoded image.
                theTexture.LoadImage(theBytes);
                if (theTexture != null) {
                    if ((32 <= theTexture.width) && (32 <= theTexture.height)) {
                        Rect theRect = new Rect(0f, 0f, theTexture.width, theTexture.height);
                        // 100 pixels per unit matches the camera setup, so one image pixel maps to
                        // 0.01 world units.
                        theSprite = Sprite.Create(theTexture, theRect, itsSpritePivot, 100f, 0, SpriteMeshType.FullRect);
                    }
                }
            }
        }

        if (theSprite != null) {
            // The shown name is 1-based: index 0 for "cat.png" shows "1:cat".
            itsInfoManager.SetFileName((theIndex + 1) + ":"
                + Path.GetFileNameWithoutExtension(itsSlidePath[theIndex]).Normalize());
        }
        else {
            itsInfoManager.SetFileName("--");
        }

        return theSprite;
    }

    /// <summary>
    /// Returns 0 on failure, 1 if thePath already matches an entry path exactly, and 2 once a link
    /// file is written. The new entry does not show up in RefEntryName, because the entry list is
    /// built only in Awake.
    /// </summary>
    public int AddExternalPath(string thePath) {
        int theStatus = 0; //0:失敗, 1:登録済み, 2:成功

        // Requires a master folder that existed or was created in Awake.
        if (0 < itsMasterDirectoryStatus) {
            //リンクの重複を確認
            if (itsMasterDirectoryStatus == 2) {
                // Only run at status 2, since itsEntryPath is null otherwise. Subfolder paths
                // count as duplicates too.
                foreach (string theEntryPath in itsEntryPath) {
                    if (thePath == theEntryPath) {
                        theStatus = 1;
                    }
                }
            }

            if (theStatus == 0) {
                //リンクファイル名を作成
                string theFile = Path.Combine(
                    itsMasterPath, Path.GetFileNameWithoutExtension(thePath));
                string theLinkFile = "";
                int j = 1;
                while (theLinkFile == "") {
                    if (1 < j) {
                        theLinkFile = theFile + j.ToString() + ".txt";
                    }
                    else {
                        theLinkFile = theFile + ".txt";
                    }
                    if (File.Exists(theLinkFile)) {
                        theLinkFile = "";
                    }
                    j++;
                }

                //リンクファイルを作成
                if (!File.Exists(theLinkFile)) {
                    // Writes the two-line format that Awake parses. No display-name line is
                    // written, so the folder name is shown.
                    string[] theOutput = { "ExternalLink", thePath };
                    try {
                        File.WriteAllLines(theLinkFile, theOutput);
                        theStatus = 2;
                    }
                    catch (Exception) {
                        theStatus = 0;
                    }
                }
            }
        }

        return theStatus;
    }
}
