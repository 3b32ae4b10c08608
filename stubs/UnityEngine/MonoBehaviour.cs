// Stand-in for the Unity engine (UnityEngine): MonoBehaviour, coroutines and the yield instructions.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		internal readonly List<Coroutine> coroutines = new List<Coroutine>();

		/// <summary>
		/// The routine starts even on an inactive object in this stub, whereas Unity refuses to
		/// start a coroutine there and logs an error.
		/// </summary>
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			var c = new Coroutine(this, routine);
			coroutines.Add(c);
			c.Step(false);
			return c;
		}
		public void StopCoroutine(Coroutine c) { if (c != null) { c.done = true; coroutines.Remove(c); } }
		public void StopAllCoroutines() { foreach (var c in coroutines) c.done = true; coroutines.Clear(); }
	}

	public class YieldInstruction { }
	public class CustomYieldInstruction : IEnumerator
	{
		public virtual bool keepWaiting => false;
		public object Current => null;
		public bool MoveNext() => keepWaiting;
		public void Reset() { }
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}
	public sealed class WaitForSecondsRealtime : CustomYieldInstruction
	{
		readonly float until;
		public WaitForSecondsRealtime(float seconds) { until = Time.realtimeSinceStartup + seconds; }
		public override bool keepWaiting => Time.realtimeSinceStartup < until;
	}
	public sealed class WaitForEndOfFrame : YieldInstruction { }
	public sealed class WaitUntil : CustomYieldInstruction
	{
		readonly Func<bool> predicate;
		public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
		public override bool keepWaiting => !predicate();
	}

	public sealed class Coroutine : YieldInstruction
	{
		readonly MonoBehaviour owner;
		readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		object waiting;
		float resumeAt;
		int lastFrame = -1;
		internal bool done;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; stack.Push(routine); }

		// Runs the routine until it yields something to wait for; endOfFrame tells whether this is the end-of-frame pass.
		internal void Step(bool endOfFrame)
		{
			if (done || (!endOfFrame && lastFrame == Time.frameCount)) return;
			if (waiting is WaitForEndOfFrame && !endOfFrame) return;
			if (waiting is WaitForSeconds && Time.time < resumeAt) return;
			if (waiting is Coroutine inner && !inner.done) return;
			if (!(waiting is WaitForEndOfFrame) && endOfFrame) return;
			waiting = null;
			lastFrame = Time.frameCount;
			while (stack.Count > 0)
			{
				var top = stack.Peek();
				bool more;
				try { more = top.MoveNext(); }
				catch (Exception e)
				{
					// As Unity: the exception is logged and the coroutine ends; the frame goes on.
					Debug.LogException(e);
					stack.Clear();
					break;
				}
				if (!more)
				{
					stack.Pop();
					continue;
				}
				object current = top.Current;
				if (current is IEnumerator nested) { stack.Push(nested); continue; }
				waiting = current;
				if (current is WaitForSeconds w) resumeAt = Time.time + w.seconds;
				return;
			}
			done = true;
			owner.coroutines.Remove(this);
		}
	}
}
