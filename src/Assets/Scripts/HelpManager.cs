/*
 * Shows one of four help pages loaded from text assets and disables the button of the page in
 * view; closing hides the object and notifies the master controller.
 */
using UnityEngine;
using UnityEngine.UI;

public class HelpManager : MonoBehaviour {
    [SerializeField]
    Button[] itsPageButton = new Button[4];
    [SerializeField]
    TextAsset[] itsHelpText = new TextAsset[4];
    private string[] itsHelpString = new string[4];
    [SerializeField]
    private SlideShowController itsMasterController = null;
    [SerializeField]
    private Text itsHelpField = null;
    private bool itsReadyFlag;
    void OnEnable() {
        // The texts are copied and page 0 is shown only on the first enable; later enables keep
        // the last page viewed.
        if (!itsReadyFlag) {
            itsHelpString[0] = itsHelpText[0].text;
            itsHelpString[1] = itsHelpText[1].text;
            itsHelpString[2] = itsHelpText[2].text;
            itsHelpString[3] = itsHelpText[3].text;
            MovePage(0);
            itsReadyFlag = true;
        }
    }
    public void CloseHelp() {
        gameObject.SetActive(false);
        itsMasterController.UiClosed();
    }
    /// <summary>
    /// theIndex must be 0 to 3; for example, MovePage(2) leaves only button 2 non-interactable.
    /// </summary>
    public void MovePage(int theIndex) {
        itsHelpField.text = itsHelpString[theIndex];
        itsPageButton[0].interactable = (theIndex != 0);
        itsPageButton[1].interactable = (theIndex != 1);
        itsPageButton[2].interactable = (theIndex != 2);
        itsPageButton[3].interactable = (theIndex != 3);
    }
}
