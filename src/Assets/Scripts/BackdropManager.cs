/*
 * Fits this object's SpriteRenderer to the screen and swaps its sprite among serialized backdrop
 * sprites, saving the chosen index in PlayerPrefs for the next run.
 */
using UnityEngine;

public class BackdropManager : MonoBehaviour
{
  [SerializeField] Sprite[] itsAlterSprite;
  int itsBackdropIndex;
  readonly string itsPrefsKey = "UserPrefs_BackdropIndex";

  void Start()
  {
    // アルターサイズを調整しておいてくれ
    float theSizeX = Mathf.Ceil(Screen.width / 64f);
    // One unit per 64 pixels, rounded up, so a 1920x1080 screen gives a size of 30x17.
    float theSizeY = Mathf.Ceil(Screen.height / 64f);
    GetComponent<SpriteRenderer>().size = new Vector2(theSizeX, theSizeY);

    // バックドロップセット
    ChangeAlterSprite(PlayerPrefs.GetInt(itsPrefsKey, 0));
  }

  public void ChangeAlterSprite(int theIndex)
  {
    // Repeated or out-of-range indexes are ignored and not saved.
    if ((theIndex != itsBackdropIndex) &&
      (0 <= theIndex) && (theIndex < itsAlterSprite.Length))
    {
      itsBackdropIndex = theIndex;
      GetComponent<SpriteRenderer>().sprite = itsAlterSprite[itsBackdropIndex];
      PlayerPrefs.SetInt(itsPrefsKey, itsBackdropIndex);
    }
  }

  public Sprite[] RefAlterSprite()
  {
    return itsAlterSprite;
  }

  public int RefCurrentIndex()
  {
    return itsBackdropIndex;
  }
}
