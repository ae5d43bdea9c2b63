/*
 * Edits the slide scale range and protrusion settings and the backdrop in a panel. Opening copies
 * the current indexes from SlideObjectController into local fields, sliders and labels. Slider
 * callbacks change only those fields and their percent labels. Closing writes the fields back, and
 * disabling the component closes and commits as well. The backdrop dropdown applies at once
 * through BackdropManager and then refreshes the clock colors.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class ExtendSetting : MonoBehaviour
{
  [SerializeField] GameObject itsExtendPanel;
  [SerializeField] Slider itsScaleRangeMinSlider;
  [SerializeField] Slider itsScaleRangeMaxSlider;
  [SerializeField] Slider itsProtrusionSlider;
  [SerializeField] Text itsScaleRangeMinText;
  [SerializeField] Text itsScaleRangeMaxText;
  [SerializeField] Text itsProtrusionText;

  // 背景
  [SerializeField] BackdropManager itsBackdropManager;
  [SerializeField] Dropdown itsBackdropDropdown;

  // 時計
  [SerializeField] ClockDisplay itsClockDisplay;

  int itsScaleRangeMinIndex;
  int itsScaleRangeMaxIndex;
  int itsProtrusionIndex;
  /// <summary>
  /// Guards both directions, so repeated open or close calls do nothing.
  /// </summary>
  bool itsOpenFlag;
  Action itsOpenSignal;

  private void OnDisable()
  {
    // 無効化されたら閉じる
    CloseExtend();
  }

  public void OpenExtend()
  {
    if (!itsOpenFlag)
    {
      itsScaleRangeMinIndex = SlideObjectController.RefScaleRangeMinIndex();
      // SetValueWithoutNotify moves each slider without firing its Change...Slider callback.
      itsScaleRangeMinSlider.SetValueWithoutNotify(itsScaleRangeMinIndex);
      itsScaleRangeMinText.text = ToPercent(SlideObjectController.RefScaleRangeMinTable(itsScaleRangeMinIndex));

      itsScaleRangeMaxIndex = SlideObjectController.RefScaleRangeMaxIndex();
      itsScaleRangeMaxSlider.SetValueWithoutNotify(itsScaleRangeMaxIndex);
      itsScaleRangeMaxText.text = ToPercent(SlideObjectController.RefScaleRangeMaxTable(itsScaleRangeMaxIndex));

      itsProtrusionIndex = SlideObjectController.RefProtrusionIndex();
      itsProtrusionSlider.SetValueWithoutNotify(itsProtrusionIndex);
      itsProtrusionText.text = ToPercent(SlideObjectController.RefProtrusionTable(itsProtrusionIndex));

      itsBackdropDropdown.SetValueWithoutNotify(itsBackdropManager.RefCurrentIndex());

      itsExtendPanel.SetActive(true);
      itsOpenFlag = true;

      // The delegate given to SetDelegate runs after the panel is shown, once per actual open.
      itsOpenSignal();
    }
  }

  public void CloseExtend()
  {
    if (itsOpenFlag)
    {
      // Indexes are committed only here, so edits made while the panel is open take effect on
      // close.
      SlideObjectController.SetScaleRangeMax(itsScaleRangeMaxIndex);
      SlideObjectController.SetScaleRangeMin(itsScaleRangeMinIndex);
      SlideObjectController.SetProtrusion(itsProtrusionIndex);
      itsExtendPanel.SetActive(false);
      itsOpenFlag = false;
    }
  }

  public void ChangeScaleRangeMinSlider(float theValue)
  {
    // Slider values are rounded to the nearest whole index; for example, 2.6 becomes 3.
    itsScaleRangeMinIndex = Mathf.RoundToInt(theValue);
    itsScaleRangeMinText.text = ToPercent(SlideObjectController.RefScaleRangeMinTable(itsScaleRangeMinIndex));
  }
  public void ChangeScaleRangeMaxSlider(float theValue)
  {
    itsScaleRangeMaxIndex = Mathf.RoundToInt(theValue);
    itsScaleRangeMaxText.text = ToPercent(SlideObjectController.RefScaleRangeMaxTable(itsScaleRangeMaxIndex));
  }
  public void ChangeProtrusionSlider(float theValue)
  {
    itsProtrusionIndex = Mathf.RoundToInt(theValue);
    itsProtrusionText.text = ToPercent(SlideObjectController.RefProtrusionTable(itsProtrusionIndex));
  }

  string ToPercent(float theValue)
  {
    // Scales a fraction to a rounded percentage; for example, 0.75 gives "75%" and 1.2 gives
    // "120%".
    return Mathf.RoundToInt(theValue * 100).ToString() + "%";
  }

  // 代替画像
  public void ChangeBackdropDropdown(int theIndex)
  {
    itsBackdropManager.ChangeAlterSprite(theIndex);
    // Clock colors are indexed by the backdrop index, so they are refreshed after the sprite
    // changes.
    itsClockDisplay.SetBackdrop();
  }

  // 開いたときに呼ぶデリゲートを設定する
  public void SetDelegate(Action theOpenSignal)
  {
    itsOpenSignal = theOpenSignal;
  }
}
