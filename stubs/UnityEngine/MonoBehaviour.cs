// Stand-in for Unity's MonoBehaviour and Coroutine: messages found by name, and coroutines stepped once a frame. Not Unity's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		internal bool started;
		static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (!gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
				return null;
			}
			return Coroutine.Start(this, routine);
		}

		public void StopAllCoroutines() { Coroutine.StopAll(this); }

		// Calls the most derived parameterless method of that name, at any access level; an exception is logged.
		internal override void Message(string message)
		{
			Type type = GetType();
			if (!messages.TryGetValue((type, message), out MethodInfo method))
			{
				for (Type t = type; method == null && t != typeof(MonoBehaviour); t = t.BaseType)
					method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
						null, Type.EmptyTypes, null);
				messages[(type, message)] = method;
			}
			if (method == null) return;
			try { method.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null); }
			catch (Exception e) { Debug.LogError(e); }
		}
	}

	// A running coroutine: `yield return null` resumes next frame, a WWW once it isDone, an IEnumerator runs nested until it ends.
	public sealed class Coroutine
	{
		internal static readonly List<Coroutine> Running = new List<Coroutine>();
		readonly Component owner;
		readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		object waitingFor;
		int steppedInFrame;
		bool done;

		Coroutine(Component owner, IEnumerator routine) { this.owner = owner; stack.Push(routine); }

		internal static Coroutine Start(Component owner, IEnumerator routine)
		{
			var co = new Coroutine(owner, routine);
			Running.Add(co);
			co.Step();   // runs to its first yield at once
			return co;
		}

		internal static void StopAll(Component owner)
		{
			foreach (Coroutine co in Running) if (ReferenceEquals(co.owner, owner)) co.done = true;
		}

		// Host.Frame: each coroutine not already stepped this frame moves on.
		internal static void ResumeAll()
		{
			foreach (Coroutine co in Running.ToArray())
				if (!co.done && co.steppedInFrame < Host.frameCount) co.Step();
			Running.RemoveAll(co => co.done);
		}

		void Step()
		{
			steppedInFrame = Host.frameCount;
			while (!done)
			{
				if (waitingFor is WWW www && !www.isDone) return;
				waitingFor = null;
				IEnumerator top = stack.Peek();
				bool more;
				try { more = top.MoveNext(); }
				catch (Exception e) { Debug.LogError(e); done = true; return; }
				if (done) return;   // stopped from inside
				if (!more)
				{
					stack.Pop();
					done = stack.Count == 0;
					continue;
				}
				if (top.Current is IEnumerator nested) { stack.Push(nested); continue; }
				waitingFor = top.Current;
				return;
			}
		}
	}
}
