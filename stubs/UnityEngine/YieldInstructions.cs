// Stand-in for Unity's coroutine yield types: YieldInstruction, Coroutine, WaitForSeconds, WaitForEndOfFrame, CustomYieldInstruction, AsyncOperation.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction
	{
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour m_Owner;
		internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
		internal object m_Wait;
		internal int m_WaitFrame;
		internal float m_WaitUntil;
		internal int m_Serial;
		internal bool m_Done;

		internal Coroutine(MonoBehaviour _owner, IEnumerator _routine)
		{
			m_Owner = _owner;
			m_Stack.Push(_routine);
		}
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float m_Seconds;
		public WaitForSeconds(float _seconds) { m_Seconds = _seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current { get { return null; } }
		public bool MoveNext() { return keepWaiting; }
		public virtual void Reset() { }
	}

	/// <summary>
	/// Unity's AsyncOperation offers isDone and progress; this stub has no members at all.
	/// </summary>
	public class AsyncOperation : YieldInstruction
	{
	}
}
