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
		internal readonly IEnumerator m_Root;
		internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
		internal object m_Wait;
		internal int m_WaitFrame;
		internal float m_WaitUntil;
		internal int m_Serial;
		internal bool m_Done;

		internal Coroutine(MonoBehaviour _owner, IEnumerator _routine)
		{
			m_Owner = _owner;
			m_Root = _routine;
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

	public sealed class WaitForFixedUpdate : YieldInstruction
	{
	}

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current { get { return null; } }
		public bool MoveNext() { return keepWaiting; }
		public virtual void Reset() { }
	}

	public sealed class WaitForSecondsRealtime : CustomYieldInstruction
	{
		readonly float m_Until;
		public WaitForSecondsRealtime(float _seconds) { m_Until = Time.realtimeSinceStartup + _seconds; }
		public override bool keepWaiting { get { return Time.realtimeSinceStartup < m_Until; } }
	}

	public sealed class WaitUntil : CustomYieldInstruction
	{
		readonly System.Func<bool> m_Predicate;
		public WaitUntil(System.Func<bool> _predicate) { m_Predicate = _predicate; }
		public override bool keepWaiting { get { return !m_Predicate(); } }
	}

	public sealed class WaitWhile : CustomYieldInstruction
	{
		readonly System.Func<bool> m_Predicate;
		public WaitWhile(System.Func<bool> _predicate) { m_Predicate = _predicate; }
		public override bool keepWaiting { get { return m_Predicate(); } }
	}

	public class AsyncOperation : YieldInstruction
	{
	}
}
