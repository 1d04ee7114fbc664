using UnityEngine;

/// <summary>
/// Camera as viewport -- A camera used as a viewport for the rest of the NGUI inspector (such as sprites).
/// Everything on the specified layer(s) will be resized relative to the anchor points, as if it was a part of the GUI.
/// Note that while you can have multiple of these scripts active, they must not overlap.
/// </summary>

[ExecuteInEditMode]
[AddComponentMenu("NGUI/UI/Viewport Camera")]
[RequireComponent(typeof(Camera))]
public class UIViewport : MonoBehaviour
{
    public Camera sourceCamera;
    public Transform topLeft;
    public Transform bottomRight;
    public float fullSize = 1f;

    Camera mCam;

    // Use this for initialization
    void Start ()
    {
        // The `camera` property reads the Camera component this class requires.
        mCam = camera;
        if (sourceCamera == null) sourceCamera = Camera.main;
    }

    /// <summary>
    /// Update the camera's clipping rectangle and orthographic size.
    /// </summary>

    void LateUpdate() {
        if (topLeft != null && bottomRight != null) {
            Vector3 tl = sourceCamera.WorldToScreenPoint(topLeft.position);
            Vector3 br = sourceCamera.WorldToScreenPoint(bottomRight.position);
            // This gives normalized viewport coordinates, with screen y growing upward, so
            // bottomRight sets the bottom. On a 1000x500 screen, tl (100,400) and br (600,100)
            // give (0.1, 0.2, 0.5, 0.6).
            Rect rect = new Rect(tl.x / Screen.width, br.y / Screen.height, (br.x - tl.x) / Screen.width, (tl.y - br.y) / Screen.height);
            // fullSize applies when the area spans the full screen height. A height of 0.6 with
            // fullSize 1 gives 0.6.
            float size = fullSize * rect.height;

            // The camera is written only when a value changes, since this runs every frame.
            if (rect != mCam.rect)
                mCam.rect = rect;

            if (mCam.orthographicSize != size)
                mCam.orthographicSize = size;
        }
    }
}
