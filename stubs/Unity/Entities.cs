// Stand-in for Unity.Entities (0.1-era API): entities with component, shared component and buffer storage, queries in
// one stable order (creation order), systems found in the loaded assemblies and ordered by their attributes, run only
// while they have no query yet or one of their queries matches (OnStartRunning/OnStopRunning on the changes), and
// IJobForEach jobs run when scheduled, with their components written back.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Unity.Collections;
using Unity.Jobs;
using UnityEngine;

namespace Unity.Entities
{
    public struct Entity : IEquatable<Entity>
    {
        public int Index;
        public int Version;
        public static Entity Null => default;
        public bool Equals(Entity o) => Index == o.Index && Version == o.Version;
        public override bool Equals(object o) => o is Entity e && Equals(e);
        public override int GetHashCode() => Index;
        public static bool operator ==(Entity a, Entity b) => a.Equals(b);
        public static bool operator !=(Entity a, Entity b) => !a.Equals(b);
        public override string ToString() => $"Entity({Index}:{Version})";
    }

    public interface IComponentData { }
    public interface ISharedComponentData { }
    public interface IBufferElementData { }
    public interface IBaseJobForEach { }

    public interface IJobForEach<T0> : IBaseJobForEach where T0 : struct { void Execute(ref T0 c0); }
    public interface IJobForEachWithEntity<T0> : IBaseJobForEach where T0 : struct { void Execute(Entity entity, int index, ref T0 c0); }
    public interface IJobForEach<T0, T1> : IBaseJobForEach where T0 : struct where T1 : struct { void Execute(ref T0 c0, ref T1 c1); }
    public interface IJobForEachWithEntity<T0, T1> : IBaseJobForEach where T0 : struct where T1 : struct { void Execute(Entity entity, int index, ref T0 c0, ref T1 c1); }
    public interface IJobForEach<T0, T1, T2> : IBaseJobForEach where T0 : struct where T1 : struct where T2 : struct { void Execute(ref T0 c0, ref T1 c1, ref T2 c2); }
    public interface IJobForEachWithEntity<T0, T1, T2> : IBaseJobForEach where T0 : struct where T1 : struct where T2 : struct { void Execute(Entity entity, int index, ref T0 c0, ref T1 c1, ref T2 c2); }
    public interface IJobForEach<T0, T1, T2, T3> : IBaseJobForEach where T0 : struct where T1 : struct where T2 : struct where T3 : struct { void Execute(ref T0 c0, ref T1 c1, ref T2 c2, ref T3 c3); }
    public interface IJobForEachWithEntity<T0, T1, T2, T3> : IBaseJobForEach where T0 : struct where T1 : struct where T2 : struct where T3 : struct { void Execute(Entity entity, int index, ref T0 c0, ref T1 c1, ref T2 c2, ref T3 c3); }
    public interface IJobForEach<T0, T1, T2, T3, T4> : IBaseJobForEach where T0 : struct where T1 : struct where T2 : struct where T3 : struct where T4 : struct { void Execute(ref T0 c0, ref T1 c1, ref T2 c2, ref T3 c3, ref T4 c4); }
    public interface IJobForEachWithEntity<T0, T1, T2, T3, T4> : IBaseJobForEach where T0 : struct where T1 : struct where T2 : struct where T3 : struct where T4 : struct { void Execute(Entity entity, int index, ref T0 c0, ref T1 c1, ref T2 c2, ref T3 c3, ref T4 c4); }
    public interface IJobForEach<T0, T1, T2, T3, T4, T5> : IBaseJobForEach where T0 : struct where T1 : struct where T2 : struct where T3 : struct where T4 : struct where T5 : struct { void Execute(ref T0 c0, ref T1 c1, ref T2 c2, ref T3 c3, ref T4 c4, ref T5 c5); }
    public interface IJobForEachWithEntity<T0, T1, T2, T3, T4, T5> : IBaseJobForEach where T0 : struct where T1 : struct where T2 : struct where T3 : struct where T4 : struct where T5 : struct { void Execute(Entity entity, int index, ref T0 c0, ref T1 c1, ref T2 c2, ref T3 c3, ref T4 c4, ref T5 c5); }

