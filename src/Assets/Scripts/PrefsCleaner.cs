/*
 * Deletes one stored PlayerPrefs key on awake and then removes this component.
 */
using UnityEngine;

public class PrefsCleaner : MonoBehaviour {
    private void Awake() {
        PlayerPrefs.DeleteKey("UserPrefs_EntryNme");
        Destroy(this);
    }
}
