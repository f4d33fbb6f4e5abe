using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.TorsaNix.Entities
{
    /// <summary>
    /// An area that LonnBlocks, their extensions and the shrines they carry cannot slide into.
    /// It is a plain entity, not a solid, so the player passes through it.
    /// </summary>
    [CustomEntity("TorsaNix/LonnBarrier")]
    [Tracked]
    public class LonnBarrier : Entity
    {
        public LonnBarrier(EntityData data, Vector2 offset) : base(data.Position + offset)
        {
            Depth = -8500;
            Collider = new Hitbox(data.Width, data.Height);
        }

        public override void Render()
        {
            Draw.Rect(Collider.Bounds, Color.White * 0.15f);
            Draw.HollowRect(X, Y, Width, Height, Color.White * 0.4f);
        }
    }
}
