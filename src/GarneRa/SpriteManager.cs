using UnityEngine;

namespace GarneRa
{
	/// <summary>
	/// Hands out the game's sprites by name; they are loaded from Resources under SPRITE_PATH.
	/// </summary>
	public class SpriteManager
	{
		public const string SPRITE_PATH = "Sprites/";

		public static SpriteManager Instance
		{
			get { return m_instance ?? (m_instance = new SpriteManager()); }
		}

		private static SpriteManager m_instance;

		/// <summary>
		/// Null when no sprite of that name exists.
		/// </summary>
		public Sprite GetSprite(string _name)
		{
			return Resources.Load<Sprite>(SPRITE_PATH + _name);
		}
	}
}
