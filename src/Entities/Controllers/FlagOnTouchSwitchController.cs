/*
 * Sets a flag once Switch.Check reports true for the scene. Without unset, it removes itself after
 * setting the flag. With unset, it stays and clears the flag when removed, so the flag lasts only
 * while it is in the scene.
 */
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.TorsaNix.Entities.Controllers;

[CustomEntity("TorsaNix/FlagOnTouchSwitchController")]
[Tracked(false)]
class FlagOnTouchSwitchController : Entity
{
    private string flag;
    private bool unset;

    public FlagOnTouchSwitchController(EntityData data, Vector2 offset)
        : base(data.Position + offset)
    {
        flag = data.Attr("flag", "");
        unset = data.Bool("unset", false);
    }

    public override void Update()
    {
        base.Update();
        if(Switch.Check(Scene))
        {
            SceneAs<Level>().Session.SetFlag(flag, true);
            if(!unset)
                RemoveSelf();
        }
    }

    public override void Removed(Scene scene)
    {
        if (unset)
            SceneAs<Level>().Session.SetFlag(flag, false);
        base.Removed(scene);
    }
}
