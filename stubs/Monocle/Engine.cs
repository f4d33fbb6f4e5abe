// Stand-in for the Monocle engine core (written for this project from the mod's callers): the
// scene loop, entities, components, tags and the tracker. Rendering is not rebuilt.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;

namespace Monocle {
    public static class Engine {
        public static Scene Scene { get; set; }
        /// <summary>
        /// Fixed at one sixtieth of a second. In Monocle, DeltaTime and RawDeltaTime are set each
        /// frame from the elapsed game time, and DeltaTime is also scaled by the time rate.
        /// </summary>
        public static float DeltaTime { get; } = 1f / 60f;
        public static float RawDeltaTime => 1f / 60f;
        public static ulong FrameCounter;
        public static Pooler Pooler { get; } = new Pooler();

        // Runs one frame of the current scene: update, then render (whose draws do nothing).
        public static void Step() {
            FrameCounter++;
            Scene?.BeforeUpdate();
            Scene?.Update();
            Scene?.AfterUpdate();
            Scene?.Render();
        }
    }

    public class Pooler {
        private readonly Dictionary<Type, Stack<Entity>> pools = new();
        public T Create<T>() where T : Entity, new() {
            // Pooled entities come back most recently removed first. Monocle's pooler keeps a
            // queue and hands out the oldest.
            if (pools.TryGetValue(typeof(T), out var s) && s.Count > 0) return (T)s.Pop();
            return new T();
        }
        public void EntityRemoved(Entity e) {
            if (e.GetType().GetCustomAttribute<PooledAttribute>() == null) return;
            if (!pools.TryGetValue(e.GetType(), out var s)) pools[e.GetType()] = s = new Stack<Entity>();
            s.Push(e);
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class PooledAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class TrackedAttribute : Attribute {
        public bool Inherited;
        public TrackedAttribute(bool inherited = false) { Inherited = inherited; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
    public class TrackedAsAttribute : Attribute {
        public Type TrackedAsType; public bool Inherited;
        public TrackedAsAttribute(Type trackedAsType, bool inherited = false) { TrackedAsType = trackedAsType; Inherited = inherited; }
    }

    public class BitTag {
        private static int count;
        public int ID; public int Value;
        /// <summary>
        /// No limit is checked. From the 33rd tag on, 1 &lt;&lt; ID repeats an earlier tag's bit,
        /// since C# uses only the low five bits of the shift count (ID 32 gives 1, as ID 0 does).
        /// Monocle throws once 32 tags exist.
        /// </summary>
        public BitTag(string name) { ID = count++; Value = 1 << ID; }
        public static implicit operator int(BitTag tag) => tag.Value;
    }

    public class Scene : IEnumerable<Entity> {
        public bool Paused;
        public float TimeActive, RawTimeActive;
        public EntityList Entities { get; }
        public Tracker Tracker { get; }
        public event Action OnEndOfFrame;

        public Scene() { Entities = new EntityList(this); Tracker = new Tracker(this); }

        public virtual void Begin() { foreach (var e in Entities) e.SceneBegin(this); }
        public virtual void End() { foreach (var e in Entities.ToList()) e.SceneEnd(this); }
        public virtual void BeforeUpdate() {
            if (!Paused) TimeActive += Engine.DeltaTime;
            RawTimeActive += Engine.RawDeltaTime;
            Entities.UpdateLists();
        }
        public virtual void Update() { if (!Paused) Entities.Update(); }
        public virtual void AfterUpdate() {
            var end = OnEndOfFrame; OnEndOfFrame = null; end?.Invoke();
        }
        public virtual void Render() { Entities.Render(); }

        public bool OnInterval(float interval) =>
            (int)((TimeActive - Engine.DeltaTime) / interval) < (int)(TimeActive / interval);

        public void Add(Entity entity) => Entities.Add(entity);
        public void Remove(Entity entity) => Entities.Remove(entity);
        public void Add(IEnumerable<Entity> entities) { foreach (var e in entities) Entities.Add(e); }

        public IEnumerator<Entity> GetEnumerator() => Entities.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class EntityList : IEnumerable<Entity> {
        public Scene Scene { get; }
        private readonly List<Entity> entities = new();
        private readonly List<Entity> toAdd = new();
        private readonly List<Entity> toRemove = new();
        private readonly HashSet<Entity> adding = new(), removing = new(), current = new();
        private bool unsorted;

        internal EntityList(Scene scene) { Scene = scene; }

        public void Add(Entity entity) { if (!adding.Contains(entity) && !current.Contains(entity)) { adding.Add(entity); toAdd.Add(entity); } }
        public void Remove(Entity entity) { if (!removing.Contains(entity) && current.Contains(entity)) { removing.Add(entity); toRemove.Add(entity); } }
        internal void MarkUnsorted() => unsorted = true;

        public void UpdateLists() {
            if (toAdd.Count > 0) {
                var added = toAdd.ToList();
                toAdd.Clear(); adding.Clear();
                foreach (var e in added) {
                    if (current.Add(e)) {
                        entities.Add(e);
                        Scene.Tracker.EntityAdded(e);
                        e.Added(Scene);
                    }
                }
                unsorted = true;
                // Added entities wake here, before this pass's removals and the depth sort.
                // Monocle wakes them after both and leaves entities added during Awake for the
                // next frame, where this stub handles them in the same call.
                foreach (var e in added) if (e.Scene == Scene) e.Awake(Scene);
            }
            if (toRemove.Count > 0) {
                var removed = toRemove.ToList();
                toRemove.Clear(); removing.Clear();
                foreach (var e in removed) {
                    if (current.Remove(e)) {
                        entities.Remove(e);
                        e.Removed(Scene);
                        Scene.Tracker.EntityRemoved(e);
                        Engine.Pooler.EntityRemoved(e);
                    }
                }
            }
            if (unsorted) { unsorted = false; Sort(); }
            if (toAdd.Count > 0 || toRemove.Count > 0) UpdateLists();
        }

        private void Sort() {
            var ordered = entities.Select((e, i) => (e, i)).OrderByDescending(p => p.e.Depth).ThenBy(p => p.i).Select(p => p.e).ToList();
            entities.Clear(); entities.AddRange(ordered);
        }

        public void Update() { foreach (var e in entities.ToList()) if (e.Active && e.Scene == Scene) e.Update(); }
        public void Render() { foreach (var e in entities.ToList()) if (e.Visible) e.Render(); }

        public List<T> FindAll<T>() where T : Entity => entities.OfType<T>().ToList();
        public IEnumerator<Entity> GetEnumerator() => entities.ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Tracker {
        private readonly Scene scene;
        public Tracker(Scene scene) { this.scene = scene; }
        public Dictionary<Type, List<Entity>> Entities { get; } = new();
        public Dictionary<Type, List<Component>> Components { get; } = new();

        // The tracked types each concrete type is filed under: [Tracked] on itself or (Inherited)
        // on a base, and [TrackedAs] targets.
        private static readonly Dictionary<Type, List<Type>> trackedAs = new();

        public static List<Type> TrackedTypesOf(Type type) {
            if (trackedAs.TryGetValue(type, out var list)) return list;
            list = new List<Type>();
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType) {
                var tracked = t.GetCustomAttribute<TrackedAttribute>(false);
                if (tracked != null && (t == type || tracked.Inherited)) list.Add(t);
                foreach (var a in t.GetCustomAttributes<TrackedAsAttribute>(false))
                    if (t == type || a.Inherited) { list.Add(a.TrackedAsType); list.AddRange(TrackedTypesOf(a.TrackedAsType).Where(x => x != a.TrackedAsType)); }
            }
            return trackedAs[type] = list.Distinct().ToList();
        }

        internal void EntityAdded(Entity e) { foreach (var t in TrackedTypesOf(e.GetType())) Get(Entities, t).Add(e); }
        internal void EntityRemoved(Entity e) { foreach (var t in TrackedTypesOf(e.GetType())) Get(Entities, t).Remove(e); }
        internal void ComponentAdded(Component c) { foreach (var t in TrackedTypesOf(c.GetType())) Get(Components, t).Add(c); }
        internal void ComponentRemoved(Component c) { foreach (var t in TrackedTypesOf(c.GetType())) Get(Components, t).Remove(c); }
        private static List<TItem> Get<TItem>(Dictionary<Type, List<TItem>> d, Type t) { if (!d.TryGetValue(t, out var l)) d[t] = l = new List<TItem>(); return l; }

        /// <summary>
        /// For a type with no tracked list this gives null, and GetEntities gives an empty list.
        /// Monocle's tracker fails on the missing key instead.
        /// </summary>
        public T GetEntity<T>() where T : Entity => (T)Get(Entities, typeof(T)).FirstOrDefault();
        public List<Entity> GetEntities<T>() where T : Entity => Get(Entities, typeof(T));
        public List<Component> GetComponents<T>() where T : Component => Get(Components, typeof(T));
        public List<Component> GetComponentsCopy<T>() where T : Component => Get(Components, typeof(T)).ToList();

        // Untracked types are searched among all entities of the scene (what the loader's
        // "track if needed" does, without registering anything).
        public List<Entity> GetEntitiesTrackIfNeeded<T>() where T : Entity =>
            TrackedTypesOf(typeof(T)).Contains(typeof(T)) ? GetEntities<T>() : scene.Entities.Where(e => e is T).ToList();
    }
}
