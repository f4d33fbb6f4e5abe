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
        public double actualDepth;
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
        public virtual void DebugRender(Camera camera) { }

        public void RemoveSelf() => Scene?.Remove(this);
        public T SceneAs<T>() where T : Scene => Scene as T;

        public int Depth {
            get => depth;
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
        public float Top { get => collider == null ? Position.Y : Position.Y + collider.Top; set => Position.Y = collider == null ? value : value - collider.Top; }
        public float Bottom { get => collider == null ? Position.Y : Position.Y + collider.Bottom; set => Position.Y = collider == null ? value : value - collider.Bottom; }
        public float CenterX { get => collider == null ? Position.X : Position.X + collider.CenterX; set => Position.X = collider == null ? value : value - collider.CenterX; }
        public float CenterY { get => collider == null ? Position.Y : Position.Y + collider.CenterY; set => Position.Y = collider == null ? value : value - collider.CenterY; }
        public float X { get => Position.X; set => Position.X = value; }
        public float Y { get => Position.Y; set => Position.Y = value; }
        public Vector2 Center { get => new(CenterX, CenterY); set { CenterX = value.X; CenterY = value.Y; } }
        public Vector2 TopLeft { get => new(Left, Top); set { Left = value.X; Top = value.Y; } }
        public Vector2 TopRight { get => new(Right, Top); set { Right = value.X; Top = value.Y; } }
        public Vector2 BottomLeft { get => new(Left, Bottom); set { Left = value.X; Bottom = value.Y; } }
        public Vector2 BottomRight { get => new(Right, Bottom); set { Right = value.X; Bottom = value.Y; } }
        public Vector2 TopCenter { get => new(CenterX, Top); set { CenterX = value.X; Top = value.Y; } }
        public Vector2 BottomCenter { get => new(CenterX, Bottom); set { CenterX = value.X; Bottom = value.Y; } }
        public Vector2 CenterLeft { get => new(Left, CenterY); set { Left = value.X; CenterY = value.Y; } }
        public Vector2 CenterRight { get => new(Right, CenterY); set { Right = value.X; CenterY = value.Y; } }

        public bool TagCheck(int tag) => (Tag & tag) != 0;
        public void AddTag(int tag) => Tag |= tag;
        public void RemoveTag(int tag) => Tag &= ~tag;

        public void Add(Component component) => Components.Add(component);
        public void Remove(Component component) => Components.Remove(component);
        public void Add(params Component[] components) { foreach (var c in components) Add(c); }
        public void Remove(params Component[] components) { foreach (var c in components) Remove(c); }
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
        public bool CollideCheck<T, TExclude>() where T : Entity where TExclude : Entity => Scene != null && Candidates<T>().Any(e => !(e is TExclude) && CollideCheck(e));
        public bool CollideCheck<T, TExclude>(Vector2 at) where T : Entity where TExclude : Entity => At(at, () => CollideCheck<T, TExclude>());
        public bool CollideCheck<T, TExclude, TExclude2>(Vector2 at) where T : Entity where TExclude : Entity where TExclude2 : Entity =>
            At(at, () => Scene != null && Candidates<T>().Any(e => !(e is TExclude) && !(e is TExclude2) && CollideCheck(e)));
        public bool CollideCheckOutside<T>(Vector2 at) where T : Entity => Scene != null && Candidates<T>().Any(e => !CollideCheck(e) && CollideCheck(e, at));
        public bool CollideCheckOutside(Entity other, Vector2 at) => !CollideCheck(other) && CollideCheck(other, at);
        public T CollideFirst<T>() where T : Entity => Scene == null ? null : (T)Candidates<T>().FirstOrDefault(CollideCheck);
        public T CollideFirst<T>(Vector2 at) where T : Entity => At(at, () => CollideFirst<T>());
        public T CollideFirstOutside<T>(Vector2 at) where T : Entity => Scene == null ? null : (T)Candidates<T>().FirstOrDefault(e => !CollideCheck(e) && CollideCheck(e, at));
        public List<Entity> CollideAll<T>() where T : Entity => Scene == null ? new List<Entity>() : Candidates<T>().Where(CollideCheck).ToList();
        public List<Entity> CollideAll<T>(Vector2 at) where T : Entity => At(at, () => CollideAll<T>());
        public bool CollideDo<T>(Action<T> action) where T : Entity { bool hit = false; foreach (T e in CollideAll<T>()) { action(e); hit = true; } return hit; }
        public bool CollidePoint(Vector2 point) => Collider != null && Collider.Collide(point);
        public bool CollideRect(Rectangle rect) => Collider != null && Collider.Collide(rect);
        public bool CollideLine(Vector2 from, Vector2 to) => Collider != null && Collider.Collide(from, to);

        private IEnumerable<Entity> Candidates<T>() where T : Entity =>
            Tracker.TrackedTypesOf(typeof(T)).Contains(typeof(T)) ? Scene.Tracker.GetEntities<T>().ToList() : Scene.Entities.Where(e => e is T);

        public virtual void DebugRender() { }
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
        public virtual void DebugRender(Camera camera) { }
        public void RemoveSelf() => Entity?.Remove(this);
        public T SceneAs<T>() where T : Scene => Scene as T;
        public T EntityAs<T>() where T : Entity => Entity as T;
    }

    public class ComponentList : IEnumerable<Component> {
        public Entity Entity { get; }
        private readonly List<Component> components = new();
        internal ComponentList(Entity entity) { Entity = entity; }
        public int Count => components.Count;
        public Component this[int index] => components[index];
        public void Add(Component c) { if (c.Entity == null && !components.Contains(c)) { components.Add(c); c.Added(Entity); } }
        public void Remove(Component c) { if (components.Remove(c)) c.Removed(Entity); }
        public void Add(IEnumerable<Component> list) { foreach (var c in list.ToList()) Add(c); }
        public void Remove(IEnumerable<Component> list) { foreach (var c in list.ToList()) Remove(c); }
        public void RemoveAll<T>() where T : Component { foreach (var c in components.OfType<T>().ToList()) Remove(c); }
        public T Get<T>() where T : Component => components.OfType<T>().FirstOrDefault();
        public IEnumerable<T> GetAll<T>() where T : Component => components.OfType<T>().ToList();
        public void Update() { foreach (var c in components.ToList()) if (c.Active && c.Entity == Entity) c.Update(); }
        public void Render() { foreach (var c in components.ToList()) if (c.Visible) c.Render(); }
        public Component[] ToArray() => components.ToArray();
        public IEnumerator<Component> GetEnumerator() => components.ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
