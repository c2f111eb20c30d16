// Stands in for Amazon GameCircle achievements (AGSAchievementsClient, AGSUpdateAchievementResponse): the answer event the game listens to; the game sends no request, so none is raised.
using System;

public class AGSUpdateAchievementResponse
{
	public string achievementId { get; }
	public string error { get; }
}

public static class AGSAchievementsClient
{
	public static event Action<AGSUpdateAchievementResponse> UpdateAchievementCompleted;
}