    public struct ComponentType
    {
        public Type Type;
        public static ComponentType ReadOnly<T>() => new ComponentType { Type = typeof(T) };
        public static implicit operator ComponentType(Type type) => new ComponentType { Type = type };
    }

    public struct DynamicBuffer<T> where T : struct
    {
        internal List<T> _items;
        public int Length => _items.Count;
        public T this[int index] { get => _items[index]; set => _items[index] = value; }
        public void Add(T item) => _items.Add(item);
        public void RemoveAt(int index) => _items.RemoveAt(index);
        public void Clear() => _items.Clear();
    }

    internal interface IBufferStore { object Copy(); }

    internal class BufferStore<T> : IBufferStore where T : struct
    {
        public List<T> Items = new List<T>();
        public object Copy() => new BufferStore<T> { Items = new List<T>(Items) };
    }

    public sealed class EntityManager
    {
        private readonly SortedDictionary<int, Dictionary<Type, object>> _entities = new SortedDictionary<int, Dictionary<Type, object>>();
        private int _next = 1;

        public EntityQuery UniversalQuery => new EntityQuery(this, Type.EmptyTypes);
        public EntityQuery CreateEntityQuery(params ComponentType[] componentTypes) => new EntityQuery(this, componentTypes.Select(c => c.Type).ToArray());
        public int EntityCount => _entities.Count;

        /// <summary>
        /// In this stub it does nothing, since each job has already run inside Schedule. In Unity
        /// it waits for every running job to finish.
        /// </summary>
        public void CompleteAllJobs() { }

        public bool Exists(Entity entity) => entity.Index > 0 && _entities.ContainsKey(entity.Index);

        private Dictionary<Type, object> Data(Entity entity)
        {
            if (!_entities.TryGetValue(entity.Index, out var data)) throw new ArgumentException($"{entity} does not exist");
            return data;
        }

        public Entity CreateEntity()
        {
            // In this stub indices only grow and Version is always 1. Unity reuses the indices of
            // destroyed entities with a higher Version, so a stale Entity there differs from a new
            // one by Version, and here by Index.
            var entity = new Entity { Index = _next++, Version = 1 };
            _entities[entity.Index] = new Dictionary<Type, object>();
            return entity;
        }

        public Entity Instantiate(Entity source)
        {
            var entity = CreateEntity();
            var data = Data(entity);
            foreach (var pair in Data(source)) data[pair.Key] = pair.Value is IBufferStore b ? b.Copy() : pair.Value;
            return entity;
        }

        public void Instantiate(Entity source, NativeArray<Entity> outputEntities)
        {
            for (int i = 0; i < outputEntities.Length; i++) outputEntities[i] = Instantiate(source);
        }

        /// <summary>An entity from the GameObject's component proxies.</summary>
        public Entity Instantiate(GameObject gameObject)
        {
            var entity = CreateEntity();
            foreach (var proxy in gameObject.GetComponents<ComponentDataProxyBase>()) Data(entity)[proxy.DataType] = proxy.BoxedValue;
            return entity;
        }

        public void DestroyEntity(Entity entity) => _entities.Remove(entity.Index);

        public void DestroyEntity(NativeArray<Entity> entities)
        {
            for (int i = 0; i < entities.Length; i++) DestroyEntity(entities[i]);
        }

        public void DestroyEntity(EntityQuery query)
        {
            foreach (var e in query.Match(true)) DestroyEntity(e);
        }

        public bool HasComponent<T>(Entity entity) => Exists(entity) && Data(entity).ContainsKey(typeof(T));
        public void AddComponentData<T>(Entity entity, T data) where T : struct, IComponentData => Data(entity)[typeof(T)] = data;

        public void SetComponentData<T>(Entity entity, T data) where T : struct, IComponentData
        {
            if (!HasComponent<T>(entity)) throw new ArgumentException($"{entity} has no {typeof(T).Name}");
            Data(entity)[typeof(T)] = data;
        }

