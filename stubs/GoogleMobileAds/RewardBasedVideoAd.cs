// Stands in for the AdMob plug-in (GoogleMobileAds.Api): no ad is ever loaded and a load request is never answered; only a test's own call loads and finishes one.
using System;
using GooglePlayGames;
using UnityEngine;

namespace GoogleMobileAds.Api
{
	public class AdRequest
	{
		public class Builder
		{
			public AdRequest Build()
			{
				return new AdRequest();
			}
		}
	}

	public class Reward : EventArgs
	{
	}

	public class AdFailedToLoadEventArgs : EventArgs
	{
		public string Message { get; set; }
	}

	public class RewardBasedVideoAd
	{
		private static RewardBasedVideoAd m_instance;

		static RewardBasedVideoAd()
		{
			EngineLoop.ResetEvent += () => m_instance = null;
		}

		public static RewardBasedVideoAd Instance
		{
			get { return m_instance ?? (m_instance = new RewardBasedVideoAd()); }
		}

		public event EventHandler<EventArgs> OnAdLoaded;
		public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
		public event EventHandler<EventArgs> OnAdStarted;
		public event EventHandler<Reward> OnAdRewarded;
		public event EventHandler<EventArgs> OnAdClosed;

		private bool m_loaded;
		private bool m_showing;

		public bool IsLoaded()
		{
			return m_loaded;
		}

		/// <summary>
		/// No ad service can be reached: the request stays unanswered.
		/// </summary>
		public void LoadAd(AdRequest _request, string _adUnitId)
		{
		}

		public void Show()
		{
			if (!m_loaded)
			{
				return;
			}
			m_loaded = false;
			m_showing = true;
			DeferredReplies.Post(() => OnAdStarted?.Invoke(this, EventArgs.Empty));
		}

		/// <summary>
		/// Test only: an ad has loaded.
		/// </summary>
		public void TestMakeReady()
		{
			m_loaded = true;
			OnAdLoaded?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Test only: the ad being shown ends, watched to the end (rewarded) or not, and closes.
		/// </summary>
		public void TestFinish(bool _rewarded)
		{
			if (!m_showing)
			{
				return;
			}
			m_showing = false;
			if (_rewarded)
			{
				OnAdRewarded?.Invoke(this, new Reward());
			}
			OnAdClosed?.Invoke(this, EventArgs.Empty);
		}
	}
}
