// Stand-in for Unity's asset types (TextAsset, Texture, Sprite, Material, Shader, Mesh): blank assets that keep what is set on them.
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		readonly byte[] m_Bytes;

		internal TextAsset(byte[] _bytes) { m_Bytes = _bytes; }

		public string text
		{
			get
			{
				int start = m_Bytes.Length >= 3 && m_Bytes[0] == 0xEF && m_Bytes[1] == 0xBB && m_Bytes[2] == 0xBF ? 3 : 0;
				return Encoding.UTF8.GetString(m_Bytes, start, m_Bytes.Length - start);
			}
		}

		public byte[] bytes { get { return m_Bytes; } }

		public override string ToString() { return text; }
	}

	public class Texture : Object
	{
	}

	public class Sprite : Object
	{
		/// <summary>
		/// Every sprite gets a fixed 64 by 64 rectangle, where Unity gives the sprite's own area in
		/// its texture.
		/// </summary>
		public Rect rect { get { return new Rect(0f, 0f, 64f, 64f); } }
	}

	public class Shader : Object
	{
		static readonly Dictionary<string, object> s_Globals = new Dictionary<string, object>();

		public static void SetGlobalColor(string _name, Color _value) { s_Globals[_name] = _value; }
		internal static void ResetGlobals() { s_Globals.Clear(); }
	}

	public class Material : Object
	{
		readonly Dictionary<string, object> m_Properties = new Dictionary<string, object>();

		public Material() { }

		public Material(Material _source)
		{
			name = _source.name;
			foreach (KeyValuePair<string, object> pair in _source.m_Properties)
				m_Properties[pair.Key] = pair.Value;
		}

		/// <summary>
		/// Unlike Unity's, this colour cannot be read back here. It only writes _Color.
		/// </summary>
		public Color color { set { SetColor("_Color", value); } }

		public void SetColor(string _name, Color _value) { m_Properties[_name] = _value; }
		public Color GetColor(string _name) { object v; return m_Properties.TryGetValue(_name, out v) && v is Color ? (Color)v : Color.white; }
		public void SetFloat(string _name, float _value) { m_Properties[_name] = _value; }
		public float GetFloat(string _name) { object v; return m_Properties.TryGetValue(_name, out v) && v is float ? (float)v : 0f; }
	}

	public class Mesh : Object
	{
	}
}
