// Stand-in for the engine's coroutines: yield null (next frame), WaitForSecondsRealtime and nested
// IEnumerators.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }

    public sealed class WaitForSecondsRealtime : CustomYieldInstruction
    {
        readonly float _until;
        public WaitForSecondsRealtime(float seconds) { _until = Time.unscaledTime + seconds; }
        public override bool keepWaiting => Time.unscaledTime < _until;
    }

    public sealed class Coroutine
    {
        readonly Stack<IEnumerator> _stack = new();
        internal bool Done { get; private set; }
        /// <summary>The frame it started in: it ran to its first yield then, and goes on from the next.</summary>
        internal readonly int Frame = Time.frameCount;

        internal Coroutine(IEnumerator routine) { _stack.Push(routine); }

        internal void Stop() => Done = true;

        /// <summary>Advances the coroutine by one frame: to its next yield, unless it is still waiting.</summary>
        internal void Step()
        {
            if (Done) return;
            while (_stack.Count > 0)
            {
                var top = _stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); Done = true; return; }
                if (!more) { _stack.Pop(); continue; }
                switch (top.Current)
                {
                    case null: return;
                    case CustomYieldInstruction y: if (y.keepWaiting) { _stack.Push(y); return; } continue;
                    case IEnumerator e: _stack.Push(e); continue;
                    default: return;
                }
            }
            Done = true;
        }
    }
}