        public T GetComponentData<T>(Entity entity) where T : struct, IComponentData
            => Data(entity).TryGetValue(typeof(T), out var v) ? (T)v : throw new ArgumentException($"{entity} has no {typeof(T).Name}");

        public void AddSharedComponentData<T>(Entity entity, T data) where T : struct, ISharedComponentData => Data(entity)[typeof(T)] = data;

        public DynamicBuffer<T> AddBuffer<T>(Entity entity) where T : struct, IBufferElementData
        {
            var store = new BufferStore<T>();
            Data(entity)[typeof(T)] = store;
            return new DynamicBuffer<T> { _items = store.Items };
        }

        public DynamicBuffer<T> GetBuffer<T>(Entity entity) where T : struct, IBufferElementData
            => Data(entity).TryGetValue(typeof(T), out var v) ? new DynamicBuffer<T> { _items = ((BufferStore<T>)v).Items } : throw new ArgumentException($"{entity} has no buffer {typeof(T).Name}");

        internal object GetRaw(Entity entity, Type type) => Data(entity)[type];
        internal void SetRaw(Entity entity, Type type, object value) => Data(entity)[type] = value;

        internal IEnumerable<Entity> Match(Type[] types, Type filterType, object filter)
        {
            foreach (var pair in _entities.ToArray())
            {
                if (!types.All(pair.Value.ContainsKey)) continue;
                if (filterType != null && (!pair.Value.TryGetValue(filterType, out var shared) || !shared.Equals(filter))) continue;
                yield return new Entity { Index = pair.Key, Version = 1 };
            }
        }
    }

    public sealed class EntityQuery
    {
        private readonly EntityManager _manager;
        internal readonly Type[] Types;
        private Type _filterType;
        private object _filter;

        internal EntityQuery(EntityManager manager, Type[] types) { _manager = manager; Types = types; }

        internal List<Entity> Match(bool ignoreFilter = false) => _manager.Match(Types, ignoreFilter ? null : _filterType, _filter).ToList();
        internal bool IsEmptyIgnoreFilter => !_manager.Match(Types, null, null).Any();

        public void SetFilter<T>(T sharedComponent) where T : struct, ISharedComponentData { _filterType = typeof(T); _filter = sharedComponent; }
        public int CalculateEntityCount() => Match().Count;
        public NativeArray<Entity> ToEntityArray(Allocator allocator) => new NativeArray<Entity>(Match().ToArray(), allocator);

        public NativeArray<T> ToComponentDataArray<T>(Allocator allocator) where T : struct, IComponentData
            => new NativeArray<T>(Match().Select(e => (T)_manager.GetRaw(e, typeof(T))).ToArray(), allocator);
    }

    public struct ComponentDataFromEntity<T> where T : struct, IComponentData
    {
        internal EntityManager _manager;
        public T this[Entity entity] { get => _manager.GetComponentData<T>(entity); set => _manager.SetComponentData(entity, value); }
    }

    public struct BufferFromEntity<T> where T : struct, IBufferElementData
    {
        internal EntityManager _manager;
        public DynamicBuffer<T> this[Entity entity] => _manager.GetBuffer<T>(entity);
    }

