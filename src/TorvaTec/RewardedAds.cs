/*
 * Shows rewarded video ads and reports the outcome through one stored callback. Unity Ads is tried
 * first and the AdMob rewarded video is the fallback. Start subscribes to the AdMob events, and
 * ShowRewardedAd stores the callback before it shows whichever network is ready. A Unity result
 * arrives in UnityAdCallback, while an AdMob result arrives through the OnAdRewarded and
 * OnAdClosedRewarded events. The m_caching flag allows only one AdMob load at a time, and the
 * loaded and failed events clear it. Music and SFX are muted while an AdMob ad plays and restored
 * afterwards.
 */
using System;
using UnityEngine;
using GoogleMobileAds.Api;
using UnityEngine.Advertisements;
using I2.Loc;
using UnityEngine.UI;
using TMPro;
using GarneRa.utility;
using TorvaTec.Story;

namespace TorvaTec
{
    public class RewardedAds : MonoBehaviour
    {
        public static readonly string FAILED_TEXT = "Sorry, the ad could not be shown correctly!";
        /// <summary>
        /// Used as a localization term in GetSuccessText, so each translation must keep the {0}
        /// slot for the ad count.
        /// </summary>
        static readonly string SUCCESS_TEXT = "Thank you for the support! Watch {0} more ads to unlock paid mode";
        static readonly string SUCCESS_TEXT_AMAZON = "Thank you for the support!";
        public static readonly Color SUCCESS_COLOR = Utils.HexToColor( 0x3cb34aff );
        public static readonly Color FAILED_COLOR = Utils.HexToColor( 0xf64c3fff );

        static private RewardedAds m_instance = null;

        static public RewardedAds Instance
        {
            get
            { 
                // Lazy lookup: FindObjectOfType scans the scene on every access until an instance
                // is found, and the result is null if the scene has none.
                return (m_instance == null) ? ( m_instance = FindObjectOfType<RewardedAds>() ) : m_instance; 
            }
        }

        /// <summary>
        /// Picked in CacheRewardedVideo: the iPhone player uses the iOS id and every other platform
        /// uses the Android id.
        /// </summary>
        public string RewaredVideoIdiOS;
        public string RewaredVideoIdAndroid;

        /// <summary>
        /// The Unity Ads placement, used both for the readiness check and for Show.
        /// </summary>
        string m_unityZoneId = "rewardedVideo";
        /// <summary>
        /// There is only one pending callback, so a second ShowRewardedAd call replaces the first
        /// one's callback.
        /// </summary>
        Action<bool> m_successCallback;
        /// <summary>
        /// True from LoadAd until AdMob raises its loaded or failed event, and it blocks duplicate
        /// load requests in between.
        /// </summary>
        bool m_caching = false;


        // for volume reset
        float m_musicVolume;
        /// <summary>
        /// Captured when an AdMob ad starts and written back when it rewards or closes.
        /// </summary>
        float m_sfxVolume;

        void Start()
        {
            RewardBasedVideoAd.Instance.OnAdStarted += OnAdStartedRewarded;
            RewardBasedVideoAd.Instance.OnAdClosed += OnAdClosedRewarded;
            RewardBasedVideoAd.Instance.OnAdRewarded += OnAdRewarded;
            RewardBasedVideoAd.Instance.OnAdFailedToLoad += OnRewardedVideoFailedToLoad;
            RewardBasedVideoAd.Instance.OnAdLoaded += OnRewardedVideoAdLoaded;
            m_caching = false;
        }

        public static string GetSuccessText()
        {		
            // Rounded up. If 10 points are still needed and each ad gives 3, the text asks for 4
            // more ads.
            int pointsNeededForPays = ( int ) GachaManager.NeededPointsForPaidMode - ( int ) Game.Instance.Player.PersistentData.PointsForPaidMode;
            // Needs a non-zero PointsForWatchingAd. When the points needed are exactly met, the
            // count is 0: with 3 per ad, (0 + 3 - 1) / 3 = 0.
            int watchAmount = ( pointsNeededForPays + ( int ) GachaManager.PointsForWatchingAd - 1 ) / ( int ) GachaManager.PointsForWatchingAd;

            return string.Format( ScriptLocalization.Get( SUCCESS_TEXT ), watchAmount );	
        }

        /// <summary>
        /// The callback is stored first, because every result path reads m_successCallback instead
        /// of taking it as a parameter.
        /// </summary>
        public void ShowRewardedAd( Action<bool> _successCallback )
        {
            m_successCallback = _successCallback;

            if( !AdsAvailable() )
            {
                Debug.Log( "not playing ads, as they are not ready!" );
                // AdsAvailable has already started a load on this path, and the m_caching guard
                // makes this second call return early while that load runs.
                CacheRewardedVideo();
                if( m_successCallback != null )
                    m_successCallback( false );
                
                // Cleared so that no later AdMob event can report a result for this request.
                m_successCallback = null;
                return;
            }
            // Unity Ads wins whenever it is ready, and AdMob is shown only if Unity is not ready.
            if( Advertisement.IsReady( m_unityZoneId ) )
            {
                var options = new ShowOptions { resultCallback = UnityAdCallback };
                Advertisement.Show( m_unityZoneId, options );
                Debug.Log( "playing  unity video" );
            }
            else if( RewardBasedVideoAd.Instance.IsLoaded() )
            {
                // The outcome arrives later through the AdMob events subscribed in Start, not
                // through a return value.
                RewardBasedVideoAd.Instance.Show();
                Debug.Log( "playing admod video" );
            }
        }

