// Stands in for the AdMob plug-in (GoogleMobileAds.Api): no ad is ever loaded and a load request is never answered.
using System;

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
		public static RewardBasedVideoAd Instance { get; } = new RewardBasedVideoAd();

		public event EventHandler<EventArgs> OnAdLoaded;
		public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
		public event EventHandler<EventArgs> OnAdStarted;
		public event EventHandler<Reward> OnAdRewarded;
		public event EventHandler<EventArgs> OnAdClosed;

		public bool IsLoaded()
		{
			return false;
		}

		/// <summary>
		/// No ad service can be reached: the request stays unanswered.
		/// </summary>
		public void LoadAd(AdRequest _request, string _adUnitId)
		{
		}

		public void Show()
		{
		}
	}
}
