/*
 * Runs the settings screen: it shows and edits the player's stored preferences (handedness,
 * quality, power save and volumes), restores a backup after the player confirms, and offers cheats
 * that work only in debug builds. OnEnable fills the controls from the persistent data and the
 * audio system, then creates the shared yes/no dialog once. Each change is written straight into
 * Game.Instance.Player.PersistentData, and Button_Back saves that data, applies the quality
 * settings and returns to the previous game state. A restore goes from the confirmation to a
 * waiting panel, then to SaveGameManager.LoadBackup, and finally to BackupLoadingFinished, which
 * hides the panel and refreshes the controls.
 */
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;
using DG.Tweening;
using DarkTonic.MasterAudio;
using I2.Loc;
using UnityEngine.UI;
using GarneRa.utility;

using TorvaTec.Story;

namespace TorvaTec.UI
{
	using MNAndroidNative = CameraControllerPro.MNAndroidNative;
	public class SettingsPanel : MonoBehaviour
	{
		public const int MOBILE_ANTIALIASING_LOW_QUALITY = 0;
		public const int MOBILE_ANTIALIASING_HIGH_QUALITY = 2;

		/// <summary>
		/// Frame-rate targets used by the toggles: 30 when power save is on and 60 when it is off.
		/// </summary>
		public const int MOBILE_FRAMERATE_BATTERY_SAVE = 30;
		public const int MOBILE_FRAMERATE_NOBATTERY_SAVE = 60;

		public const int PC_ANTIALIASING_LOW_QUALITY = 2;
		public const int PC_ANTIALIASING_HIGH_QUALITY = 8;

		public GameObject DebugPanel;
		public Toggle LeftHandedToggle;
		public Toggle BestQualityToggle;
		public Toggle PowerSaveToggle;
		public TextMeshProUGUI VersionNumber;
		public TextMeshProUGUI CurrencyLabel;
		public TextMeshProUGUI StarsLabel;
		public TextMeshProUGUI GearLabel;

		public Slider MusicVolumeSlider;
		public Slider SfxVolumeSlider;
		public TextMeshProUGUI MusicVolumeSliderLabel;
		public TextMeshProUGUI SfxVolumeSliderLabel;

		public CanvasGroup WaitingPanel;
		public CanvasGroup SaveTestPanel;

		/// <summary>
		/// The field is static, so every panel shares one dialog. Unity's overloaded null check in
		/// OnEnable also treats a destroyed dialog as null, so a new one is created in that case.
		/// </summary>
		static YesNoRequesterPanel m_yesNoRequester;

		/// <summary>
		/// A field initializer cannot reference instance members, which is why Button_Back is
		/// static. Start hands this array to BottomNavigation.InitButtons.
		/// </summary>
		readonly System.Action[] m_buttonMethodsToInit = new System.Action[]
		{
			Button_Back
		};
        
		public static void Button_Back()
		{
			// The save happens before leaving the screen, so every toggle and slider change made
			// here is written to storage at this point.
			SaveGameManager.Instance.Save( Game.Instance.Player.PersistentData );
			MasterAudio.PlaySoundAndForget( "ui_button_back" );

			Game.Instance.UpdateQualitySettings();

			// Returns to whichever state was active before settings opened.
			Game.Instance.GameFsm.SetState( Game.Instance.GameFsm.GetLastState() );
		}

		public void CheatStars()
		{
			// Each cheat does nothing outside debug builds, and OnEnable also hides the debug
			// panel there. Cheat changes reach storage only when Button_Back saves.
			if( Debug.isDebugBuild )
			{
				PersistentPlayerData data = Game.Instance.Player.PersistentData;
				data.NumStarsEarned = data.NumStarsEarned + 10;
				UpdateCurrencies();
			}
		}

		public void CheatCurrency()
		{
			if( Debug.isDebugBuild )
			{
				PersistentPlayerData data = Game.Instance.Player.PersistentData;
				data.SoftCurrency = data.SoftCurrency + 50;
				UpdateCurrencies();
			}
		}