        void UnityAdCallback( ShowResult _result )
        {
            // Finished reports true, while Failed and Skipped both report false.
            switch( _result )
            {
                case ShowResult.Finished:
                    if( m_successCallback != null )
                        m_successCallback( true );
                    TrackAd( true );
                    break;
                case ShowResult.Failed:
                case ShowResult.Skipped:
                    if( m_successCallback != null )
                        m_successCallback( false );
                    TrackAd( false );
                    break;
            }

            // Preloads the AdMob fallback so that the next request has an ad ready.
            CacheRewardedVideo();
        }
			
        /// <summary>
        /// Logs an analytics event labelled with the current game state name, with a value of 1 on
        /// success and 0 on failure.
        /// </summary>
        void TrackAd( bool _success )
        {
            if( _success )
                GoogleAnalyticsV4.instance.LogEvent( "GameEvent", "WatchedAddFinished", Game.Instance.GameFsm.GetStateName(), 1);
            else
                GoogleAnalyticsV4.instance.LogEvent( "GameEvent", "WatchedAddFailed", Game.Instance.GameFsm.GetStateName(), 0);
        }

        /// <summary>
        /// Only checks readiness and never shows an ad, but when neither network is ready it also
        /// starts an AdMob load.
        /// </summary>
        public bool AdsAvailable()
        {
            bool available = Advertisement.IsReady( m_unityZoneId );

            if( available )
                return true;

            available = RewardBasedVideoAd.Instance.IsLoaded();

            if( available )
                return true;

            CacheRewardedVideo();
            return false;
        }

        public void CacheRewardedVideo()
        {
            // Three guards run in order: the device is offline, an ad is already loaded, or a load
            // is already in flight.
            if( Application.internetReachability == NetworkReachability.NotReachable )
                return;

            if( RewardBasedVideoAd.Instance.IsLoaded ())
                return;

            if( m_caching )
                return;
			
            // Set before LoadAd so that a call arriving during the request returns at the
            // m_caching guard.
            m_caching = true;
            RewardBasedVideoAd.Instance.LoadAd( CreateAdRequest(), Application.platform == RuntimePlatform.IPhonePlayer ? RewaredVideoIdiOS : RewaredVideoIdAndroid );
        }

        void OnRewardedVideoFailedToLoad( object _sender, AdFailedToLoadEventArgs _event )
        {
            if( Debug.isDebugBuild )
                Debug.Log( "ADMOB - OnRewardedVideoFailedToLoad - " + _event.Message );

            m_caching = false;

            // Retries at once while the device reports a connection, so each failure issues
            // another load request.
            if( Application.internetReachability != NetworkReachability.NotReachable )
                CacheRewardedVideo();
		}

        void OnRewardedVideoAdLoaded( object _sender, EventArgs _event )
        {
            if( Debug.isDebugBuild )
                Debug.Log( "ADMOB - OnRewardedVideo Successfully loaded" );

            m_caching = false;
        }

        void OnAdClosedRewarded( object _sender, EventArgs _event )
        {
            //reset volume!
            AudioSystem.Instance.SetMusicVolume( m_musicVolume );
            AudioSystem.Instance.SetSfxVolume( m_sfxVolume );

            // The reward clears the callback, so only an ad closed without it counts as failed.
            if( m_successCallback != null )
                TrackAd( false );
        }

        void OnAdStartedRewarded( object _sender, EventArgs _event )
        {
            // The current levels are saved before muting, otherwise the restore would write back
            // 0.
            m_musicVolume = AudioSystem.Instance.GetMusicVolume();
            m_sfxVolume = AudioSystem.Instance.GetSfxVolume();

            AudioSystem.Instance.SetMusicVolume( 0 );
            AudioSystem.Instance.SetSfxVolume( 0 );
        }

        void OnAdRewarded( object _sender, Reward _reward )
        {
            //reset volume!
            AudioSystem.Instance.SetMusicVolume( m_musicVolume );
            AudioSystem.Instance.SetSfxVolume( m_sfxVolume );

            if( m_successCallback != null )
                m_successCallback( true );

            // Cleared after the call so that the following close event does not log a failure.
            m_successCallback = null;
            TrackAd( true );
        }

        AdRequest CreateAdRequest()
        {
            // An empty request with no targeting options.
            return new AdRequest.Builder().Build();
        }
    }
}
