/*
 * Drives one on-screen slide sprite through its life, counted by itsAge. ShowSlide gives it a
 * random angle and a scale within user limits, and places it where it overlaps recent slides
 * least. Each StepSlide call pushes it back along z and ages it. At age 98 Update fades it out,
 * and at 99 it is hidden. FadeSlide or two PresenceTest calls with no PresenceHit between them
 * send it to age 98 early. Static fields hold state shared by all instances: the scale and
 * protrusion settings and a history of recent placements. SetupClass must run before the first
 * non-centered ShowSlide, since it allocates the placement tables.
 */
using UnityEngine;

public class SlideObjectController : MonoBehaviour {
    //新スライドの在室確認
    private bool itsPresenceFlag = true;

    private Transform itsTransform;
    private SpriteRenderer itsRenderer;
    private BoxCollider2D itsCollider;
    /// <summary>
    /// 0 means just shown and fading in, 1–97 means aging one per StepSlide, 98 means fading out,
    /// and 99 means hidden.
    /// </summary>
    private int itsAge;
    private float itsSpriteAlpha;
    private bool itsGoawayFlag;
    /// <summary>
    /// The last eight placements, newest first. x and y are pixels from screen center, z is the
    /// slide's diagonal in pixels, and a z of 0 marks an unused slot.
    /// </summary>
    private static Vector3[] itsPreviousPoint = new Vector3[8];
    /// <summary>
    /// Six tiers of grid cell indices (32×32 = 1024 each) that NextCenterPosition refills on every
    /// call.
    /// </summary>
    private static int[][] itsScreenMapTable = new int[6][];
    private static int itsScaleRangeMinIndex = 0;
    private static int itsScaleRangeMaxIndex = 0;
    private static int itsProtrusionIndex = 0;
    private static float itsScaleRangeMin = 1f;
    private static float itsScaleRangeMax = 1f;
    private static float itsProtrusion = 0f;
    /// <summary>
    /// Each step shifts the slide 0.01 along z, so slides shown earlier sit at larger z than newer
    /// ones.
    /// </summary>
    private static readonly Vector3 itsStepUnit = new Vector3(0f, 0f, 0.01f);
    private static readonly Color itsInitialColor = new Color(1f, 1f, 1f, 0f);
    private static readonly Color itsNormalColor = new Color(1f, 1f, 1f, 1f);
    /// <summary>
    /// A fitted slide may take at most half the screen width and three quarters of its height.
    /// </summary>
    private static readonly float itsMaxWidth = 0.5f;
    private static readonly float itsMaxHeight = 0.75f;
    /// <summary>
    /// Indices 0–5 of these tables are what the user settings select.
    /// </summary>
    private static readonly float[] itsScaleRangeMinTable = { 1.00f, 0.87f, 0.76f, 0.66f, 0.57f, 0.50f, };
    private static readonly float[] itsScaleRangeMaxTable = { 1.00f, 1.15f, 1.32f, 1.52f, 1.75f, 2.00f, };
    private static readonly int itsScreenMapSize = 32;
    private static readonly string itsPrefsKeyScaleMin = "UserPrefs_ScaleRangeMin";
    private static readonly string itsPrefsKeyScaleMax = "UserPrefs_ScaleRangeMax";
    private static readonly string itsPrefsKeyProtrusion = "UserPrefs_ScaleProtrusion";

    private void Awake() {
        itsTransform = transform;
        itsRenderer = GetComponent<SpriteRenderer>();
        itsRenderer.enabled = false;
        itsCollider = GetComponent<BoxCollider2D>();
        itsCollider.enabled = false;
    }

    private void Update() {
        // Only ages 0 and 98 animate alpha, and other ages keep their current color.
        if (itsAge == 0) {
            //登場中
            if (itsSpriteAlpha < 1f) {
                itsSpriteAlpha += Time.deltaTime * 10f; //0.1秒だから遅いかな
                if (itsSpriteAlpha < 1f) {
                    itsRenderer.color = new Color(1f, 1f, 1f, itsSpriteAlpha);
                }
                else {
                    itsSpriteAlpha = 1f;
                    itsRenderer.color = itsNormalColor;
                }
            }
        }
        else if (itsAge == 98) {
            //消え中
            if (0 < itsSpriteAlpha) {
                // The fade starts from the current alpha, so a slide sent away mid fade-in fades
                // from less than 1.
                itsSpriteAlpha -= Time.deltaTime * 0.2f; //5秒
                if (0 < itsSpriteAlpha) {
                    itsRenderer.color = new Color(1f, 1f, 1f, itsSpriteAlpha);
                }
                else {
                    itsSpriteAlpha = 0f;
                    itsRenderer.color = itsInitialColor;
                }
            }
        }
    }

