/*
 * Sets the orthographic size on Awake so 100 screen pixels span one world unit, then removes
 * itself.
 */
using UnityEngine;

public class CameraSetup : MonoBehaviour {
    //OnEnableで初期化すると、再稼働のとき邪魔なので、Awakeで

    private Camera itsCamera;

    private void Awake() {
        itsCamera = GetComponent<Camera>();
        itsCamera.orthographicSize = Screen.height * 0.005f;

        //初期化限定コンポーネントなので、不要
        Destroy(this);
    }
}
