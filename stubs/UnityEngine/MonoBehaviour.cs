// Part of a stand-in for the Unity engine: MonoBehaviour and coroutines.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        /// <summary>Runs routine at once up to its first yield; Player.RunFrame steps it after that.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var co = new Coroutine(this, routine);
            co.Run();
            if (!co.done) Player.coroutines.Add(co);
            return co;
        }

        internal override void OnCloned() { started = false; }
    }

    public sealed class Coroutine
    {
        private readonly MonoBehaviour owner;
        private readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        private object wait;
        internal bool done;
        internal readonly int frame;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            frame = Player.frameCount;
            if (routine != null) stack.Push(routine);
        }

        /// <summary>One frame's step: resumes when what it waits for is over.</summary>
        internal void Step()
        {
            if (done) return;
            if (!owner) { done = true; return; }
            WWW www = wait as WWW;
            if (www != null && !www.isDone) return;
            wait = null;
            Run();
        }

        /// <summary>Runs up to the next yield that must wait; nested enumerators run inline.</summary>
        internal void Run()
        {
            try
            {
                while (stack.Count > 0)
                {
                    if (!owner) break;
                    IEnumerator top = stack.Peek();
                    if (!top.MoveNext()) { stack.Pop(); continue; }
                    object y = top.Current;
                    IEnumerator nested = y as IEnumerator;
                    if (nested != null) { stack.Push(nested); continue; }
                    wait = y;
                    return;
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
            stack.Clear();
            done = true;
        }
    }
}
