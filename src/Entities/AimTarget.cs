using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.TorsaNix.Entities;

/// <summary>
/// An invisible point that torsanix.aim decals with a matching targetTag turn toward. They aim at
/// its Center: the middle of its area, or its position when it has no size.
/// </summary>
[CustomEntity("TorsaNix/AimTarget")]
[Tracked]
public class AimTarget : Entity
{
    public string targetTag;

    public AimTarget(EntityData data, Vector2 offset) : base(data.Position + offset)
    {
        targetTag = data.Attr("targetTag", "");
        Collider = new Hitbox(data.Width, data.Height);
        Collidable = false;
        Visible = false;
    }
}
