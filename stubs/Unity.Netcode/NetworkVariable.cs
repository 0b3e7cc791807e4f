// Stand-in for the package (Netcode for GameObjects): networked values and lists. They hold their
// value in this process and raise their change events; nothing is copied to other processes.
using System.Collections.Generic;

namespace Unity.Netcode
{
    public enum NetworkVariableReadPermission { Everyone }
    public enum NetworkVariableWritePermission { Server, Owner }

    public class NetworkVariable<T>
    {
        public delegate void OnValueChangedDelegate(T previousValue, T newValue);

        T _value;

        public NetworkVariable(T value = default,
            NetworkVariableReadPermission readPerm = NetworkVariableReadPermission.Everyone,
            NetworkVariableWritePermission writePerm = NetworkVariableWritePermission.Server)
        {
            _value = value;   // one process: nobody else reads or writes, so the permissions change nothing
        }

        /// <summary>Called with (previous, current) when the value changes.</summary>
        public OnValueChangedDelegate OnValueChanged;

        public T Value
        {
            get => _value;
            set
            {
                if (EqualityComparer<T>.Default.Equals(_value, value)) return;
                var previous = _value;
                _value = value;
                OnValueChanged?.Invoke(previous, value);
            }
        }
    }

    public class NetworkList<T>
    {
        readonly List<T> _items = new();

        public int Count => _items.Count;
        public void Add(T item) => _items.Add(item);
        public void RemoveAt(int index) => _items.RemoveAt(index);

        public T this[int index]
        {
            get => _items[index];
            set => _items[index] = value;
        }
    }
}
