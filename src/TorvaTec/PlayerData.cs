namespace TorvaTec
{
	/// <summary>
	/// One side of a level: the neutral cities, the human or a computer opponent. Id indexes the
	/// player colours and materials of the GraphicManager.
	/// </summary>
	public class PlayerData
	{
		public enum PlayerType
		{
			NEUTRAL,
			HUMAN,
			AI
		}

		public int Id { get; private set; }
		public PlayerType Type { get; private set; }
		/// <summary>
		/// One of AiControlData's type constants; -1 for players that are no AI.
		/// </summary>
		public int AiType { get; private set; }
		/// <summary>
		/// The gear whose cards a computer opponent plays; null for none.
		/// </summary>
		public GearData Gear { get; private set; }

		public PlayerData(int _id, PlayerType _type, int _aiType = -1, GearData _gear = null)
		{
			Id = _id;
			Type = _type;
			AiType = _aiType;
			Gear = _gear;
		}

		public bool IsNeutral()
		{
			return Type == PlayerType.NEUTRAL;
		}

		public bool IsHuman()
		{
			return Type == PlayerType.HUMAN;
		}

		public bool IsAi()
		{
			return Type == PlayerType.AI;
		}
	}
}
