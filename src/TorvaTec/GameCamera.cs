/*
 * Places the main camera on the line through the world origin along its own forward axis, at a
 * distance that eases toward a target, then shifts it by an offset in the camera's local axes.
 * InitCamDistance or SetCurrentCamDistance sets the level's base distance. Pinch and the debug
 * keys change the target distance, and each Zoom call eases toward it and moves the camera. Shake
 * jitters this object's transform, and ResetCameraPosition restores the main camera position
 * captured in Start.
 */
using DG.Tweening;
using JetBrains.Annotations;
using TorvaTec.UI;
using GarneRa.utility;
using UnityEngine;

namespace TorvaTec
{
	public class GameCamera : MonoBehaviour
	{
		/// <summary>
		/// Both zoom paths keep distances within 25 to 120: Pinch clamps the target, and Zoom
		/// clamps the eased value.
		/// </summary>
		private const float CAMERA_DISTANCE_MAX = 120.0f;
		private const float CAMERA_DISTANCE_MIN = 25.0f;
		private const float SCROLL_SPEED = 30.0f;
		private const float ZOOM_STEP1_DISTANCE = 100.0f;
		private const float ZOOM_STEP2_DISTANCE = 50.0f;
		private const float ZOOM_STEP3_DISTANCE = 25.0f;
		public float PinchFactor = 0.25f;

		/// <summary>
		/// Approximate time SmoothDamp takes to close the gap between the eased distance and the
		/// target distance.
		/// </summary>
		public float CameraSmoothDuration = 0.25f;

		public Vector3 Offset;

		public float CameraDistance;

		public AmplifyColorEffect AmplifyColorEffect;

		/// <summary>
		/// Lazily found in the scene; if none exists FindObjectOfType yields null despite the
		/// NotNull mark.
		/// </summary>
		public static GameCamera Instance
		{
			[NotNull]
			get { return m_instance != null ? m_instance : (m_instance = GameObject.FindObjectOfType<GameCamera>()); }
		}

		private Vector3 m_originalCamPosition;
		private float m_smoothCamDistance;
		/// <summary>
		/// SmoothDamp carries this velocity between Zoom calls, so the easing continues smoothly
		/// instead of restarting from rest on each call.
		/// </summary>
		private float m_camVelocity;
		/// <summary>
		/// Base distance set by InitCamDistance; the Return key in Zoom restores it.
		/// </summary>
		private float m_levelDistance;
		private static GameCamera m_instance = null;

		public void Shake(float _duration, float _delay)
		{
			// DOTween shake whose strength and vibrato come from GraphicManager, with randomness
			// 90 and no snapping, started after the given delay.
			transform.DOShakePosition(_duration, GraphicManager.Instance.ExplosionCameraShakeIntensity, GraphicManager.Instance.ExplosionCameraShakeVibrato, 90.0f, false).SetDelay(_delay);
		}

		public void ResetCameraPosition()
		{
			Camera.main.transform.position = m_originalCamPosition;
		}

		public void ActivateAmplifyColor(bool _enable)
		{
			AmplifyColorEffect.enabled = _enable;
		}

		public void InitCamDistance(float _camDistance)
		{
			CameraDistance = _camDistance;
			// Setting the eased value equal to the target keeps Zoom from easing in from an older
			// distance.
			m_levelDistance = m_smoothCamDistance = CameraDistance;
			// Negative forward times distance puts the camera that far from the origin, looking
			// along forward; Translate then moves it by Offset in the camera's local axes.
			Camera.main.transform.position = -Camera.main.transform.forward * m_smoothCamDistance;
			Camera.main.transform.Translate(Offset);
		}

		public void SetCurrentCamDistance()
		{
			// Takes the camera's present distance from the world origin as the new base and target
			// distance.
			InitCamDistance(Vector3.Distance(Camera.main.transform.position, Vector3.zero));
		}

		public void Zoom()
		{
			// Works on a copy so the repositioning below can tell whether a key changed the
			// offset.
			var offset = Offset;
			if (Debug.isDebugBuild)
			{
				if (Input.GetKeyUp(KeyCode.Alpha1) || Input.GetKeyUp(KeyCode.Keypad1))
				{
					CameraDistance = ZOOM_STEP1_DISTANCE;
				}

				if (Input.GetKeyUp(KeyCode.Alpha2) || Input.GetKeyUp(KeyCode.Keypad2))
				{
					CameraDistance = ZOOM_STEP2_DISTANCE;
				}

				if (Input.GetKeyUp(KeyCode.Alpha3) || Input.GetKeyUp(KeyCode.Keypad3))
				{
					CameraDistance = ZOOM_STEP3_DISTANCE;
				}

				//-- Reset zoom
				if (Input.GetKeyUp(KeyCode.Return))
				{
					offset.Set(0.0f, 0.0f, 0.0f);
					CameraDistance = m_levelDistance;
				}

				// A held arrow key shifts the offset by 0.1 on each call, so the speed depends on
				// how often Zoom runs.
				if (Input.GetKey(KeyCode.LeftArrow)) offset.x -= 0.1f;
				if (Input.GetKey(KeyCode.RightArrow)) offset.x += 0.1f;
				if (Input.GetKey(KeyCode.UpArrow)) offset.y += 0.1f;
				if (Input.GetKey(KeyCode.DownArrow)) offset.y -= 0.1f;

				if (Input.GetKeyUp(KeyCode.Tab))
				{
					// Passes whether the current panel is visible (alpha above zero), so Tab
					// toggles the UI.
					GameUI.Instance.HideUI(GameUI.Instance.CurrentPanel.alpha > 0.0f);
				}
			}

			m_smoothCamDistance = Mathf.SmoothDamp(m_smoothCamDistance, CameraDistance, 
				ref m_camVelocity, CameraSmoothDuration);
			// Example: easing from 100 toward 50, the value falls over roughly 0.25 s and is never
			// left outside 25 to 120.
			m_smoothCamDistance = Mathf.Clamp(m_smoothCamDistance, CAMERA_DISTANCE_MIN, CAMERA_DISTANCE_MAX);

			// Repositions only while easing is still under way or the offset changed, so the
			// transform of a settled camera is not rewritten.
			if (Mathf.Abs(CameraDistance - m_smoothCamDistance) > Math.TOLERANCE ||
				offset != Offset)
			{
				Camera.main.transform.position = -Camera.main.transform.forward * m_smoothCamDistance;
				Offset = offset;
				Camera.main.transform.Translate(Offset);
			}
		}

		public void Pinch(float _deltaPinch)
		{
			// Positive deltas move the camera closer: a delta of 40 at factor 0.25 cuts the target
			// by 10, for example from 60 to 50, before the clamp.
			CameraDistance -= _deltaPinch * PinchFactor;

			CameraDistance = Mathf.Clamp(CameraDistance, CAMERA_DISTANCE_MIN, CAMERA_DISTANCE_MAX);
		}

		void Update()
		{
			if (!Debug.isDebugBuild)
				return;
		}

		void Start()
		{
			m_originalCamPosition = Camera.main.transform.position;
		}
	}
}
