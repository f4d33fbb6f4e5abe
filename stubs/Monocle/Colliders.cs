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
        public abstract float Width { get; }
        public abstract float Height { get; }
        public abstract float Left { get; }
        public abstract float Top { get; }
        public float Right => Left + Width;
        public float Bottom => Top + Height;
        public float CenterX => Left + Width / 2f;
        public float CenterY => Top + Height / 2f;
        public Vector2 AbsolutePosition => (Entity?.Position ?? Vector2.Zero) + Position;
        public float AbsoluteLeft => (Entity?.Position.X ?? 0) + Left;
        public float AbsoluteTop => (Entity?.Position.Y ?? 0) + Top;
        public Rectangle Bounds => new((int)AbsoluteLeft, (int)AbsoluteTop, (int)Width, (int)Height);

        public bool Collide(Entity entity) => entity.Collider != null && Collide(entity.Collider);
        /// <summary>
        /// Monocle's Collider also handles collider lists and throws for a collider type it cannot
        /// test against. This stub returns false for any other type.
        /// </summary>
        public bool Collide(Collider other) => other switch {
            Grid g => CollideGrid(g),
            Hitbox h => Collide(h.AbsRect()),
            Circle c => CollideCircle(c.AbsoluteCenter, c.Radius),
            _ => false
        };
        public abstract bool Collide(Rectangle rect);
        public abstract bool CollideCircle(Vector2 center, float radius);
        public virtual bool CollideGrid(Grid grid) => grid.Collide(new Rectangle((int)Math.Floor(AbsoluteLeft), (int)Math.Floor(AbsoluteTop), (int)Math.Ceiling(Width), (int)Math.Ceiling(Height)));
    }

    public class Hitbox : Collider {
        private float width, height;
        public Hitbox(float width, float height, float x = 0, float y = 0) { this.width = width; this.height = height; Position = new Vector2(x, y); }
        public override float Width => width;
        public override float Height => height;
        public override float Left => Position.X;
        public override float Top => Position.Y;
        internal (float l, float t, float r, float b) Abs() => (AbsoluteLeft, AbsoluteTop, AbsoluteLeft + width, AbsoluteTop + height);
        /// <summary>
        /// Another hitbox is first turned into this whole-pixel rectangle, unlike Monocle, which
        /// compares two hitboxes by float bounds. A box spanning 0 to 10.2 touches one starting at
        /// 10.5 here, because that one becomes a rectangle from 10, but it does not touch it in
        /// Monocle.
        /// </summary>
        internal Rectangle AbsRect() => new((int)Math.Floor(AbsoluteLeft), (int)Math.Floor(AbsoluteTop), (int)Math.Ceiling(width), (int)Math.Ceiling(height));
        public override bool Collide(Rectangle r) { var a = Abs(); return a.r > r.Left && a.b > r.Top && a.l < r.Right && a.t < r.Bottom; }
        public override bool CollideCircle(Vector2 c, float radius) {
            var a = Abs();
            var closest = new Vector2(MathHelper.Clamp(c.X, a.l, a.r), MathHelper.Clamp(c.Y, a.t, a.b));
            return Vector2.DistanceSquared(closest, c) < radius * radius;
        }
    }

    public class Circle : Collider {
        public float Radius;
        public Circle(float radius, float x = 0, float y = 0) { Radius = radius; Position = new Vector2(x, y); }
        public override float Width => Radius * 2;
        public override float Height => Radius * 2;
        public override float Left => Position.X - Radius;
        public override float Top => Position.Y - Radius;
        public Vector2 AbsoluteCenter => AbsolutePosition;
        public override bool Collide(Rectangle r) => new Hitbox(r.Width, r.Height, r.X, r.Y).CollideCircle(AbsoluteCenter, Radius);
        public override bool CollideCircle(Vector2 c, float radius) => Vector2.DistanceSquared(AbsoluteCenter, c) < (Radius + radius) * (Radius + radius);
        public override bool CollideGrid(Grid grid) => grid.Collide(new Rectangle((int)AbsoluteLeft, (int)AbsoluteTop, (int)Width, (int)Height));
    }

    public class Grid : Collider {
        public float CellWidth, CellHeight;
        public bool[,] Data;
        public Grid(int cellsX, int cellsY, float cellWidth, float cellHeight) { Data = new bool[cellsX, cellsY]; CellWidth = cellWidth; CellHeight = cellHeight; }
        public int CellsX => Data.GetLength(0);
        public int CellsY => Data.GetLength(1);
        public bool this[int x, int y] => x >= 0 && y >= 0 && x < CellsX && y < CellsY && Data[x, y];
        public override float Width => CellWidth * CellsX;
        public override float Height => CellHeight * CellsY;
        public override float Left => Position.X;
        public override float Top => Position.Y;
        public override bool Collide(Rectangle r) {
            float lx = r.Left - AbsoluteLeft, ly = r.Top - AbsoluteTop;
            int x0 = (int)Math.Floor(lx / CellWidth), y0 = (int)Math.Floor(ly / CellHeight);
            int x1 = (int)Math.Ceiling((lx + r.Width) / CellWidth) - 1, y1 = (int)Math.Ceiling((ly + r.Height) / CellHeight) - 1;
            for (int x = x0; x <= x1; x++) for (int y = y0; y <= y1; y++) if (this[x, y]) return true;
            return false;
        }
        public override bool CollideCircle(Vector2 c, float radius) => Collide(new Rectangle((int)(c.X - radius), (int)(c.Y - radius), (int)(radius * 2), (int)(radius * 2)));
        /// <summary>
        /// Grid against grid gives false here, where Monocle throws NotImplementedException.
        /// </summary>
        public override bool CollideGrid(Grid grid) => false;
    }
}
