// Stand-in for the Monocle engine core (written for this project from the mod's callers):
// hitboxes, circles and tile grids.
using System;
using Microsoft.Xna.Framework;

namespace Monocle {
    public abstract class Collider {
        public Entity Entity { get; private set; }
        public Vector2 Position;
        internal void Added(Entity entity) => Entity = entity;
        internal void Removed() => Entity = null;
        public abstract float Width { get; set; }
        public abstract float Height { get; set; }
        public abstract float Left { get; set; }
        public abstract float Top { get; set; }
        public float Right { get => Left + Width; set => Left = value - Width; }
        public float Bottom { get => Top + Height; set => Top = value - Height; }
        public float CenterX { get => Left + Width / 2f; set => Left = value - Width / 2f; }
        public float CenterY { get => Top + Height / 2f; set => Top = value - Height / 2f; }
        public Vector2 Center { get => new(CenterX, CenterY); set { CenterX = value.X; CenterY = value.Y; } }
        public Vector2 TopLeft => new(Left, Top);
        public Vector2 Size => new(Width, Height);
        public Vector2 AbsolutePosition => (Entity?.Position ?? Vector2.Zero) + Position;
        public float AbsoluteLeft => (Entity?.Position.X ?? 0) + Left;
        public float AbsoluteTop => (Entity?.Position.Y ?? 0) + Top;
        public float AbsoluteRight => AbsoluteLeft + Width;
        public float AbsoluteBottom => AbsoluteTop + Height;
        public Rectangle Bounds => new((int)AbsoluteLeft, (int)AbsoluteTop, (int)Width, (int)Height);

        public bool Collide(Entity entity) => entity.Collider != null && Collide(entity.Collider);
        public bool Collide(Collider other) => other switch {
            Grid g => CollideGrid(g),
            Hitbox h => Collide(h.AbsRect()),
            Circle c => CollideCircle(c.AbsoluteCenter, c.Radius),
            _ => false
        };
        public abstract bool Collide(Vector2 point);
        public abstract bool Collide(Rectangle rect);
        public abstract bool Collide(Vector2 from, Vector2 to);
        public abstract bool CollideCircle(Vector2 center, float radius);
        public virtual bool CollideGrid(Grid grid) => grid.Collide(new Rectangle((int)Math.Floor(AbsoluteLeft), (int)Math.Floor(AbsoluteTop), (int)Math.Ceiling(Width), (int)Math.Ceiling(Height)));
        public abstract Collider Clone();
        public virtual void Render(Camera camera, Color color) { }
    }

    public class Hitbox : Collider {
        private float width, height;
        public Hitbox(float width, float height, float x = 0, float y = 0) { this.width = width; this.height = height; Position = new Vector2(x, y); }
        public override float Width { get => width; set => width = value; }
        public override float Height { get => height; set => height = value; }
        public override float Left { get => Position.X; set => Position.X = value; }
        public override float Top { get => Position.Y; set => Position.Y = value; }
        internal (float l, float t, float r, float b) Abs() => (AbsoluteLeft, AbsoluteTop, AbsoluteLeft + width, AbsoluteTop + height);
        internal Rectangle AbsRect() => new((int)Math.Floor(AbsoluteLeft), (int)Math.Floor(AbsoluteTop), (int)Math.Ceiling(width), (int)Math.Ceiling(height));
        public override bool Collide(Vector2 p) { var a = Abs(); return p.X >= a.l && p.X < a.r && p.Y >= a.t && p.Y < a.b; }
        public override bool Collide(Rectangle r) { var a = Abs(); return a.r > r.Left && a.b > r.Top && a.l < r.Right && a.t < r.Bottom; }
        public override bool Collide(Vector2 from, Vector2 to) {
            for (int i = 0; i <= 16; i++) if (Collide(Vector2.Lerp(from, to, i / 16f))) return true;
            return false;
        }
        public override bool CollideCircle(Vector2 c, float radius) {
            var a = Abs();
            var closest = new Vector2(MathHelper.Clamp(c.X, a.l, a.r), MathHelper.Clamp(c.Y, a.t, a.b));
            return Vector2.DistanceSquared(closest, c) < radius * radius;
        }
        public bool Intersects(Hitbox h) => Collide(h.AbsRect());
        public void SetFromRectangle(Rectangle r) { Position = new Vector2(r.X, r.Y); width = r.Width; height = r.Height; }
        public override Collider Clone() => new Hitbox(width, height, Position.X, Position.Y);
    }

