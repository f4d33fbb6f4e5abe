using System;
using System.Collections.Generic;
using Monocle;
using Celeste.Mod.Entities;
using Celeste;
using Microsoft.Xna.Framework;
using MonoMod;

namespace Celeste.Mod.TorsaNix.Entities;

[Tracked(false)]
public class PlayerSpriteFlagController : Entity
{
    private string spritePath;

    private string flag;

    public PlayerSpriteFlagController(EntityData data, Vector2 offset) : base(data.Position + offset)
    {
        spritePath = data.Attr("spritePath", "");
        flag = data.Attr("flag", "");
    }

    public override void Update()
    {
        base.Update();
        if (flag != "")
        {
            Player entity = SceneAs<Level>().Tracker.GetEntity<Player>();
            if (entity != null)
            {
                string texture = entity.Sprite.Texture.AtlasPath;
                // When the configured path does not end in two digits but the current texture
                // does, those two digits are stripped so a base name matches every animation
                // frame; "idle00" becomes "idle". A path shorter than two characters does not end
                // in two digits.
                if ((spritePath.Length < 2 || !int.TryParse(spritePath.Substring(spritePath.Length - 2), out int i)) && texture.Length >= 2 && int.TryParse(texture.Substring(texture.Length - 2), out i)) texture = texture.Remove(texture.Length - 2);
                SceneAs<Level>().Session.SetFlag(flag, texture.EndsWith(spritePath));
            }
        }
    }

    public override void Removed(Scene scene)
    {
        bool otherEntities = false;
        // The flag is cleared only when no other controller with the same path and flag stays in
        // the scene, so a duplicate does not switch off a flag it still drives.
        foreach (PlayerSpriteFlagController e in scene.Tracker.GetEntities<PlayerSpriteFlagController>())
        {
            if (e != this && e.spritePath == spritePath && e.flag == flag)
            {
                otherEntities = true;
            }
        }
        if (!otherEntities) SceneAs<Level>().Session.SetFlag(flag, false);
        base.Removed(scene);
    }

    public override void SceneEnd(Scene scene)
    {
        // At scene end the flag is always cleared, so it does not carry over in the session.
        SceneAs<Level>().Session.SetFlag(flag, false);
        base.SceneEnd(scene);
    }
}
