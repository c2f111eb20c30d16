/*
 * A test panel for the save game: Save writes the player's current persistent data through
 * SaveGameManager and reports its stars, currency and gear count at once, while Load asks
 * SaveGameManager for the saved data and reports it only when the callback OnLoaded runs.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TorvaTec.UI
{
	/// <summary>
	/// A settings test panel for the save games: saves the current data, loads the save back and
	/// tells what it holds.
	/// </summary>
	public class TestSaveGamePanel : MonoBehaviour
	{
		public TextMeshProUGUI StatusText;
		public Button Button_Save;
		public Button Button_Load;
		public Button Button_Close;

		private void Awake()
		{
			Button_Save.onClick.AddListener(TestSave);
			Button_Load.onClick.AddListener(TestLoad);
			Button_Close.onClick.AddListener(Hide);
		}

		public void Show(Vector3 _position)
		{
			transform.localPosition = _position;
			StatusText.text = string.Empty;
			gameObject.SetActive(true);
		}

		public void Hide()
		{
			gameObject.SetActive(false);
		}

		public void TestSave()
		{
			SaveGameManager.Instance.Save(Game.Instance.Player.PersistentData);
			StatusText.text = "Saved: " + Describe(Game.Instance.Player.PersistentData);
		}

		public void TestLoad()
		{
			StatusText.text = "Loading...";
			// The status keeps reading "Loading..." until SaveGameManager calls OnLoaded; a null
			// answer shows "Nothing saved" and never reaches Describe.
			SaveGameManager.Instance.Load(OnLoaded);
		}

		private void OnLoaded(PersistentPlayerData _data)
		{
			StatusText.text = _data == null ? "Nothing saved" : "Loaded: " + Describe(_data);
		}

		private static string Describe(PersistentPlayerData _data)
		{
			return _data.NumStarsEarned + " stars, " + _data.SoftCurrency + " currency, " + _data.Gears.Count + " gear";
		}
	}
}
