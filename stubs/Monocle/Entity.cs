// Stand-in for the Monocle engine core (written for this project from the mod's callers):
// entities, components and the entity collision helpers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace Monocle {
    public class Entity : IEnumerable<Component> {
        public bool Active = true, Visible = true, Collidable = true;
        public Vector2 Position;
        public Scene Scene { get; private set; }
        public ComponentList Components { get; }
        private int depth;
        private Collider collider;
        public int Tag;
        public Celeste.EntityData SourceData; // set by the level loader for entities made from map data

        public Entity(Vector2 position) { Position = position; Components = new ComponentList(this); }
        public Entity() : this(Vector2.Zero) { }

        public virtual void SceneBegin(Scene scene) { }
        public virtual void SceneEnd(Scene scene) { foreach (var c in Components.ToList()) c.SceneEnd(scene); }
        public virtual void Awake(Scene scene) { foreach (var c in Components.ToList()) c.EntityAwake(); }
        public virtual void Added(Scene scene) { Scene = scene; foreach (var c in Components.ToList()) c.EntityAdded(scene); }
        public virtual void Removed(Scene scene) { foreach (var c in Components.ToList()) c.EntityRemoved(scene); Scene = null; }
        public virtual void Update() { Components.Update(); }
        public virtual void Render() { Components.Render(); }

        public void RemoveSelf() => Scene?.Remove(this);
        public T SceneAs<T>() where T : Scene => Scene as T;

        public int Depth {
            get => depth;
            // Changing depth only flags the list for a stable re-sort, so ties keep their list
            // order. Monocle also gives the entity a fractional actual depth to order equal
            // depths.
            set { if (depth != value) { depth = value; Scene?.Entities.MarkUnsorted(); } }
        }
        public Collider Collider {
            get => collider;
            set { if (value == collider) return; collider?.Removed(); collider = value; collider?.Added(this); }
        }

        public float Width => collider?.Width ?? 0;
        public float Height => collider?.Height ?? 0;
        public float Left { get => collider == null ? Position.X : Position.X + collider.Left; set => Position.X = collider == null ? value : value - collider.Left; }
        public float Right { get => collider == null ? Position.X : Position.X + collider.Right; set => Position.X = collider == null ? value : value - collider.Right; }
        public float Top => collider == null ? Position.Y : Position.Y + collider.Top;
        public float Bottom => collider == null ? Position.Y : Position.Y + collider.Bottom;
        public float CenterX => collider == null ? Position.X : Position.X + collider.CenterX;
        public float CenterY => collider == null ? Position.Y : Position.Y + collider.CenterY;
        public float X { get => Position.X; set => Position.X = value; }
        public float Y { get => Position.Y; set => Position.Y = value; }
        public Vector2 Center => new(CenterX, CenterY);
        public Vector2 TopCenter => new(CenterX, Top);

        public bool TagCheck(int tag) => (Tag & tag) != 0;
        public void AddTag(int tag) => Tag |= tag;
        public void RemoveTag(int tag) => Tag &= ~tag;

        public void Add(Component component) => Components.Add(component);
        public void Remove(Component component) => Components.Remove(component);
        public T Get<T>() where T : Component => Components.Get<T>();
        public IEnumerator<Component> GetEnumerator() => Components.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        // Collision helpers: at the entity's position, or as if it stood at another one.
        private bool At<TR>(Vector2 at, Func<TR> f, out TR result) { var old = Position; Position = at; try { result = f(); } finally { Position = old; } return true; }
        private TR At<TR>(Vector2 at, Func<TR> f) { At(at, f, out TR r); return r; }

        // Only the other entity's Collidable counts: a non-collidable entity can still test what overlaps it.
        public bool CollideCheck(Entity other) => other != this && Collider != null && other.Collider != null && other.Collidable && Collider.Collide(other);
        public bool CollideCheck(Entity other, Vector2 at) => At(at, () => CollideCheck(other));
        public bool CollideCheck<T>() where T : Entity => Scene != null && Candidates<T>().Any(CollideCheck);
        public bool CollideCheck<T>(Vector2 at) where T : Entity => At(at, () => CollideCheck<T>());
        public bool CollideCheck<T, TExclude, TExclude2>(Vector2 at) where T : Entity where TExclude : Entity where TExclude2 : Entity =>
            At(at, () => Scene != null && Candidates<T>().Any(e => !(e is TExclude) && !(e is TExclude2) && CollideCheck(e)));
        public bool CollideCheckOutside<T>(Vector2 at) where T : Entity => Scene != null && Candidates<T>().Any(e => !CollideCheck(e) && CollideCheck(e, at));
        public bool CollideCheckOutside(Entity other, Vector2 at) => !CollideCheck(other) && CollideCheck(other, at);
        public T CollideFirst<T>() where T : Entity => Scene == null ? null : (T)Candidates<T>().FirstOrDefault(CollideCheck);
        public T CollideFirst<T>(Vector2 at) where T : Entity => At(at, () => CollideFirst<T>());
        public T CollideFirstOutside<T>(Vector2 at) where T : Entity => Scene == null ? null : (T)Candidates<T>().FirstOrDefault(e => !CollideCheck(e) && CollideCheck(e, at));
        public List<Entity> CollideAll<T>() where T : Entity => Scene == null ? new List<Entity>() : Candidates<T>().Where(CollideCheck).ToList();
        public bool CollideRect(Rectangle rect) => Collider != null && Collider.Collide(rect);

        /// <summary>
        /// Untracked types fall back to a scan of all scene entities. Monocle's collision helpers
        /// read the tracker's list for T and fail when T is not tracked.
        /// </summary>
        private IEnumerable<Entity> Candidates<T>() where T : Entity =>
            Tracker.TrackedTypesOf(typeof(T)).Contains(typeof(T)) ? Scene.Tracker.GetEntities<T>().ToList() : Scene.Entities.Where(e => e is T);
    }

    public class Component {
        public Entity Entity { get; private set; }
        public bool Active, Visible;
        public Component(bool active, bool visible) { Active = active; Visible = visible; }
        public Scene Scene => Entity?.Scene;
        public virtual void Added(Entity entity) { Entity = entity; Scene?.Tracker.ComponentAdded(this); }
        public virtual void Removed(Entity entity) { Scene?.Tracker.ComponentRemoved(this); Entity = null; }
        public virtual void EntityAdded(Scene scene) { scene.Tracker.ComponentAdded(this); }
        public virtual void EntityRemoved(Scene scene) { scene.Tracker.ComponentRemoved(this); }
        public virtual void EntityAwake() { }
        public virtual void SceneEnd(Scene scene) { }
        public virtual void Update() { }
        public virtual void Render() { }
        public void RemoveSelf() => Entity?.Remove(this);
        public T SceneAs<T>() where T : Scene => Scene as T;
    }

    public class ComponentList : IEnumerable<Component> {
        public Entity Entity { get; }
        private readonly List<Component> components = new();
        internal ComponentList(Entity entity) { Entity = entity; }
        /// <summary>
        /// Adding takes effect at once, even during ComponentList.Update. Monocle defers components
        /// added or removed while its list is updating until that pass ends.
        /// </summary>
        public void Add(Component c) { if (c.Entity == null && !components.Contains(c)) { components.Add(c); c.Added(Entity); } }
        public void Remove(Component c) { if (components.Remove(c)) c.Removed(Entity); }
        public T Get<T>() where T : Component => components.OfType<T>().FirstOrDefault();
        public IEnumerable<T> GetAll<T>() where T : Component => components.OfType<T>().ToList();
        public void Update() { foreach (var c in components.ToList()) if (c.Active && c.Entity == Entity) c.Update(); }
        public void Render() { foreach (var c in components.ToList()) if (c.Visible) c.Render(); }
        public IEnumerator<Component> GetEnumerator() => components.ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
