// Stands in for Unity Ads (UnityEngine.Advertisements): no ad is ever ready; only a test's own call makes one ready and finishes it.
using System;
using GooglePlayGames;

namespace UnityEngine.Advertisements
{
	public enum ShowResult
	{
		Failed,
		Skipped,
		Finished
	}

	public class ShowOptions
	{
		public Action<ShowResult> resultCallback { get; set; }
	}

	public static class Advertisement
	{
		private static bool m_ready;
		private static ShowOptions m_showing;

		static Advertisement()
		{
			EngineLoop.ResetEvent += () =>
			{
				m_ready = false;
				m_showing = null;
			};
		}

		public static bool IsReady(string _placementId)
		{
			return m_ready;
		}

		/// <summary>
		/// An ad that is not ready fails on the next frame.
		/// </summary>
		public static void Show(string _placementId, ShowOptions _showOptions)
		{
			if (!m_ready)
			{
				DeferredReplies.Post(() => _showOptions?.resultCallback?.Invoke(ShowResult.Failed));
				return;
			}
			m_ready = false;
			m_showing = _showOptions ?? new ShowOptions();
		}

		/// <summary>
		/// Test only: an ad is ready on every placement.
		/// </summary>
		public static void TestMakeReady()
		{
			m_ready = true;
		}

		/// <summary>
		/// Test only: the ad being shown ends with _result.
		/// </summary>
		public static void TestFinish(ShowResult _result)
		{
			ShowOptions showing = m_showing;
			m_showing = null;
			showing?.resultCallback?.Invoke(_result);
		}
	}
}
