using System;
using DG.Tweening;
using DarkTonic.MasterAudio;
using UnityEngine;
using UnityEngine.UI;

namespace TorvaTec.UI
{
	/// <summary>
	/// One galaxy in the galaxy scroll rect, with a button, icon, lock and marker per system. The
	/// system buttons are named Button_System1 to Button_System12 by system id.
	/// </summary>
	public class GalaxySelectionItem : MonoBehaviour
	{
		public const int NUM_SYSTEMS = 4;

		public Button[] SystemButtons = new Button[NUM_SYSTEMS];
		public Image[] Icon = new Image[NUM_SYSTEMS];
		public GameObject[] Lock = new GameObject[NUM_SYSTEMS];
		public GameObject[] Marker = new GameObject[NUM_SYSTEMS];

		// index of this item in the scroll rect
		public int Id { get; set; }

		// zero based galaxy index
		public int Galaxy { get; set; }

		// called with this item, the system index and the button's position
		public Action<GalaxySelectionItem, int, Vector3> ButtonCallback { get; set; }

		private void Awake()
		{
			for (int i = 0; i < NUM_SYSTEMS; i++)
			{
				int systemIndex = i;
				SystemButtons[i].onClick.AddListener(() => ButtonCallback(this, systemIndex, SystemButtons[systemIndex].transform.position));
			}
		}

		private void Start()
		{
			// system ids count from 1, four to a galaxy
			for (int i = 0; i < NUM_SYSTEMS; i++)
			{
				SystemButtons[i].name = "Button_System" + (Galaxy * NUM_SYSTEMS + i + 1);
			}
		}

		public void ActivateLock(int _system, bool _locked)
		{
			Lock[_system].transform.DOKill(true);
			Lock[_system].SetActive(_locked);
		}

		/// <summary>
		/// Shakes the system's lock away after the delay; false when it is not locked.
		/// </summary>
		public bool AnimateUnlocking(int _system, float _delay)
		{
			if (!Lock[_system].activeSelf)
			{
				return false;
			}
			GameObject systemLock = Lock[_system];
			systemLock.transform.DOShakePosition(1f, 10f, 25, 90, false).SetDelay(_delay).OnComplete(() =>
			{
				MasterAudio.PlaySoundAndForget("planet_unlock");
				systemLock.SetActive(false);
			});
			return true;
		}

		public void ActivateMarker(int _system, bool _active)
		{
			if (_active)
			{
				DeactivateAllMarkers();
			}
			Marker[_system].SetActive(_active);
		}

		public void DeactivateAllMarkers()
		{
			foreach (GameObject marker in Marker)
			{
				marker.SetActive(false);
			}
		}

		public void DisableButtons()
		{
			SetButtonsInteractable(false);
		}

		public void EnableButtons()
		{
			SetButtonsInteractable(true);
		}

		private void SetButtonsInteractable(bool _interactable)
		{
			foreach (Button button in SystemButtons)
			{
				button.interactable = _interactable;
			}
		}
	}
}
