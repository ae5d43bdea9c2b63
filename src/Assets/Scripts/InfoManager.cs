using UnityEngine;
using UnityEngine.UI;

public class InfoManager : MonoBehaviour {
    [SerializeField]
    private Text itsTextField = null;
    [SerializeField]
    private GameObject itsPanel = null;
    [SerializeField]
    private GameObject itsMessage = null;
    private string itsSlideInfo = "?";
    private string itsFileName = "?";
    private int itsFileCounter;
    private Transform itsPanelTransform;
    private Vector3 itsPosition;
    private float itsPanelPosY;
    private float itsMessagePosY;
    private bool itsActiveFlag;
    /// <summary>
    /// Starts true because the panel starts at its own height, so the first visible frame with the
    /// message hidden moves it.
    /// </summary>
    private bool itsMessageFlag = true;
    void Start() {
        itsPanelTransform = itsPanel.transform;
        itsPosition = itsPanelTransform.localPosition;
        itsPanelPosY = itsPosition.y;
        itsMessagePosY = itsMessage.transform.localPosition.y;
    }
    void Update() {
        if (Input.GetKeyDown("i")) {
            if (itsActiveFlag) {
                itsActiveFlag = false;
            } else {
                itsActiveFlag = true;
                SetInfoText();
            }
            itsPanel.SetActive(itsActiveFlag);
        }
        if (itsActiveFlag) {
            if (itsMessage.activeInHierarchy) {
                // The flag records which height is applied, so localPosition is written only when
                // the state changes.
                if (!itsMessageFlag) {
                    itsPosition.y = itsPanelPosY;
                    itsPanelTransform.localPosition = itsPosition;
                    itsMessageFlag = true;
                }
            } else if (itsMessageFlag) {
                itsPosition.y = itsMessagePosY;
                itsPanelTransform.localPosition = itsPosition;
                itsMessageFlag = false;
            }
        }
    }
    void SetInfoText() {
        // An example result is "42 files / 350ms > photo.jpg (3)".
        itsTextField.text = itsSlideInfo + itsFileName + " (" + itsFileCounter + ")";
    }
    public void SetSlideCount(int theSlideCount, float theLoadTime) {
        if (0 < theSlideCount) {
            // The load time in seconds becomes whole milliseconds, so 0.3456 gives 346ms.
            itsSlideInfo = theSlideCount + " files / " + Mathf.RoundToInt(theLoadTime * 1000.0f) + "ms > ";
        } else {
            // With no slides the file name is cleared, which leaves "No files  (0)".
            itsSlideInfo = "No files ";
            itsFileName = "";
        }
        // The counter restarts on every new count, so it counts names reported since the last
        // load.
        itsFileCounter = 0;
        if (itsActiveFlag) {
            SetInfoText();
        }
    }
    public void SetFileName(string theValue) {
        itsFileName = theValue;
        itsFileCounter++;
        if (itsActiveFlag) {
            SetInfoText();
        }
    }
    public void QuitApp() {
        if (itsActiveFlag) {
            itsActiveFlag = false;
            itsPanel.SetActive(false);
        }
    }
}