    /// <summary>
    /// A centered slide skips the placement search and is not added to the placement history.
    /// </summary>
    public void ShowSlide(Sprite theSprite, float theAngleLimit, bool theForceCenterFlag) {
        itsAge = 0;

        float theAngle;
        float theWidth = theSprite.rect.width;
        float theHeight = theSprite.rect.height;
        Vector3 thePosition;
        float theScale;

        if (theForceCenterFlag) {
            theAngle = 0f;
            thePosition = Vector3.zero;
            theScale = 1f;
        }
        else {
            float theRectWidth; float theRectHeight;
            float theRectDiagonal;
            float theMinRate; float theMaxRate;
            float theLimitX; float theLimitY;

            //角度指定有りなら斜め幅を取る
            if (0 < theAngleLimit) {
                theAngle = Random.Range(-theAngleLimit, theAngleLimit) * Mathf.Deg2Rad;
                float theDiagonal = Mathf.Sqrt((theWidth * theWidth) + (theHeight * theHeight));
                float theDiagonalAngle = Mathf.Atan2(theHeight, theWidth);
                // These give the bounding box of the rotated image: width·cos a + height·sin a by
                // height·cos a + width·sin a. Example: 400×300 at 30° gives about 496×460.
                theRectWidth = theDiagonal * Mathf.Cos(theDiagonalAngle - Mathf.Abs(theAngle));
                theRectHeight = theDiagonal * Mathf.Sin(theDiagonalAngle + Mathf.Abs(theAngle));
            }
            else {
                theAngle = 0f;
                theRectWidth = theWidth;
                theRectHeight = theHeight;
            }

            // This is the largest scale that fits the box. Example: on 1920×1080 a 496×460 box
            // gets min(960/496, 810/460) ≈ 1.76.
            theScale = Mathf.Min(
                (Screen.width * itsMaxWidth) / theRectWidth,
                (Screen.height * itsMaxHeight) / theRectHeight);
            // Both range ends are capped by the fitting scale. Example: with a range of 0.76–1.32
            // and a fit of 1.76, the scale is random in 0.76–1.32. With a fit of 0.5, the scale is
            // exactly 0.5.
            theMinRate = Mathf.Min(itsScaleRangeMin, theScale);
            theMaxRate = Mathf.Min(itsScaleRangeMax, theScale);
            if (theMinRate < theMaxRate) {
                theScale = Random.Range(theMinRate, theMaxRate);
            }
            else {
                theScale = theMinRate;
            }
            if (theScale != 1f) {
                theRectWidth *= theScale;
                theRectHeight *= theScale;
            }
            theRectDiagonal = Mathf.Sqrt(
                Mathf.Pow(theRectWidth, 2) + Mathf.Pow(theRectHeight, 2));

            //スライドが枠内にある座標範囲。1.0なら枠内に重なる、0.0なら枠の中心で出会う
            theLimitX = (Screen.width - (theRectWidth * (1f - (itsProtrusion * 2f)))) * 0.5f;
            theLimitY = (Screen.height - (theRectHeight * (1f - (itsProtrusion * 2f)))) * 0.5f;

            thePosition = NextCenterPosition(
                theRectDiagonal, theLimitX, theLimitY);
        }

        itsTransform.position = thePosition;
        itsTransform.eulerAngles = new Vector3(0f, 0f, theAngle * Mathf.Rad2Deg);
        //scale 1にしているとレンダーテクスチャの解像度が下がる 
        itsTransform.localScale = new Vector3(theScale, theScale, 1f);

        itsRenderer.sprite = theSprite;
        // The collider uses unscaled image size in units (0.01 per pixel). The transform's scale
        // then sizes it like the sprite.
        itsCollider.size = new Vector2(theWidth * 0.01f, theHeight * 0.01f);

        itsRenderer.color = itsInitialColor;
        itsSpriteAlpha = 0f;
        
        itsRenderer.enabled = true;
        itsCollider.enabled = true;

        // Clears any earlier go-away request and marks the slide present, since instances are
        // reused.
        itsGoawayFlag = false;
        itsPresenceFlag = true;
    }
    
