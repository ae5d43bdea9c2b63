/*
 * Shows an alert text in a child panel of the registered AlertManager; the text is kept in a
 * static field, so an alert posted before any instance wakes is applied in Awake.
 */
using UnityEngine;
using UnityEngine.UI;

public class AlertManager : MonoBehaviour
{
  static AlertManager itsInstance;
  static string itsAlertString;

  private void Awake()
  {
    itsInstance = this;
    if (itsAlertString != null) itsInstance.SetAlertString();
  }

  public static void ShowAlert(string theAlertString)
  {
    itsAlertString = theAlertString;
    itsInstance?.SetAlertString();
  }

  void SetAlertString()
  {
    Transform theTransform = transform;
    Transform theChild = theTransform.Find("AlertPanel");
    theTransform = theChild.Find("AlertText");
    theTransform.GetComponent<Text>().text = itsAlertString;
    theChild.gameObject.SetActive(true);
  }
}
