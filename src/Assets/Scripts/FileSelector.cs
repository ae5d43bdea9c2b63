/*
 * Lets the user browse the local directory tree, starting at the personal folder, and register a
 * chosen directory with the slide file access component. OpenSelector shows the panel and fires
 * the open signal set through SetDelegate. ShowDirectory rebuilds the listing for the current path
 * by reusing a pool of line objects, and it creates new lines from the template only when the pool
 * is too small. Each line's buttons call back into LineSelected and LineOpened through static
 * delegates registered in Awake. The callback passes the row index, which maps into
 * itsSubDirectoryPath.
 */
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class FileSelector : MonoBehaviour {
    [SerializeField]
    SlideFileAccess itsSlideFileAccess = null;
    [SerializeField]
    private GameObject itsSelectorPanel = null;
    [SerializeField]
    private Text itsCurrentDirText = null;
    [SerializeField]
    private GameObject itsScrollContent = null;
    [SerializeField]
    private GameObject itsScrollTemplate = null;
    [SerializeField]
    private Button itsParentButton = null;
    [SerializeField]
    private Text itsInfoText = null;
    private String itsHomePath;
    private String itsRootPath;
    private String itsCurrentPath;
    /// <summary>
    /// Full paths of the listed subfolders by row index; entries past the current row count are
    /// left over from earlier listings, and their lines are hidden.
    /// </summary>
    private List<String> itsSubDirectoryPath;
    /// <summary>
    /// Pool of row components that grows but never shrinks; the line at index i is always set up
    /// with id i.
    /// </summary>
    private List<SelectorLineManager> itsSelectorLines;
    private bool itsOpenFlag;
    private Action itsOpenSignal;
    void Awake() {
        itsHomePath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
        DirectoryInfo theInfo = new DirectoryInfo(itsHomePath);
        itsRootPath = theInfo.Root.FullName;
        itsSubDirectoryPath = new List<String>();
        itsSelectorLines = new List<SelectorLineManager>();
        // The delegates are static, so every SelectorLineManager reports to the FileSelector that
        // registered last.
        SelectorLineManager.SetupClass(LineSelected, LineOpened);
    }
    /// <summary>
    /// Resetting the open flag here lets the next OpenSelector start again at the home path.
    /// </summary>
    void OnDisable() {
        CloseSelector();
    }
    /// <summary>
    /// A call while the panel is already open is ignored; the open signal is invoked without a null
    /// check, so SetDelegate must have been called first.
    /// </summary>
    public void OpenSelector() {
        if (!itsOpenFlag) {
            itsCurrentPath = itsHomePath;
            itsSelectorPanel.SetActive(true);
            ShowDirectory();
            itsInfoText.text = "追加するフォルダを選択して下さい。（詳細は別に添付した書類を参照）";
            itsOpenFlag = true;
            itsOpenSignal();
        }
    }
    public void CloseSelector() {
        if (itsOpenFlag) {
            itsSelectorPanel.SetActive(false);
            itsOpenFlag = false;
        }
    }
    void ShowDirectory() {
        string[] theDirectories;
        int theCount = 0;
        int theSubCount = 0;
        // Every pooled line is hidden first, and only the rows filled below are shown again by
        // SetLine.
        foreach (SelectorLineManager theLine in itsSelectorLines) {
            theLine.ResetLine();
        }
        RectTransform theContentRect = itsScrollContent.GetComponent<RectTransform>();
        // The 240 default height stays when the folder is unreadable, empty, or holds only hidden
        // or system subfolders.
        theContentRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 240f);
        itsCurrentDirText.text = itsCurrentPath;
        // At a root, GetDirectoryName returns null, so the parent button is disabled.
        itsParentButton.interactable = Path.GetDirectoryName(itsCurrentPath) != null;
        // A directory that cannot be read, for example because access is denied, is treated as
        // having no subfolders.
        try {
            theDirectories = Directory.GetDirectories(itsCurrentPath);
        } catch (Exception) {
            theDirectories = null;
        }
        if (theDirectories != null) {
            theCount = theDirectories.Length;
            if (theCount == 0) {
                theDirectories = null;
            }
        }
        if (theDirectories != null) {
            String[] theSubDirectoryPaths = new String[theCount];
            bool[] theSubDirectoryFlags = new bool[theCount];
            // Hidden and system folders are skipped, so theSubCount can be smaller than theCount
            // and the arrays are packed from index 0.
            for (int i = 0; i < theCount; i++) {
                DirectoryInfo theInfo;
                try {
                    theInfo = new DirectoryInfo(theDirectories[i]);
                    FileAttributes theAttribute = theInfo.Attributes;
                    if ((theAttribute & FileAttributes.System) == 0 && (theAttribute & FileAttributes.Hidden) == 0) {
                        theSubDirectoryPaths[theSubCount] = theDirectories[i].Normalize();
                        String[] theSubDirectories;
                        // This probes one level deeper only to decide whether the row's open
                        // button is enabled.
                        try {
                            theSubDirectories = Directory.GetDirectories(theDirectories[i]);
                        } catch (Exception) {
                            theSubDirectories = null;
                        }
                        if (theSubDirectories != null) {
                            theSubDirectoryFlags[theSubCount] = (0 < theSubDirectories.Length);
                        } else {
                            theSubDirectoryFlags[theSubCount] = false;
                        }
                        theSubCount++;
                    }
                    continue;
                } catch (Exception) {
                    continue;
                }
            }
            if (0 < theSubCount) {
                for (int i = 0; i < theSubCount; i++) {
                    // The path list is grown or overwritten so that index i always matches row i.
                    if (itsSubDirectoryPath.Count <= i) {
                        itsSubDirectoryPath.Add(theSubDirectoryPaths[i]);
                    } else {
                        itsSubDirectoryPath[i] = theSubDirectoryPaths[i];
                    }
                    // New lines are placed 30 units apart going down; for example, row 3 sits at y
                    // -90.
                    if (itsSelectorLines.Count <= i) {
                        GameObject theNewLine = GameObject.Instantiate(itsScrollTemplate, itsScrollContent.transform);
                        theNewLine.name = "Line_" + i.ToString("D4");
                        theNewLine.transform.localPosition = new Vector3(15f, -30f * i, 0f);
                        theNewLine.GetComponent<SelectorLineManager>().Setup(i);
                        itsSelectorLines.Add(theNewLine.GetComponent<SelectorLineManager>());
                    }
                    itsSelectorLines[i].SetLine(Path.GetFileName(theSubDirectoryPaths[i]).Normalize(), theSubDirectoryFlags[i]);
                }
                // The content height follows the row count, so 12 folders give 360, and 7 folders
                // give 210, which is below the 240 default.
                theContentRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, theSubCount * 30f);
            }
        }
    }
    /// <summary>
    /// A null or empty parent is refused, so at a root the current path stays the same.
    /// </summary>
    public void GoParent() {
        String theParentPath = Path.GetDirectoryName(itsCurrentPath);
        if (theParentPath != null && 0 < theParentPath.Length) {
            itsCurrentPath = theParentPath;
            ShowDirectory();
        }
    }
    /// <summary>
    /// Adds the row's folder through AddExternalPath and shows one of three status messages: one
    /// for result 1, one for result 2, and one for any other result.
    /// </summary>
    void LineSelected(int theIndex) {
        switch (itsSlideFileAccess.AddExternalPath(itsSubDirectoryPath[theIndex])) {
            case 1:
                itsInfoText.text = "フォルダは既に存在します。";
                break;
            case 2:
                itsInfoText.text = "フォルダを追加しました。アプリケーションを再起動して下さい。";
                break;
            default:
                itsInfoText.text = "フォルダを追加出来ませんでした。";
                break;
        }
    }
    /// <summary>
    /// Moves into the clicked row's folder and lists it.
    /// </summary>
    void LineOpened(int theIndex) {
        itsCurrentPath = itsSubDirectoryPath[theIndex];
        ShowDirectory();
    }
    public void SetDelegate(Action theOpenSignal) {
        itsOpenSignal = theOpenSignal;
    }
}