    /// <summary>
    /// Puts a 32×32 grid of cell centers over ±limit. Each cell goes into tier j (0–4) for the
    /// first of the last five placements it lies within (z + theDiagonal)·(0.4 − 0.04j) of, and
    /// into tier 5 if none or if history runs out. A cell is then picked: a free one if any exists,
    /// otherwise one from the least recent conflicting tier. The result is in world units, and the
    /// placement is recorded in the history.
    /// </summary>
    private Vector3 NextCenterPosition(float theDiagonal, float theLimitX, float theLimitY) {
        Vector3 theCenter = Vector3.zero;
        int[] theTableCount = new int[6];

        float theIntervalX = theLimitX * 2f / itsScreenMapSize;
        float theIntervalY = theLimitY * 2f / itsScreenMapSize;
        float theDistanceX; float theDistanceY;
        float thePointX; float thePointY;
        float theDistance;
        int theTarget = -1;

        //空間は必ず均等になるようにしてあれば、ベクトル確認と次元確認は不要
        for (int theProcessingY = 0; theProcessingY < itsScreenMapSize; ++theProcessingY) {
            // Cell centers run from −15.5 to +15.5 intervals, so they stay just inside ±limit.
            thePointY = theIntervalY * (-(itsScreenMapSize / 2) + 0.5f + theProcessingY);
            for (int theProcessingX = 0; theProcessingX < itsScreenMapSize; ++theProcessingX) {
                int theTableIndex = theProcessingY * itsScreenMapSize + theProcessingX;
                thePointX = theIntervalX * (-(itsScreenMapSize / 2) + 0.5f + theProcessingX);

                for (int j = 0; j < 6; j++) {
                    if (j == 5) {
                        itsScreenMapTable[j][theTableCount[j]] = theTableIndex;
                        theTableCount[j]++;
                        break;
                    }
                    if (0f < itsPreviousPoint[j].z) {
                        theDistanceX = itsPreviousPoint[j].x - thePointX;
                        theDistanceY = itsPreviousPoint[j].y - thePointY;
                        theDistance = Mathf.Sqrt(Mathf.Pow(theDistanceX, 2f) + Mathf.Pow(theDistanceY, 2f));
                        // Example: a previous and a new slide, both with a 500-pixel diagonal,
                        // clash within (500 + 500)·0.4 = 400 pixels.
                        if (theDistance < (itsPreviousPoint[j].z + theDiagonal) * (0.4f - (j * 0.04f))) {
                            itsScreenMapTable[j][theTableCount[j]] = theTableIndex;
                            theTableCount[j]++;
                            break;
                        }
                    }
                    else {
                        // History fills from slot 0, so an unused slot means no older placements
                        // exist to check.
                        itsScreenMapTable[5][theTableCount[5]] = theTableIndex;
                        theTableCount[5]++;
                        break;
                    }
                }
            }
        }

        if (0 < theTableCount[5]) {
            theTarget = itsScreenMapTable[5][Random.Range(0, theTableCount[5])];
        }
        else {
            // Tier j means the cell is clear of placements 0..j−1, so the highest filled tier
            // keeps clear of the most recent slides.
            int theTargetIndex = -1;
            for (int j = 4; 0 <= j; j--) {
                if (0 < theTableCount[j]) {
                    theTargetIndex = j;
                    break;
                }
            }

            if (0 <= theTargetIndex) {
                int theDepth = theTableCount[theTargetIndex];
                int[] theTargetTable = new int[theDepth];
                int theTableIndex;
                int theBestRank = 0; int theTargetCount = 0;
                // Ranks each cell by the first of all eight placements whose tighter radius
                // z·(0.45 − 0.035j) contains it, or 8 if none does. Unused slots (z = 0) never
                // match. Only cells sharing the highest rank seen so far are kept.
                for (int i = 0; i < theDepth; i++) {
                    theTableIndex = itsScreenMapTable[theTargetIndex][i];
                    thePointX = theIntervalX * (-(itsScreenMapSize / 2) + 0.5f + (theTableIndex % itsScreenMapSize));
                    thePointY = theIntervalY * (-(itsScreenMapSize / 2) + 0.5f + (theTableIndex / itsScreenMapSize));
                    for (int j = 0; j < 9; j++) {
                        if (j == 8) {
                            if (theBestRank < 8) {
                                theBestRank = 8;
                                theTargetCount = 0;
                            }
                            theTargetTable[theTargetCount] = theTableIndex;
                            theTargetCount++;
                        }
                        else {
                            theDistanceX = itsPreviousPoint[j].x - thePointX;
                            theDistanceY = itsPreviousPoint[j].y - thePointY;
                            theDistance = Mathf.Sqrt(Mathf.Pow(theDistanceX, 2f) + Mathf.Pow(theDistanceY, 2f));
                            if (theDistance < itsPreviousPoint[j].z * (0.45f - (j * 0.035f))) {
                                if (theBestRank > j) {
                                    break;
                                }
                                if (theBestRank < j) {
                                    theBestRank = j;
                                    theTargetCount = 0;
                                }
                                theTargetTable[theTargetCount] = theTableIndex;
                                theTargetCount++;
                                break;
                            }
                        }
                    }
                }

                if (0 < theTargetCount) {
                    theTarget = theTargetTable[Random.Range(0, theTargetCount)];
                }
            }
        }

        if (0 <= theTarget) {
            thePointX = theIntervalX * (-(itsScreenMapSize / 2) + 0.5f + (theTarget % itsScreenMapSize));
            thePointY = theIntervalY * (-(itsScreenMapSize / 2) + 0.5f + (theTarget / itsScreenMapSize));
        }
        else {
            thePointX = 0f;
            thePointY = 0f;
        }
        // Adds up to half a cell of random jitter, then converts pixels to units.
        theCenter.x = 0.01f * (thePointX
            + (theIntervalX * (Random.value - 0.5f)));
        theCenter.y = 0.01f * (thePointY
            + (theIntervalY * (Random.value - 0.5f)));
        itsPreviousPoint[7] = itsPreviousPoint[6];
        itsPreviousPoint[6] = itsPreviousPoint[5];
        itsPreviousPoint[5] = itsPreviousPoint[4];
        itsPreviousPoint[4] = itsPreviousPoint[3];
        itsPreviousPoint[3] = itsPreviousPoint[2];
        itsPreviousPoint[2] = itsPreviousPoint[1];
        itsPreviousPoint[1] = itsPreviousPoint[0];
        // Stores the cell center without jitter, with this slide's diagonal as z.
        itsPreviousPoint[0] = new Vector3(thePointX, thePointY, theDiagonal);

        return theCenter;
    }