		public void CheatGear()
		{
			if( Debug.isDebugBuild )
			{
				Game.Instance.Player.PersistentData.AddGachaDraws( GachaManager.POOL_PAID, 1 );
				UpdateCurrencies();
			}
		}

		public void ResetSaveGame()
		{
			if( Debug.isDebugBuild )
			{
				// The save data and the achievements are both reset, and then the debug labels are
				// refreshed.
				Game.Instance.Player.PersistentData.ResetSaveGame();
				AchievementManager.Instance.ResetAllAchievements();
				UpdateCurrencies();
			}
		}

		public void OnChangeMusicVolumeSlider()
		{
			MasterAudio.PlaySoundAndForget( "ui_slider" );
			AudioSystem.Instance.SetMusicVolume( MusicVolumeSlider.value );
			// The label truncates the value, so a slider at 0.756 shows 75%.
			MusicVolumeSliderLabel.text = ScriptLocalization.Get( "Music Volume:" ) + (int) ( MusicVolumeSlider.value * 100 ) + "%";
		}

		public void OnChangeLeftHanded()
		{
			MasterAudio.PlaySoundAndForget( "ui_button" );
			Game.Instance.Player.PersistentData.LeftHanded = LeftHandedToggle.isOn;
		}

		public void OnChangeBestQuality()
		{
			MasterAudio.PlaySoundAndForget( "ui_button" );
			Game.Instance.Player.PersistentData.BestQuality = BestQualityToggle.isOn;
			Application.targetFrameRate = PowerSaveToggle.isOn ? MOBILE_FRAMERATE_BATTERY_SAVE : MOBILE_FRAMERATE_NOBATTERY_SAVE;
		}

		public void OnRestoreSaveGame()
		{	
			// Show takes the message, the action for yes and the action for no, which is null
			// here. Only yes starts the restore.
			m_yesNoRequester.Show( ScriptLocalization.Get( "Do you really want to restore your backup?" ), () =>
			{
				ShowWaitingPanel();
				RestoreSaveGame();
			}, null );
		}

		public void OnSavedGameSelected( SelectUIStatus _status, ISavedGameMetadata _game )
		{
			if( _status == SelectUIStatus.SavedGameSelected ) { }
		}

		void RestoreSaveGame()
		{	
			// The load runs asynchronously and reports back through BackupLoadingFinished.
			SaveGameManager.Instance.LoadBackup( BackupLoadingFinished );
		}

		public void TestSave()
		{
			SaveTestPanel.GetComponent<TestSaveGamePanel>().Show( Vector3.zero );
		}

		void BackupLoadingFinished( PersistentPlayerData _data )
		{
			HideWaitingPanel();

			// A null result (no backup, or it failed to load) keeps the current progress. Saved
			// dialogs and achievements are cleared only when a backup actually loaded.
			if( _data != null )
			{
				Game.Instance.Player.PersistentData = _data;
				StoryManager.Instance.RemoveSavedTriggeredDialogs();
				AchievementManager.Instance.RemoveSavedAchievements();
			}

			// Runs whether or not a backup loaded, so the controls always match the data currently
			// in use.
			UpdatePersistentData();
		}

		public void OnChangePowerSaveToggle()
		{
			MasterAudio.PlaySoundAndForget( "ui_button" );
			Game.Instance.Player.PersistentData.PowerSave = PowerSaveToggle.isOn;
			Application.targetFrameRate = PowerSaveToggle.isOn ? MOBILE_FRAMERATE_BATTERY_SAVE : MOBILE_FRAMERATE_NOBATTERY_SAVE;
		}
        
		public void UploadTestLevel()
		{
			// Loads the test level from a Resources folder, and the upload needs a FileUploader
			// component on this same GameObject.
			TextAsset level = Resources.Load<TextAsset>( "Levels/" + LevelEditor.TEST_LEVEL_NAME );
			GetComponent<FileUploader>().StartUpload( level.bytes, FileUploaded );
		}

