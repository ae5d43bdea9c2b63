/*
 * One row of the directory selector: it shows a folder name, enables its open button only when the
 * folder has subfolders, and reports clicks by row id through two static callbacks. SetupClass
 * must run before any click, and Setup gives the row the index its owner uses to look up the path.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class SelectorLineManager : MonoBehaviour {
    [SerializeField]
    private Button itsSelectButton= null;
    [SerializeField]
    private Button itsOpenButton = null;
    [SerializeField]
    private Text itsSubDirectryName = null;
    private int itsId;
    /// <summary>
    /// These are shared by all rows, and invoking them before SetupClass throws.
    /// </summary>
    private static Action<int> itsSelectDelegate;
    private static Action<int> itsOpenDelegate;

    public void SelectDirectory() {
        itsSelectDelegate(itsId);
    }

    public void OpenDirectory() {
        itsOpenDelegate(itsId);
    }
    public void SetLine(string theName, bool theSubDirectoryFlag) {
        itsSubDirectryName.text = theName;
        itsOpenButton.interactable = theSubDirectoryFlag;
        gameObject.SetActive(true);
    }
    /// <summary>
    /// A hidden row stays in the owner's pool and is shown again by SetLine.
    /// </summary>
    public void ResetLine() {
        gameObject.SetActive(false);
    }
    public void Setup(int theId) {
        itsId = theId;
    }
    public static void SetupClass(Action<int> theSelectDelegate, Action<int> theOpenDelegate) {
        itsSelectDelegate = theSelectDelegate;
        itsOpenDelegate = theOpenDelegate;
    }
}