    public void StepSlide() {
        if (itsAge < 98) {
            if (itsGoawayFlag) {
                // Jumps the z offset to what 98 steps give. Example: at age 40 it moves 58 steps
                // at once.
                itsTransform.Translate(itsStepUnit * (98 - itsAge));
                itsAge = 98;
            }
            else {
                itsTransform.Translate(itsStepUnit);
                itsAge++;
            }
        }
        else if (itsAge == 98) {
            // Update fades the slide only until this next call, which hides it.
            itsTransform.Translate(itsStepUnit);
            itsAge = 99;
            itsRenderer.enabled = false;
            itsCollider.enabled = false;
        }
    }

    public void ClearSlide() {
        // Age 99 stops both Update and StepSlide from touching the slide.
        itsAge = 99;
        itsRenderer.enabled = false;
        itsCollider.enabled = false;
    }

    public void FadeSlide() {
        // Takes effect on the next StepSlide call.
        itsGoawayFlag = true;
    }

    public void PresenceTest() {
        // Ignores slides already leaving or gone. A second test with no PresenceHit in between
        // sends the slide away.
        if ((!itsGoawayFlag) && (itsAge < 98)) {
            if (itsPresenceFlag) {
                itsPresenceFlag = false;
            }
            else {
                itsGoawayFlag = true;
            }
        }
    }

    public void PresenceHit() {
        itsPresenceFlag = true;
    }

