/*
 * Holds only a flag name read from map data and has no behaviour of its own; it is tracked, so it
 * can be looked up through the scene tracker.
 */
using FMOD.Studio;
using Microsoft.Xna.Framework;
using Monocle;
using Celeste.Mod.Entities;

namespace Celeste.Mod.TorsaNix.Entities.Controllers;

[CustomEntity("TorsaNix/CrystalDashController")]
[Tracked(false)]
class CrystalDashController : Entity
{
    public string flag;

    public CrystalDashController(EntityData data, Vector2 offset)
            : base(data.Position + offset)
    {
        flag = data.Attr("flag", "");
    }
}