    public class Circle : Collider {
        public float Radius;
        public Circle(float radius, float x = 0, float y = 0) { Radius = radius; Position = new Vector2(x, y); }
        public override float Width { get => Radius * 2; set => Radius = value / 2; }
        public override float Height { get => Radius * 2; set => Radius = value / 2; }
        public override float Left { get => Position.X - Radius; set => Position.X = value + Radius; }
        public override float Top { get => Position.Y - Radius; set => Position.Y = value + Radius; }
        public Vector2 AbsoluteCenter => AbsolutePosition;
        public override bool Collide(Vector2 p) => Vector2.DistanceSquared(AbsoluteCenter, p) < Radius * Radius;
        public override bool Collide(Rectangle r) => new Hitbox(r.Width, r.Height, r.X, r.Y).CollideCircle(AbsoluteCenter, Radius);
        public override bool Collide(Vector2 from, Vector2 to) {
            for (int i = 0; i <= 16; i++) if (Collide(Vector2.Lerp(from, to, i / 16f))) return true;
            return false;
        }
        public override bool CollideCircle(Vector2 c, float radius) => Vector2.DistanceSquared(AbsoluteCenter, c) < (Radius + radius) * (Radius + radius);
        public override bool CollideGrid(Grid grid) => grid.Collide(new Rectangle((int)AbsoluteLeft, (int)AbsoluteTop, (int)Width, (int)Height));
        public override Collider Clone() => new Circle(Radius, Position.X, Position.Y);
    }

    public class Grid : Collider {
        public float CellWidth, CellHeight;
        public bool[,] Data;
        public Grid(int cellsX, int cellsY, float cellWidth, float cellHeight) { Data = new bool[cellsX, cellsY]; CellWidth = cellWidth; CellHeight = cellHeight; }
        public int CellsX => Data.GetLength(0);
        public int CellsY => Data.GetLength(1);
        public bool this[int x, int y] {
            get => x >= 0 && y >= 0 && x < CellsX && y < CellsY && Data[x, y];
            set => Data[x, y] = value;
        }
        public override float Width { get => CellWidth * CellsX; set { } }
        public override float Height { get => CellHeight * CellsY; set { } }
        public override float Left { get => Position.X; set => Position.X = value; }
        public override float Top { get => Position.Y; set => Position.Y = value; }
        public override bool Collide(Vector2 p) {
            var local = p - AbsolutePosition;
            return local.X >= 0 && local.Y >= 0 && this[(int)(local.X / CellWidth), (int)(local.Y / CellHeight)];
        }
        public override bool Collide(Rectangle r) {
            float lx = r.Left - AbsoluteLeft, ly = r.Top - AbsoluteTop;
            int x0 = (int)Math.Floor(lx / CellWidth), y0 = (int)Math.Floor(ly / CellHeight);
            int x1 = (int)Math.Ceiling((lx + r.Width) / CellWidth) - 1, y1 = (int)Math.Ceiling((ly + r.Height) / CellHeight) - 1;
            for (int x = x0; x <= x1; x++) for (int y = y0; y <= y1; y++) if (this[x, y]) return true;
            return false;
        }
        public override bool Collide(Vector2 from, Vector2 to) {
            for (int i = 0; i <= 32; i++) if (Collide(Vector2.Lerp(from, to, i / 32f))) return true;
            return false;
        }
        public override bool CollideCircle(Vector2 c, float radius) => Collide(new Rectangle((int)(c.X - radius), (int)(c.Y - radius), (int)(radius * 2), (int)(radius * 2)));
        public override bool CollideGrid(Grid grid) => false;
        public override Collider Clone() { var g = new Grid(CellsX, CellsY, CellWidth, CellHeight) { Position = Position }; g.Data = (bool[,])Data.Clone(); return g; }
    }
}
