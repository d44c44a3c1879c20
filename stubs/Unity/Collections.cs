// Stand-in for Unity.Collections and Unity.Jobs: native containers are structs over one shared store (copies see the
// same data; IsCreated is false for default and after Dispose); jobs run on the calling thread when scheduled.
using System;
using System.Collections.Generic;

namespace Unity.Collections
{
    public enum Allocator { Temp, TempJob, Persistent }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Parameter)] public class ReadOnlyAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class WriteOnlyAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class DeallocateOnJobCompletionAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class NativeDisableParallelForRestrictionAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class NativeFixedLengthAttribute : Attribute { public NativeFixedLengthAttribute(int length) { } }

    internal class Store<T>
    {
        public List<T> Items;
        public bool Disposed;
        public Store(List<T> items) { Items = items; }
    }

    public struct NativeArray<T> where T : struct
    {
        private Store<T> _store;
        /// <summary>
        /// The allocator is ignored. A Temp container here lives until it is disposed, whereas
        /// Unity frees Temp memory at the end of the frame.
        /// </summary>
        public NativeArray(int length, Allocator allocator) { _store = new Store<T>(new List<T>(new T[length])); }
        public NativeArray(T[] array, Allocator allocator) { _store = new Store<T>(new List<T>(array)); }
        public bool IsCreated => _store != null && !_store.Disposed;
        public int Length => _store.Items.Count;
        /// <summary>
        /// Reading or writing after Dispose still works here. Unity throws in that case in the
        /// editor, where its safety checks are on.
        /// </summary>
        public T this[int index] { get => _store.Items[index]; set => _store.Items[index] = value; }
        public T[] ToArray() => _store.Items.ToArray();
        public void Dispose() => _store.Disposed = true;
    }

    public struct NativeList<T> where T : struct
    {
        private Store<T> _store;
        public NativeList(Allocator allocator) { _store = new Store<T>(new List<T>()); }
        public bool IsCreated => _store != null && !_store.Disposed;
        public int Length => _store.Items.Count;
        public T this[int index] { get => _store.Items[index]; set => _store.Items[index] = value; }
        public void Add(T value) => _store.Items.Add(value);
        public void Clear() => _store.Items.Clear();
        public void Dispose() => _store.Disposed = true;
    }

    public struct NativeQueue<T> where T : struct
    {
        private Store<T> _store;
        public NativeQueue(Allocator allocator) { _store = new Store<T>(new List<T>()); }
        public bool IsCreated => _store != null && !_store.Disposed;
        public int Count => _store.Items.Count;
        public void Enqueue(T value) => _store.Items.Add(value);

        public T Dequeue()
        {
            if (_store.Items.Count == 0) throw new InvalidOperationException("The queue is empty");
            var v = _store.Items[0];
            _store.Items.RemoveAt(0);
            return v;
        }

        public void Clear() => _store.Items.Clear();
        public void Dispose() => _store.Disposed = true;
        public ParallelWriter AsParallelWriter() => new ParallelWriter { _queue = this };

        public struct ParallelWriter
        {
            internal NativeQueue<T> _queue;
            public void Enqueue(T value) => _queue.Enqueue(value);
        }
    }

    public struct NativeMultiHashMapIterator<TKey> where TKey : struct
    {
        internal TKey Key;
        internal int Position;
    }

    public struct NativeMultiHashMap<TKey, TValue> where TKey : struct, IEquatable<TKey> where TValue : struct
    {
        private Store<KeyValuePair<TKey, List<TValue>>> _marker;
        private Dictionary<TKey, List<TValue>> _map;

        public NativeMultiHashMap(int capacity, Allocator allocator)
        {
            _marker = new Store<KeyValuePair<TKey, List<TValue>>>(null);
            _map = new Dictionary<TKey, List<TValue>>();
        }

        public bool IsCreated => _marker != null && !_marker.Disposed;

        public void Add(TKey key, TValue item)
        {
            if (!_map.TryGetValue(key, out var list)) _map[key] = list = new List<TValue>();
            list.Add(item);
        }

        public bool TryGetFirstValue(TKey key, out TValue item, out NativeMultiHashMapIterator<TKey> it)
        {
            it = new NativeMultiHashMapIterator<TKey> { Key = key, Position = 0 };
            return TryGetNextValue(out item, ref it);
        }

        public bool TryGetNextValue(out TValue item, ref NativeMultiHashMapIterator<TKey> it)
        {
            item = default;
            if (!_map.TryGetValue(it.Key, out var list) || it.Position >= list.Count) return false;
            item = list[it.Position++];
            return true;
        }

        public void Dispose() => _marker.Disposed = true;
        public ParallelWriter AsParallelWriter() => new ParallelWriter { _map = this };

        public struct ParallelWriter
        {
            internal NativeMultiHashMap<TKey, TValue> _map;
            public void Add(TKey key, TValue item) => _map.Add(key, item);
        }
    }
}

namespace Unity.Collections.LowLevel.Unsafe
{
    [AttributeUsage(AttributeTargets.Field)] public class NativeDisableUnsafePtrRestrictionAttribute : Attribute { }
}

namespace Unity.Jobs
{
    public struct JobHandle
    {
        /// <summary>
        /// Empty, because Schedule has already run the job. In Unity, Complete blocks until the job
        /// and its dependencies finish.
        /// </summary>
        public void Complete() { }
        public static JobHandle CombineDependencies(JobHandle a, JobHandle b) => default;
        public static JobHandle CombineDependencies(Unity.Collections.NativeArray<JobHandle> handles) => default;
    }

    public interface IJob
    {
        void Execute();
    }

    public static class IJobExtensions
    {
        public static JobHandle Schedule<T>(this T job, JobHandle dependsOn = default) where T : struct, IJob
        {
            job.Execute();
            return default;
        }
    }
}

namespace Unity.Jobs.LowLevel.Unsafe
{
    public static class JobsUtility { }
}

namespace Unity.Burst
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Method)] public class BurstCompileAttribute : Attribute { }
}
