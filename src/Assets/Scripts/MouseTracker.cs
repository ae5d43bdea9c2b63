/*
 * In auto mode, hides the cursor after the mouse has stayed still for about a second and shows it
 * again when the mouse moves. A coroutine samples the mouse every 0.1 seconds and pushes a
 * deadline one second ahead whenever the mouse has moved more than 5 pixels. Update compares that
 * deadline with the current time and changes the cursor's visibility only when the state flips.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MouseTracker : MonoBehaviour {
    private bool itsCursorFlag = true;
    /// <summary>
    /// Infinity means the cursor is never hidden; this value is restored whenever auto mode is
    /// turned off.
    /// </summary>
    private float itsAutoLimit = Mathf.Infinity;
    private bool itsAutoMode;

    IEnumerator Start() {
        var theLastPosition = Input.mousePosition;
        for (; ; ) {
            yield return new WaitForSeconds(0.1f);
            var theCurrentPosition = Input.mousePosition;
            if (itsAutoMode) {
                if (5.0f < (theCurrentPosition - theLastPosition).magnitude) {
                    itsAutoLimit = Time.time + 1.0f;
                }
            }
            theLastPosition = theCurrentPosition;
        }
    }

    private void Update() {
        if (itsAutoMode) {
            if (itsAutoLimit < Time.time) {
                if (itsCursorFlag) {
                    itsCursorFlag = false;
                    Cursor.visible = false;
                }
            } else {
                if (!itsCursorFlag) {
                    itsCursorFlag = true;
                    Cursor.visible = true;
                }
            }
        }
    }

    public void SetAutoMode(bool theValue) {
        if (theValue != itsAutoMode) {
            itsAutoMode = theValue;
            if (itsAutoMode) {
                // Entering auto mode hides the cursor after a quarter second unless the mouse
                // moves.
                itsAutoLimit = Time.time + 0.25f;
            } else {
                Cursor.visible = true;
                itsAutoLimit = Mathf.Infinity;
            }
        }
    }
}