    //ユーザー設定 ---
    public static void SetScaleRangeMin(int theIndex) {
        // Ignores the current index and values outside 0–5. Accepted values are saved to
        // PlayerPrefs.
        if ((theIndex != itsScaleRangeMinIndex) && (0 <= theIndex) && (theIndex < 6)) {
            itsScaleRangeMinIndex = theIndex;
            itsScaleRangeMin = itsScaleRangeMinTable[itsScaleRangeMinIndex];
            PlayerPrefs.SetInt(itsPrefsKeyScaleMin, itsScaleRangeMinIndex);
        }
    }

    public static void SetScaleRangeMax(int theIndex) {
        if ((theIndex != itsScaleRangeMaxIndex) && (0 <= theIndex) && (theIndex < 6)) {
            itsScaleRangeMaxIndex = theIndex;
            itsScaleRangeMax = itsScaleRangeMaxTable[itsScaleRangeMaxIndex];
            PlayerPrefs.SetInt(itsPrefsKeyScaleMax, itsScaleRangeMaxIndex);
        }
    }

    public static void SetProtrusion(int theIndex) {
        if ((theIndex != itsProtrusionIndex) && (0 <= theIndex) && (theIndex < 6)) {
            itsProtrusionIndex = theIndex;
            // Index 0–5 gives a protrusion of 0.0–0.5 of the slide size.
            itsProtrusion = 0.1f * itsProtrusionIndex;
            PlayerPrefs.SetInt(itsPrefsKeyProtrusion, itsProtrusionIndex);
        }
    }

    public static int RefScaleRangeMinIndex() {
        return itsScaleRangeMinIndex;
    }

    public static int RefScaleRangeMaxIndex() {
        return itsScaleRangeMaxIndex;
    }

    public static int RefProtrusionIndex() {
        return itsProtrusionIndex;
    }

    public static float RefScaleRangeMinTable(int theIndex) {
        // Has no range check, so an index outside 0–5 throws IndexOutOfRangeException.
        return itsScaleRangeMinTable[theIndex];
    }

    public static float RefScaleRangeMaxTable(int theIndex) {
        return itsScaleRangeMaxTable[theIndex];
    }

    public static float RefProtrusionTable(int theIndex) {
        // Computed rather than looked up, so any index is accepted.
        return 0.1f * theIndex;
    }

    //初期化 ---
    public static void SetupClass() {
        // Stored indices are clamped to 0–5, so out-of-range saved values still index the tables.
        itsScaleRangeMinIndex = Mathf.Clamp(PlayerPrefs.GetInt(itsPrefsKeyScaleMin, 0), 0, 5);
        itsScaleRangeMaxIndex = Mathf.Clamp(PlayerPrefs.GetInt(itsPrefsKeyScaleMax, 0), 0, 5);
        itsProtrusionIndex = Mathf.Clamp(PlayerPrefs.GetInt(itsPrefsKeyProtrusion, 0), 0, 5);
        itsScaleRangeMin = itsScaleRangeMinTable[itsScaleRangeMinIndex];
        itsScaleRangeMax = itsScaleRangeMaxTable[itsScaleRangeMaxIndex];
        itsProtrusion = 0.1f * itsProtrusionIndex;
        // Seeds the history with a 400-pixel diagonal at the center, so the first slides tend away
        // from the middle. The zero slots count as unused.
        itsPreviousPoint[0] = new Vector3(0f, 0f, 400f);
        itsPreviousPoint[1] = Vector3.zero;
        itsPreviousPoint[2] = Vector3.zero;
        itsPreviousPoint[3] = Vector3.zero;
        itsPreviousPoint[4] = Vector3.zero;
        itsPreviousPoint[5] = Vector3.zero;
        itsPreviousPoint[6] = Vector3.zero;
        itsPreviousPoint[7] = Vector3.zero;
        itsScreenMapTable[0] = new int[itsScreenMapSize * itsScreenMapSize];
        itsScreenMapTable[1] = new int[itsScreenMapSize * itsScreenMapSize];
        itsScreenMapTable[2] = new int[itsScreenMapSize * itsScreenMapSize];
        itsScreenMapTable[3] = new int[itsScreenMapSize * itsScreenMapSize];
        itsScreenMapTable[4] = new int[itsScreenMapSize * itsScreenMapSize];
        itsScreenMapTable[5] = new int[itsScreenMapSize * itsScreenMapSize];
    }
}