    [AttributeUsage(AttributeTargets.Class)] public class UpdateInGroupAttribute : Attribute { public Type GroupType; public UpdateInGroupAttribute(Type groupType) { GroupType = groupType; } }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)] public class UpdateBeforeAttribute : Attribute { public Type SystemType; public UpdateBeforeAttribute(Type systemType) { SystemType = systemType; } }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)] public class UpdateAfterAttribute : Attribute { public Type SystemType; public UpdateAfterAttribute(Type systemType) { SystemType = systemType; } }

    public abstract class ComponentSystemBase
    {
        internal readonly List<EntityQuery> Queries = new List<EntityQuery>();
        private bool _running;

        public World World { get; internal set; }
        public EntityManager EntityManager => World.EntityManager;

        protected virtual void OnStartRunning() { }
        protected virtual void OnStopRunning() { }
        protected virtual void OnDestroy() { }
        protected void OnDestroyManager() { }

        internal void Destroy()
        {
            if (_running) { _running = false; OnStopRunning(); }
            OnDestroy();
        }

        protected EntityQuery GetEntityQuery(params ComponentType[] componentTypes) => QueryFor(componentTypes.Select(c => c.Type).ToArray());

        internal EntityQuery QueryFor(Type[] types)
        {
            var query = Queries.FirstOrDefault(q => q.Types.Length == types.Length && !q.Types.Except(types).Any());
            if (query == null) Queries.Add(query = new EntityQuery(EntityManager, types));
            return query;
        }

        protected ComponentDataFromEntity<T> GetComponentDataFromEntity<T>(bool isReadOnly = false) where T : struct, IComponentData
            => new ComponentDataFromEntity<T> { _manager = EntityManager };

        protected BufferFromEntity<T> GetBufferFromEntity<T>(bool isReadOnly = false) where T : struct, IBufferElementData
            => new BufferFromEntity<T> { _manager = EntityManager };

        public bool ShouldRunSystem() => Queries.Count == 0 || Queries.Any(q => !q.IsEmptyIgnoreFilter);

        public void Update()
        {
            if (ShouldRunSystem())
            {
                if (!_running) { _running = true; OnStartRunning(); }
                InternalUpdate();
            }
            else if (_running)
            {
                _running = false;
                OnStopRunning();
            }
        }

        internal abstract void InternalUpdate();
    }

    public abstract class JobComponentSystem : ComponentSystemBase
    {
        protected abstract JobHandle OnUpdate(JobHandle inputDeps);
        /// <summary>
        /// In this stub inputDeps is always default and the returned handle is dropped. In Unity
        /// the returned handle becomes the dependency of later systems' jobs.
        /// </summary>
        internal override void InternalUpdate() => OnUpdate(default);
    }

    public abstract class ComponentSystemGroup : ComponentSystemBase
    {
        internal readonly List<ComponentSystemBase> Systems = new List<ComponentSystemBase>();
        internal override void InternalUpdate() { foreach (var s in Systems) s.Update(); }
    }

    public class SimulationSystemGroup : ComponentSystemGroup { }
    public class PresentationSystemGroup : ComponentSystemGroup { }

    /// <summary>Made on first use with every system in the loaded assemblies; it outlives scene loads.</summary>
    public sealed class World
    {
        private static World _active;
        private readonly List<ComponentSystemBase> _systems = new List<ComponentSystemBase>();

        public EntityManager EntityManager { get; } = new EntityManager();

        public static World Active
        {
            get => _active ?? (_active = new World());
            set => _active = value;
        }

        private World()
        {
            var types = AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); } })
                .Where(t => typeof(ComponentSystemBase).IsAssignableFrom(t) && !t.IsAbstract && !typeof(ComponentSystemGroup).IsAssignableFrom(t))
                .OrderBy(t => t.FullName).ToList();
            foreach (var groupType in new[] { typeof(SimulationSystemGroup), typeof(PresentationSystemGroup) })
            {
                var group = (ComponentSystemGroup)Activator.CreateInstance(groupType);
                group.World = this;
                _systems.Add(group);
                var members = types.Where(t => (t.GetCustomAttribute<UpdateInGroupAttribute>()?.GroupType ?? typeof(SimulationSystemGroup)) == groupType).ToList();
                foreach (var type in Sort(members))
                {
                    var system = (ComponentSystemBase)Activator.CreateInstance(type, true);
                    system.World = this;
                    group.Systems.Add(system);
                    _systems.Add(system);
                }
            }
        }

        private static IEnumerable<Type> Sort(List<Type> members)
        {
            var after = members.ToDictionary(t => t, t => new HashSet<Type>());
            foreach (var t in members)
            {
                foreach (var a in t.GetCustomAttributes<UpdateAfterAttribute>()) if (after.ContainsKey(a.SystemType)) after[t].Add(a.SystemType);
                foreach (var b in t.GetCustomAttributes<UpdateBeforeAttribute>()) if (after.ContainsKey(b.SystemType)) after[b.SystemType].Add(t);
            }
            var left = new List<Type>(members);
            while (left.Count > 0)
            {
                var next = left.FirstOrDefault(t => after[t].All(d => !left.Contains(d))) ?? throw new InvalidOperationException("Circular system order");
                left.Remove(next);
                yield return next;
            }
        }

        public T GetExistingSystem<T>() where T : ComponentSystemBase => _systems.OfType<T>().FirstOrDefault();

        internal void UpdateGroup<T>() where T : ComponentSystemGroup => GetExistingSystem<T>().Update();

        internal static void UpdateActiveGroup<T>() where T : ComponentSystemGroup => Active.UpdateGroup<T>();

        internal static void DisposeActive()
        {
            if (_active == null) return;
            foreach (var s in _active._systems) s.Destroy();
            _active = null;
        }
    }

    /// <summary>Runs IJobForEach and IJobForEachWithEntity jobs at once over the matching entities, in their stable order.</summary>
    public static class JobForEachExtensions
    {
        private class JobInfo
        {
            public Type[] Types;
            public bool WithEntity;
            public MethodInfo Execute;
        }

        private static readonly Dictionary<Type, JobInfo> Infos = new Dictionary<Type, JobInfo>();

        /// <summary>
        /// In this stub the job runs at once on the calling thread, before Schedule returns, and
        /// every component is written back, [ReadOnly] ones included. dependsOn is ignored. In
        /// Unity, Schedule only queues the job for worker threads, and its writes are certain only
        /// once the handle is completed.
        /// </summary>
        public static JobHandle Schedule<T>(this T jobData, ComponentSystemBase system, JobHandle dependsOn = default) where T : struct, IBaseJobForEach
        {
            var info = GetInfo(typeof(T));
            var query = system.QueryFor(info.Types);
            object job = jobData;
            int offset = info.WithEntity ? 2 : 0;
            var args = new object[info.Types.Length + offset];
            int index = 0;
            foreach (var entity in query.Match())
            {
                if (info.WithEntity) { args[0] = entity; args[1] = index; }
                for (int i = 0; i < info.Types.Length; i++) args[i + offset] = system.EntityManager.GetRaw(entity, info.Types[i]);
                try { info.Execute.Invoke(job, args); }
                catch (TargetInvocationException e) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
                for (int i = 0; i < info.Types.Length; i++) system.EntityManager.SetRaw(entity, info.Types[i], args[i + offset]);
                index++;
            }
            // The default handle is already complete in this stub. In Unity it would track the
            // queued job.
            return default;
        }

        /// <summary>Runs the job on one thread, as Schedule does here.</summary>
        public static JobHandle ScheduleSingle<T>(this T jobData, ComponentSystemBase system, JobHandle dependsOn = default) where T : struct, IBaseJobForEach => Schedule(jobData, system, dependsOn);

        private static JobInfo GetInfo(Type jobType)
        {
            if (Infos.TryGetValue(jobType, out var info)) return info;
            var iface = jobType.GetInterfaces().First(i => i.IsGenericType && i.Name.StartsWith("IJobForEach"));
            bool withEntity = iface.Name.StartsWith("IJobForEachWithEntity");
            var types = iface.GetGenericArguments();
            var parameters = (withEntity ? new[] { typeof(Entity), typeof(int) } : Type.EmptyTypes).Concat(types.Select(t => t.MakeByRefType())).ToArray();
            info = new JobInfo { Types = types, WithEntity = withEntity, Execute = jobType.GetMethod("Execute", parameters) };
            Infos[jobType] = info;
            return info;
        }
    }

    public abstract class ComponentDataProxyBase : MonoBehaviour
    {
        internal abstract Type DataType { get; }
        internal abstract object BoxedValue { get; }
    }

    /// <summary>A GameObject's component that EntityManager.Instantiate(GameObject) turns into shared component data.</summary>
    public class SharedComponentDataProxy<T> : ComponentDataProxyBase where T : struct, ISharedComponentData
    {
        public T Value;
        internal override Type DataType => typeof(T);
        internal override object BoxedValue => Value;
    }
}

namespace Unity.Transforms
{
    public struct Translation : Unity.Entities.IComponentData { }
}

namespace Unity.Rendering
{
    public struct RenderMesh : Unity.Entities.ISharedComponentData { }
}
