// Stand-in for the Unity engine loop: the host registers scene builders, creates objects and advances frames.
// It keeps the lifecycle (Awake/OnEnable/Start/Update/FixedUpdate/LateUpdate/OnDisable/OnDestroy), coroutines,
// deferred Destroy, scene loads at the end of the frame, Instantiate with inner references remapped, and the ECS groups.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly List<GameObject> Objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> Behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> Coroutines = new List<Coroutine>();
        private static readonly Dictionary<string, Action> Scenes = new Dictionary<string, Action>();
        private static readonly List<Object> ToDestroy = new List<Object>();
        private static readonly Dictionary<(Type, string), MethodInfo> Methods = new Dictionary<(Type, string), MethodInfo>();
        private static List<MonoBehaviour> _deferred;
        private static string _pendingScene;
        private static int _pendingFrames;
        private static float _fixedAccumulator;

        /// <summary>Length of one frame in unscaled seconds.</summary>
        public static float FrameLength = 1f / 60f;
        public static bool QuitRequested { get; internal set; }
        public static string ActiveScene { get; private set; } = "";

        public static void RegisterScene(string sceneName, Action builder) => Scenes[sceneName] = builder;

        /// <summary>Runs a builder as a scene file would be read: fields set before Awake, then Awake, then OnEnable.</summary>
        public static void Build(Action build)
        {
            var outer = _deferred;
            _deferred = new List<MonoBehaviour>();
            var created = _deferred;
            try { build(); }
            finally { _deferred = outer; }
            foreach (var b in created) if (Alive(b) && b.gameObject.activeInHierarchy) Awake(b);
            foreach (var b in created) if (Alive(b) && b.gameObject.activeInHierarchy) Enable(b);
        }

        /// <summary>Makes a prefab: an asset outside the scene, with no lifecycle. Children parented under it are assets too.</summary>
        public static GameObject Prefab(string name, params Type[] components)
        {
            var go = new GameObject(name, components);
            MakeAsset(go);
            return go;
        }

        /// <summary>Advances one frame.</summary>
        public static void Step()
        {
            // With VSync off, a frame rate cap makes each frame last at least 1/targetFrameRate, as on a real machine.
            float frameLength = QualitySettings.vSyncCount == 0 && Application.targetFrameRate > 0 ? Math.Max(FrameLength, 1f / Application.targetFrameRate) : FrameLength;
            Time.frameCount++;
            Time.unscaledDeltaTime = frameLength;
            Time.deltaTime = frameLength * Time.timeScale;
            Time.unscaledTime += frameLength;
            Time.time += Time.deltaTime;
            Graphics.BeginFrame();

            foreach (var b in Live()) if (!b._started) { b._started = true; Call(b, "Start"); }

            _fixedAccumulator += Time.deltaTime;
            while (_fixedAccumulator >= Time.fixedDeltaTime - 1e-6f)
            {
                _fixedAccumulator -= Time.fixedDeltaTime;
                foreach (var b in Live()) if (b._started) Call(b, "FixedUpdate");
            }

            foreach (var b in Live()) if (b._started) Call(b, "Update");

            foreach (var c in Coroutines.ToArray())
            {
                if (c.Done) continue;
                if (!Alive(c.Owner) || !c.Owner.gameObject.activeInHierarchy) { c.Done = true; continue; }
                if (c.Ready) c.Advance();
            }
            Coroutines.RemoveAll(c => c.Done);

            Unity.Entities.World.UpdateActiveGroup<Unity.Entities.SimulationSystemGroup>();
            foreach (var b in Live()) if (b._started) Call(b, "LateUpdate");
            Unity.Entities.World.UpdateActiveGroup<Unity.Entities.PresentationSystemGroup>();

            var destroy = ToDestroy.ToArray();
            ToDestroy.Clear();
            DestroyNow(destroy);

            if (_pendingScene != null && _pendingFrames-- <= 0)
            {
                var sceneName = _pendingScene;
                _pendingScene = null;
                // Only root objects not marked persistent are destroyed on a scene load. Children
                // go with their roots, as in Unity's single-scene load.
                DestroyNow(Objects.Where(o => o.transform.parent == null && !o._persistent).ToArray());
                ActiveScene = sceneName;
                Build(Scenes[sceneName]);
            }
            Input.EndFrame();
        }

        public static void Steps(int count)
        {
            for (int i = 0; i < count; i++) Step();
        }

        /// <summary>Destroys every object, the ECS world and the engine's state, as a fresh start of the program.</summary>
        public static void Reset()
        {
            DestroyNow(Objects.Where(o => o.transform.parent == null && !o._persistent).ToArray());
            DestroyNow(Objects.Where(o => o.transform.parent == null).ToArray());
            Objects.Clear();
            Behaviours.Clear();
            Coroutines.Clear();
            ToDestroy.Clear();
            Physics.Colliders.Clear();
            Unity.Entities.World.DisposeActive();
            _pendingScene = null;
            ActiveScene = "";
            QuitRequested = false;
            _fixedAccumulator = 0;
            Time.Reset();
            Input.Reset();
            Random.InitState(0);
            Cursor.visible = true;
            Cursor.lockState = CursorLockMode.None;
            Screen.Reset();
            QualitySettings.vSyncCount = 1;
            Application.targetFrameRate = -1;
            EventSystems.EventSystem.current.PointAt(null);
            PlayerPrefs.Reload();
            FMODUnity.RuntimeManager.Reset();
            InControl.PlayerActionSet.Sets.Clear();
            Graphics.BeginFrame();
        }

        /// <summary>The scene loads at the end of this frame, or of a later one for an asynchronous load.</summary>
        internal static void RequestScene(string sceneName, int framesLater)
        {
            if (!Scenes.ContainsKey(sceneName)) throw new ArgumentException($"Scene '{sceneName}' is not registered");
            _pendingScene = sceneName;
            _pendingFrames = framesLater;
        }

        private static bool Alive(MonoBehaviour b) => !b._destroyed;

        private static IEnumerable<MonoBehaviour> Live()
        {
            foreach (var b in Behaviours.ToArray())
                if (!b._destroyed && b._awoken && b.enabled && b.gameObject.activeInHierarchy) yield return b;
        }

        internal static void Register(GameObject go) => Objects.Add(go);

        internal static void OnComponentAdded(Component c)
        {
            var go = c.gameObject;
            if (go._isAsset) return;
            if (c is BoxCollider box) Physics.Colliders.Add(box);
            if (!(c is MonoBehaviour b)) return;
            Behaviours.Add(b);
            if (_deferred != null) { _deferred.Add(b); return; }
            if (go.activeInHierarchy) { Awake(b); Enable(b); }
        }

        internal static void MakeAsset(GameObject go)
        {
            go._isAsset = true;
            Objects.Remove(go);
            foreach (var c in go._components)
            {
                if (c is MonoBehaviour b) { Behaviours.Remove(b); _deferred?.Remove(b); }
                if (c is BoxCollider box) Physics.Colliders.Remove(box);
            }
            foreach (var child in go.transform._children) MakeAsset(child.gameObject);
        }

        internal static void SetActive(GameObject go, bool value)
        {
            if (go._activeSelf == value) return;
            bool was = go.activeInHierarchy;
            go._activeSelf = value;
            bool now = go.activeInHierarchy;
            if (_deferred != null || was == now) return;
            var behaviours = Hierarchy(go).SelectMany(o => o._components.OfType<MonoBehaviour>()).ToList();
            if (now)
            {
                foreach (var b in behaviours) if (b.gameObject.activeInHierarchy && !b._awoken) Awake(b);
                foreach (var b in behaviours) if (b.gameObject.activeInHierarchy) Enable(b);
            }
            else
            {
                foreach (var b in behaviours) Disable(b);
            }
        }

        private static IEnumerable<GameObject> Hierarchy(GameObject go)
        {
            yield return go;
            foreach (var child in go.transform._children.ToArray())
                foreach (var o in Hierarchy(child.gameObject)) yield return o;
        }

        private static void Awake(MonoBehaviour b)
        {
            if (b._awoken) return;
            b._awoken = true;
            Call(b, "Awake");
        }

        private static void Enable(MonoBehaviour b)
        {
            if (b._enabledState || b._destroyed || !b.enabled || !b._awoken || !b.gameObject.activeInHierarchy) return;
            b._enabledState = true;
            Call(b, "OnEnable");
        }

        private static void Disable(MonoBehaviour b)
        {
            if (!b._enabledState) return;
            b._enabledState = false;
            foreach (var c in Coroutines) if (c.Owner == (object)b) c.Done = true;
            Call(b, "OnDisable");
        }

        internal static void QueueDestroy(Object o)
        {
            if (o is null || o._destroyed) return;
            ToDestroy.Add(o);
        }

        /// <summary>As Unity unloads: every OnDisable first, then every OnDestroy.</summary>
        private static void DestroyNow(IEnumerable<Object> targets)
        {
            var roots = targets.Where(o => o is object && !o._destroyed).Select(o => o as GameObject ?? ((Component)o).gameObject).Distinct().ToList();
            var objects = roots.SelectMany(Hierarchy).Distinct().ToList();
            var behaviours = objects.SelectMany(x => x._components.OfType<MonoBehaviour>()).ToList();
            foreach (var b in behaviours) Disable(b);
            foreach (var b in behaviours) if (b._awoken && !b._destroyed) Call(b, "OnDestroy");
            foreach (var x in objects)
            {
                x._destroyed = true;
                foreach (var c in x._components)
                {
                    c._destroyed = true;
                    if (c is MonoBehaviour b) Behaviours.Remove(b);
                    if (c is BoxCollider box) Physics.Colliders.Remove(box);
                }
                Objects.Remove(x);
            }
            foreach (var go in roots)
            {
                go.transform._parent?._children.Remove(go.transform);
                go.transform._parent = null;
            }
        }

        private static void Call(MonoBehaviour b, string method)
        {
            var type = b.GetType();
            if (!Methods.TryGetValue((type, method), out var info))
            {
                for (var t = type; t != null && t != typeof(MonoBehaviour) && info == null; t = t.BaseType)
                    info = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                Methods[(type, method)] = info;
            }
            if (info == null) return;
            // Only hooks with no parameters are found, and their return value is dropped. A Start
            // or other hook written as IEnumerator therefore never runs its body here, unlike
            // Unity, which starts it as a coroutine.
            try { info.Invoke(b, null); }
            catch (TargetInvocationException e) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
        }

        internal static Object Clone(Object original, Transform parent, bool placed, Vector3 position, Quaternion rotation)
        {
            var source = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<Object, Object>();
            var root = CloneObject(source, map);
            root.name = source.name + "(Clone)";
            foreach (var pair in map.ToArray())
                if (pair.Value is Component c && !(c is Transform)) Remap(c, map);

            if (parent != null) root.transform.SetParent(parent, false);
            if (placed) { root.transform.position = position; root.transform.rotation = rotation; }

            if (!root._isAsset)
            {
                var objects = Hierarchy(root).ToList();
                var behaviours = new List<MonoBehaviour>();
                foreach (var go in objects)
                {
                    Objects.Add(go);
                    foreach (var c in go._components)
                    {
                        if (c is BoxCollider box) Physics.Colliders.Add(box);
                        if (c is MonoBehaviour b) { Behaviours.Add(b); behaviours.Add(b); }
                    }
                }
                if (_deferred != null) _deferred.AddRange(behaviours);
                else
                {
                    foreach (var b in behaviours) if (b.gameObject.activeInHierarchy) Awake(b);
                    foreach (var b in behaviours) if (b.gameObject.activeInHierarchy) Enable(b);
                }
            }
            return original is GameObject ? root : map[original];
        }

        private static GameObject CloneObject(GameObject source, Dictionary<Object, Object> map)
        {
            var t = (Transform)source.transform.CloneShallow();
            t._parent = null;
            t._children = new List<Transform>();
            t._destroyed = false;
            var go = new GameObject(source.name, t) { tag = source.tag, layer = source.layer, _activeSelf = source._activeSelf };
            map[source] = go;
            map[source.transform] = t;
            foreach (var c in source._components)
            {
                if (c is Transform) continue;
                var copy = (Component)c.CloneShallow();
                copy.gameObject = go;
                copy._destroyed = false;
                // The copy's lifecycle flags are cleared, so the clone gets its own Awake,
                // OnEnable and Start.
                if (copy is MonoBehaviour b) { b._awoken = false; b._started = false; b._enabledState = false; }
                go._components.Add(copy);
                map[c] = copy;
            }
            foreach (var child in source.transform._children)
            {
                var childCopy = CloneObject(child.gameObject, map);
                childCopy.transform._parent = t;
                t._children.Add(childCopy.transform);
            }
            return go;
        }

        /// <summary>
        /// Only direct fields holding an Object, a UnityEvent, an Object array or a List are
        /// remapped. A reference inside a nested serializable class or struct keeps pointing into
        /// the copied-from hierarchy, whereas Unity's Instantiate remaps those references too.
        /// </summary>
        private static void Remap(Component c, Dictionary<Object, Object> map)
        {
            for (var type = c.GetType(); type != typeof(Component); type = type.BaseType)
            {
                foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    var value = f.GetValue(c);
                    switch (value)
                    {
                        case Object o when map.TryGetValue(o, out var mapped):
                            f.SetValue(c, mapped);
                            break;
                        case UnityEventBase e:
                            f.SetValue(c, e.CloneRemapped(map));
                            break;
                        case Array a when typeof(Object).IsAssignableFrom(a.GetType().GetElementType()):
                            var array = (Array)a.Clone();
                            for (int i = 0; i < array.Length; i++)
                                if (array.GetValue(i) is Object item && map.TryGetValue(item, out var m)) array.SetValue(m, i);
                            f.SetValue(c, array);
                            break;
                        // Only List<T> fields are rebuilt. Other collection types keep their
                        // entries as they are.
                        case IList list when value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>):
                            var copy = (IList)Activator.CreateInstance(value.GetType());
                            foreach (var item in list) copy.Add(item is Object io && map.TryGetValue(io, out var mi) ? mi : item);
                            f.SetValue(c, copy);
                            break;
                    }
                }
            }
        }
    }
}