		void FileUploaded( bool _success )
		{
			// Shows the upload result in a native Android message box.
			MNAndroidNative.showMessage( "FileUploader", _success ? "file sucessfully uploaded" : "file failed to upload" );
		}
        
		void Start()
		{
			BottomNavigation bottomNav = GetComponentInChildren<BottomNavigation>();
            
			bottomNav.InitButtons( m_buttonMethodsToInit );
			bottomNav.ShowButtons();            

			VersionNumber.text = "V1.0.8.64";
		}

		void ShowWaitingPanel()
		{
			WaitingPanel.gameObject.SetActive( true );
			// Alpha is reset to 0 so the fade always starts from transparent, even after an
			// interrupted hide.
			WaitingPanel.alpha = 0f;
			WaitingPanel.DOFade( 1, 0.25f );
		}

		void HideWaitingPanel()
		{
			WaitingPanel.DOFade( 0, 0.25f ).OnComplete( () =>
			{
				// The panel is deactivated only after the fade-out finishes, so it stays visible
				// while it fades.
				WaitingPanel.gameObject.SetActive( false );
			} );
		}

		void OnEnable()
		{
			AchievementManager.Instance.RevealAchievement( "CgkI-tyai7EKEAIQFw" );
			// The sliders are set from the audio system first, and then the two OnChange handlers
			// write those same values back and build the percentage labels. Each handler also
			// plays the slider sound when the screen opens.
			UpdatePersistentData();

			DebugPanel.SetActive( Debug.isDebugBuild );

			OnChangeMusicVolumeSlider();
			OnChangeSfxVolumeSlider();

			if( m_yesNoRequester == null )
			{
				m_yesNoRequester = Utils.InstantiateFromResource<YesNoRequesterPanel>( "UIPrefabs/UIStatePanels/SubPanels/YesNoRequesterPanel", transform, "YesNoRequester" );
				m_yesNoRequester.gameObject.SetActive( false );
				Utils.ResetItemTransform( m_yesNoRequester.transform );
				// Places the dialog 330 units below its anchor, after its transform has been
				// reset.
				m_yesNoRequester.rectTransform().anchoredPosition = new Vector3( 0, -330, 0 );
			}
		}

		void OnDisable()
		{
		}

		void UpdatePersistentData()
		{
			MusicVolumeSlider.value = AudioSystem.Instance.GetMusicVolume();
			SfxVolumeSlider.value = AudioSystem.Instance.GetSfxVolume();

			LeftHandedToggle.isOn = Game.Instance.Player.PersistentData.LeftHanded;
			BestQualityToggle.isOn = Game.Instance.Player.PersistentData.BestQuality;
			PowerSaveToggle.isOn = Game.Instance.Player.PersistentData.PowerSave;

			if( Debug.isDebugBuild )
				UpdateCurrencies();
		}

		public void OnChangeSfxVolumeSlider()
		{
			MasterAudio.PlaySoundAndForget( "ui_slider" );
			AudioSystem.Instance.SetSfxVolume( SfxVolumeSlider.value );
			SfxVolumeSliderLabel.text = ScriptLocalization.Get( "SFX Volume:" ) + (int) ( SfxVolumeSlider.value * 100 ) + "%";
		}

		void UpdateCurrencies()
		{	
			if( Debug.isDebugBuild )
			{
				PersistentPlayerData data = Game.Instance.Player.PersistentData;
				CurrencyLabel.text = data.SoftCurrency.ToString();
				StarsLabel.text = data.NumStarsEarned.ToString();
				int numDraws = 0;
				// Sums the draws across all gacha pools, so pools holding 2 and 3 draws show "Gear
				// Draws: 5".
				foreach( KeyValuePair<int, ObscuredInt> keyValues in data.GachaDraws )
				{
					numDraws += keyValues.Value;
				}

				GearLabel.text = "Gear Draws: " + numDraws;
			}
		}
	    
        

	}

}
