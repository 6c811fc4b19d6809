// Stand-in for the Unity engine (UnityEngine): Coroutine, YieldInstruction and WaitForSeconds. Not Unity's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>Something a coroutine can yield to wait.</summary>
	public class YieldInstruction
	{
	}

	/// <summary>Waits that many seconds of scaled game time.</summary>
	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;

		public WaitForSeconds(float seconds)
		{
			this.seconds = seconds;
		}
	}

	/// <summary>A running coroutine; yielding it waits for its end.</summary>
	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal IEnumerator root;
		internal string methodName;
		internal bool done;
		readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		int resumeFrame;
		double resumeTime = double.NegativeInfinity;
		Coroutine waitFor;

		internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			if (routine == null)
			{
				return null;
			}
			if (!owner.gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
				return null;
			}
			var c = new Coroutine { owner = owner, root = routine, methodName = methodName };
			c.stack.Push(routine);
			Host.coroutines.Add(c);
			c.Step();
			return c;
		}

		internal static Coroutine StartByName(MonoBehaviour owner, string methodName, object value, bool hasValue)
		{
			for (Type t = owner.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
			{
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					int n = m.GetParameters().Length;
					if (m.Name == methodName && (n == 0 || (n == 1 && hasValue)) && typeof(IEnumerator).IsAssignableFrom(m.ReturnType))
					{
						var routine = (IEnumerator)m.Invoke(owner, n == 0 ? null : new[] { value });
						return Start(owner, routine, methodName);
					}
				}
			}
			Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
			return null;
		}

		internal void Stop()
		{
			done = true;
			stack.Clear();
			Host.coroutines.Remove(this);
		}

		/// <summary>True when the wait is over in the current frame.</summary>
		internal bool Ready
		{
			get
			{
				if (waitFor != null)
				{
					return waitFor.done;
				}
				return Time.frameCount >= resumeFrame && Time.timeD + 1e-5 >= resumeTime;
			}
		}

		/// <summary>Runs on until the next yield that waits.</summary>
		internal void Step()
		{
			waitFor = null;
			while (stack.Count > 0)
			{
				IEnumerator top = stack.Peek();
				bool moved;
				try
				{
					moved = top.MoveNext();
				}
				catch (Exception e)
				{
					Debug.Report(e);
					Stop();
					return;
				}
				if (done)
				{
					return;
				}
				if (!moved)
				{
					stack.Pop();
					continue;
				}
				object y = top.Current;
				if (y is IEnumerator nested)
				{
					stack.Push(nested);
					continue;
				}
				if (y is Coroutine other)
				{
					if (!other.done)
					{
						waitFor = other;
						return;
					}
					continue;
				}
				resumeFrame = Time.frameCount + 1;
				resumeTime = y is WaitForSeconds w ? Time.timeD + w.seconds : double.NegativeInfinity;
				return;
			}
			Stop();
		}
	}
}
