// Stand-in for the engine's coroutines: yield null (next frame), WaitForSeconds (simulated time),
// WaitForSecondsRealtime, WaitUntil/WaitWhile, nested IEnumerators and other Coroutines.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float Seconds;
        public WaitForSeconds(float seconds) { Seconds = seconds; }
    }

    public sealed class WaitForSecondsRealtime : CustomYieldInstruction
    {
        readonly float _until;
        public WaitForSecondsRealtime(float seconds) { _until = Time.unscaledTime + seconds; }
        public override bool keepWaiting => Time.unscaledTime < _until;
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> _p;
        public WaitUntil(Func<bool> predicate) { _p = predicate; }
        public override bool keepWaiting => !_p();
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> _p;
        public WaitWhile(Func<bool> predicate) { _p = predicate; }
        public override bool keepWaiting => _p();
    }

    public sealed class Coroutine : YieldInstruction
    {
        readonly MonoBehaviour _owner;
        readonly Stack<IEnumerator> _stack = new();
        float _waitUntil = -1f;
        Coroutine _waitFor;
        internal readonly IEnumerator Root;
        internal bool Done { get; private set; }

        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { _owner = owner; Root = routine; _stack.Push(routine); }

        internal void Stop() => Done = true;

        /// <summary>Advances the coroutine by one frame: to its next yield, unless it is still waiting.</summary>
        internal void Step()
        {
            if (Done) return;
            if (_waitUntil >= 0f) { if (Time.time < _waitUntil) return; _waitUntil = -1f; }
            if (_waitFor != null) { if (!_waitFor.Done) return; _waitFor = null; }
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
                    case WaitForSeconds w: _waitUntil = Time.time + w.Seconds; return;
                    case Coroutine c: _waitFor = c; if (!c.Done) return; _waitFor = null; continue;
                    case CustomYieldInstruction y: if (y.keepWaiting) { _stack.Push(y); return; } continue;
                    case IEnumerator e: _stack.Push(e); continue;
                    default: return;
                }
            }
            Done = true;
        }

        internal MonoBehaviour Owner => _owner;
    }
}
