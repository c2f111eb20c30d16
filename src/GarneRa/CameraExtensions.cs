/*
 * Camera helpers: the world rectangle seen by an orthographic camera, and a screen-to-world
 * conversion onto the z=0 plane for a camera facing +z.
 */
using UnityEngine;


namespace GarneRa {
	public static class CameraExtensions
	{

		public static Rect OrthographicBounds(this Camera _camera)
		{
			// Uses the screen aspect, so the result matches only a camera that fills the screen.
			// Size 5 at 16:9 gives a 17.8 by 10 rectangle centred on the camera.
			float screenAspect = (float)Screen.width / (float)Screen.height;
			float cameraHeight = _camera.orthographicSize * 2;
			float cameraWidth = cameraHeight * screenAspect;
			return new Rect(_camera.transform.position.x - cameraWidth / 2, _camera.transform.position.y - cameraHeight / 2, cameraWidth, cameraHeight);
		}

		public static Vector3 ScreenToWorldPoint3D(this Camera _camera, Vector3 _screenPos)
		{
			
			Vector3 position = _screenPos;
			position.z = -_camera.transform.position.z;
			return _camera.ScreenToWorldPoint(position);
		}
	}
}
