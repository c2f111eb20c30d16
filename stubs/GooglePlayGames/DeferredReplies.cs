// Stands in for the network between the game and the service stand-ins (Play Games, Game Center, billing, ads): a reply arrives on a later frame.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GooglePlayGames
{
	internal static class DeferredReplies
	{
		private static readonly List<KeyValuePair<int, Action>> m_replies = new List<KeyValuePair<int, Action>>();

		static DeferredReplies()
		{
			EngineLoop.FrameUpdate += Deliver;
			EngineLoop.ResetEvent += m_replies.Clear;
		}

		/// <summary>
		/// Runs _reply during the first frame after the current one.
		/// </summary>
		public static void Post(Action _reply)
		{
			m_replies.Add(new KeyValuePair<int, Action>(Time.frameCount, _reply));
		}

		private static void Deliver()
		{
			List<KeyValuePair<int, Action>> due = m_replies.FindAll(_reply => _reply.Key < Time.frameCount);
			m_replies.RemoveAll(_reply => _reply.Key < Time.frameCount);
			foreach (KeyValuePair<int, Action> reply in due)
			{
				try
				{
					reply.Value();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
			}
		}
	}
}
