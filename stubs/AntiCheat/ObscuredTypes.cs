// Stands in for Anti-Cheat Toolkit's obscured types (CodeStage.AntiCheat.ObscuredTypes): each value is kept XOR-masked with its own crypto key.
using System;

namespace CodeStage.AntiCheat.ObscuredTypes
{
	/// <summary>
	/// These types only mask their values; the toolkit's obscured types can also report a changed
	/// value to its ObscuredCheatingDetector, which nothing in this stub does.
	/// </summary>
	internal static class ObscuredKeys
	{
		internal const int DEFAULT_KEY = 444444;
		private static readonly Random s_random = new Random();

		internal static int NewKey()
		{
			lock (s_random)
				return s_random.Next(1, int.MaxValue);
		}
	}

	/// <summary>
	/// No Equals is overridden here, so the default struct comparison checks the key and the masked
	/// value: after RandomizeCryptoKey two equal numbers compare unequal, while the toolkit's
	/// ObscuredInt compares the decrypted values.
	/// </summary>
	[Serializable]
	public struct ObscuredInt
	{
		private int m_currentCryptoKey;
		private int m_hiddenValue;

		private ObscuredInt(int _value)
		{
			m_currentCryptoKey = ObscuredKeys.DEFAULT_KEY;
			m_hiddenValue = _value ^ m_currentCryptoKey;
		}

		public void RandomizeCryptoKey()
		{
			int value = this;
			m_currentCryptoKey = ObscuredKeys.NewKey();
			m_hiddenValue = value ^ m_currentCryptoKey;
		}

		public static implicit operator ObscuredInt(int _value) { return new ObscuredInt(_value); }
		public static implicit operator int(ObscuredInt _value) { return _value.m_hiddenValue ^ _value.m_currentCryptoKey; }
		public static ObscuredInt operator ++(ObscuredInt _value) { return (int)_value + 1; }

		public override string ToString() { return ((int)this).ToString(); }
	}

	[Serializable]
	public struct ObscuredFloat
	{
		private int m_currentCryptoKey;
		private int m_hiddenValue;

		private ObscuredFloat(float _value)
		{
			m_currentCryptoKey = ObscuredKeys.DEFAULT_KEY;
			m_hiddenValue = BitConverter.SingleToInt32Bits(_value) ^ m_currentCryptoKey;
		}

		public static implicit operator ObscuredFloat(float _value) { return new ObscuredFloat(_value); }
		public static implicit operator float(ObscuredFloat _value) { return BitConverter.Int32BitsToSingle(_value.m_hiddenValue ^ _value.m_currentCryptoKey); }

		public override string ToString() { return ((float)this).ToString(); }
	}

	[Serializable]
	public struct ObscuredBool
	{
		private int m_currentCryptoKey;
		private int m_hiddenValue;

		private ObscuredBool(bool _value)
		{
			m_currentCryptoKey = ObscuredKeys.DEFAULT_KEY;
			m_hiddenValue = (_value ? 1 : 0) ^ m_currentCryptoKey;
		}

		public static implicit operator ObscuredBool(bool _value) { return new ObscuredBool(_value); }
		public static implicit operator bool(ObscuredBool _value) { return (_value.m_hiddenValue ^ _value.m_currentCryptoKey) != 0; }

		public override string ToString() { return ((bool)this).ToString(); }
	}

	[Serializable]
	public sealed class ObscuredString
	{
		private string m_currentCryptoKey;
		private char[] m_hiddenValue;

		private ObscuredString(string _value)
		{
			m_currentCryptoKey = ObscuredKeys.DEFAULT_KEY.ToString();
			m_hiddenValue = Mask(_value, m_currentCryptoKey);
		}

		private static char[] Mask(string _value, string _key)
		{
			char[] chars = _value.ToCharArray();
			for (int i = 0; i < chars.Length; ++i)
				chars[i] = (char)(chars[i] ^ _key[i % _key.Length]);
			return chars;
		}

		public static implicit operator ObscuredString(string _value) { return _value == null ? null : new ObscuredString(_value); }
		public static implicit operator string(ObscuredString _value) { return ReferenceEquals(_value, null) ? null : new string(Mask(new string(_value.m_hiddenValue), _value.m_currentCryptoKey)); }

		public override bool Equals(object _other) { return _other is ObscuredString && (string)(ObscuredString)_other == (string)this; }
		public override int GetHashCode() { return ((string)this).GetHashCode(); }
		public override string ToString() { return this; }
	}
}
