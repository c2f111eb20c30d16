using I2.Loc;
using TMPro;
using UnityEngine;

namespace TorvaTec.UI
{
	/// <summary>
	/// Info on the selected planet: its name and the difficulty its next play has.
	/// </summary>
	public class PlanetInfo : MonoBehaviour
	{
		public TextMeshProUGUI NameLabel;
		public TextMeshProUGUI DifficultyLabel;

		public void Init(string _systemName, PlanetSystemData _planetData)
		{
			NameLabel.text = ScriptLocalization.Get(_systemName) + " " + ScriptLocalization.Get(_planetData.Name);

			// the next play is one above the best win, as PlanetSelectionPanel sets it
			PersistentPlayerData data = Game.Instance.Player.PersistentData;
			int difficulty = 0;
			if (data.LevelDifficulty.ContainsKey(_planetData.Id))
			{
				difficulty = Mathf.Min(data.LevelDifficulty[_planetData.Id] + 1, _planetData.Difficulties - 1);
			}
			if (_planetData.Elite)
			{
				difficulty += Game.ELITE_DIFFICULTY;
			}
			DifficultyLabel.text = Game.Instance.GetDifficultyText(difficulty);
		}
	}
}
