using UnityEngine;

/// <summary>
/// This script can be used to automatically position the camera so that it's edges line up with the specified anchors.
/// The camera will restrict its view to the rectangle between the two anchors. In other words only the area
/// of the screen surrounded by the two anchors will be shown. The scene's entire contents can still be seen by moving
/// the camera around, but from a fixed point of view it will now fit the specified area.
/// </summary>

[ExecuteInEditMode]
[RequireComponent(typeof(Camera))]
[AddComponentMenu("NGUI/UI/Viewport Camera")]
public class UIViewport : MonoBehaviour
{
	/// <summary>
	/// The default "full" size of the viewport is taken from this camera's parameters.
	/// </summary>

	public Camera sourceCamera;

	/// <summary>
	/// Top-left corner anchor. If set, will override the source camera's viewport rectangle.
	/// </summary>

	public Transform topLeft;

	/// <summary>
	/// Bottom-right corner anchor. If set, will override the source camera's viewport rectangle.
	/// </summary>

	public Transform bottomRight;

	// Cached camera
	Camera mCam;

	/// <summary>
	/// By default the viewport is set to occupy the entire screen. This setting is a multiplier to the size.
	/// </summary>

	public float fullSize = 1;

	/// <summary>
	/// Cache the camera and fall back to the main camera if the source camera is not specified.
	/// </summary>

	void Start ()
	{
		mCam = camera;

		if( null == sourceCamera )
		{
			sourceCamera = Camera.main;
		}
	}

	/// <summary>
	/// Sync up the viewport rect and size.
	/// </summary>

	void LateUpdate ()
	{
		// Without both anchors the camera keeps whatever rect and size it already has.
		if (topLeft != null && bottomRight != null)
		{
			Vector3 min = sourceCamera.WorldToScreenPoint(topLeft.position);
			Vector3 max = sourceCamera.WorldToScreenPoint(bottomRight.position);

			// Screen space grows upward, so the bottom edge comes from bottomRight and the height
			// is min.y - max.y. On an 800x600 screen, topLeft at (100,500) and bottomRight at
			// (300,200) give rect (0.125, 0.333, 0.25, 0.5).
			Rect rect = new Rect(min.x / Screen.width, max.y / Screen.height,
				(max.x - min.x) / Screen.width, (min.y - max.y) / Screen.height);

			// The orthographic size follows the rect height, so a half-height rect with fullSize 1
			// gives 0.5.
			float size = fullSize * rect.height;

			// Only writes when the value differs.
			if( rect != mCam.rect )
			{
				mCam.rect = rect;
			}

			if( mCam.orthographicSize != size )
			{
				mCam.orthographicSize = size;
			}
		}
	}
}
