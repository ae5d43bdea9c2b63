/*
 * A settings panel that fills the target folder, interval and order dropdowns from the master
 * controller on its first enable and sends changes back to it. The file selector and extended
 * setting panels are kept mutually exclusive, because each one's open signal closes the other.
 * When the controller reports a negative target index, a placeholder option is added and selected.
 * The original list comes back once the user picks an entry.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SettingManager : MonoBehaviour {
    [SerializeField]
    private SlideShowController itsMasterController = null;
    [SerializeField]
    private Dropdown itsTargetDropdown = null;
    [SerializeField]
    private Dropdown itsIntervalDropdown = null;
    [SerializeField]
    private Dropdown itsOrderDropdown = null;
    [SerializeField]
    private FileSelector itsFileSelector = null;
    [SerializeField]
    private ExtendSetting itsExtendSetting = null;
    /// <summary>
    /// A copy of the real entry names, held only while the placeholder option is present.
    /// </summary>
    private List<String> itsOptionListSave;
    private bool itsReadyFlag;
    private bool itsLostFlag;
    private void Awake() {
        // These are registered in Awake so that both open signals exist before either sub-panel
        // can be opened.
        itsFileSelector.SetDelegate(SelectorOpened);
        itsExtendSetting.SetDelegate(ExtendOpened);
    }
    void OnEnable() {
        // The dropdowns are built only once; later enables leave them as they were.
        if (!itsReadyFlag) {
            List<String> theTargetList = new List<string>();
            List<String> theIntervalList = new List<string>();
            itsTargetDropdown.ClearOptions();
            String[] theNames = itsMasterController.RefEntryName();
            // With no entries, a single message option is shown and the dropdown is disabled.
            if (theNames == null) {
                theTargetList.Add("フォルダが有りません。");
                itsTargetDropdown.AddOptions(theTargetList);
                itsTargetDropdown.interactable = false;
                itsTargetDropdown.SetValueWithoutNotify(0);
            } else {
                int theEntryCount = theNames.Length;
                foreach (String theName in theNames) {
                    theTargetList.Add(theName);
                }
                int theIndex = itsMasterController.RefFileTarget();
                // The placeholder is appended last, so with 3 entries it lands at index 3, which
                // equals theEntryCount.
                if (theIndex < 0) {
                    itsOptionListSave = new List<String>(theTargetList);
                    theTargetList.Add("〈行方不明〉");
                    itsLostFlag = true;
                }
                itsTargetDropdown.AddOptions(theTargetList);
                itsTargetDropdown.SetValueWithoutNotify(itsLostFlag ? theEntryCount : theIndex);
            }
            itsIntervalDropdown.ClearOptions();
            int[] theIntervals = itsMasterController.RefIntervalTable();
            foreach (int theInterval in theIntervals) {
                // Each interval value gets a seconds suffix.
                theIntervalList.Add(theInterval + "秒");
            }
            itsIntervalDropdown.AddOptions(theIntervalList);
            itsIntervalDropdown.SetValueWithoutNotify(itsMasterController.RefIntervalIndex());
            // Option 0 means random order and option 1 means non-random, which matches
            // ChangeOrderDropdown.
            itsOrderDropdown.SetValueWithoutNotify(itsMasterController.RefRandomMode() ? 0 : 1);
            itsReadyFlag = true;
        }
    }
    public void ChangeTargetDropdown(int theIndex) {
        // The placeholder was the last option, so removing it leaves the chosen index pointing at
        // the same entry.
        if (itsLostFlag) {
            itsTargetDropdown.ClearOptions();
            itsTargetDropdown.AddOptions(itsOptionListSave);
            itsOptionListSave = null;
            itsTargetDropdown.SetValueWithoutNotify(theIndex);
            itsLostFlag = false;
        }
        itsMasterController.ChangeTarget(theIndex);
        // A new target can carry different interval and order settings, so both dropdowns are
        // refreshed without firing their change events.
        itsIntervalDropdown.SetValueWithoutNotify(itsMasterController.RefIntervalIndex());
        itsOrderDropdown.SetValueWithoutNotify(itsMasterController.RefRandomMode() ? 0 : 1);
    }
    public void ChangeIntervalDropdown(int theIndex) {
        itsMasterController.ChangeInterval(theIndex);
    }
    public void ChangeOrderDropdown(int theIndex) {
        itsMasterController.ChangeRandomMode(theIndex == 0);
    }
    public void CloseSetting() {
        // The sub-panels are closed first so that neither is still open the next time this panel
        // is shown.
        itsFileSelector.CloseSelector();
        itsExtendSetting.CloseExtend();
        gameObject.SetActive(false);
        itsMasterController.UiClosed();
    }

    private void SelectorOpened() {
        itsExtendSetting.CloseExtend();
    }

    private void ExtendOpened() {
        itsFileSelector.CloseSelector();
    }
}
