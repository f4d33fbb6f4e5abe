using System.Collections.Generic;
using Monocle;
using Microsoft.Xna.Framework;
using Celeste.Mod.Entities;

namespace Celeste.Mod.TorsaNix.Entities.Controllers;

/// <summary>
/// Keeps a session flag equal to whether the player's current sprite texture path ends with
/// spritePath.
/// </summary>
[CustomEntity("TorsaNix/PlayerSpriteFlagController")]
[Tracked(false)]
public class PlayerSpriteFlagController : Entity
{
  private string spritePath;
  private string flag;
  public PlayerSpriteFlagController(EntityData data, Vector2 offset) : base(data.Position + offset)
  {
    this.spritePath = data.Attr("spritePath", "");
    this.flag = data.Attr("flag", "");
  }

  public override void Update()
  {
    base.Update();
    if (this.flag != "" && this.SceneAs<Level>().Tracker.GetEntity<Player>() is Player sprite)
    {
      string path = sprite.Sprite.Texture.AtlasPath;
      int num;
      // Texture paths end in a two-digit frame number, such as "idle00". When spritePath does not
      // itself end in two digits, those digits are dropped so "idle" matches every frame. A path
      // shorter than 2 characters does not end in two digits.
      if ((this.spritePath.Length < 2 || !int.TryParse(this.spritePath.Substring(this.spritePath.Length - 2), out num)) && path.Length >= 2 && int.TryParse(path.Substring(path.Length - 2), out num))
        path = path.Remove(path.Length - 2);
      this.SceneAs<Level>().Session.SetFlag(this.flag, path.EndsWith(this.spritePath));
    }
  }

  /// <summary>
  /// Clears the flag only if no other controller with the same sprite and flag remains.
  /// </summary>
  public override void Removed(Scene scene)
  {
    bool noPrev = false;
    foreach (PlayerSpriteFlagController controller in scene.Tracker.GetEntities<PlayerSpriteFlagController>())
    {
      if (controller != this && controller.spritePath == this.spritePath && controller.flag == this.flag)
      {
        noPrev = true;
      }
    }
    if (!noPrev)
    {
      this.SceneAs<Level>().Session.SetFlag(this.flag, false);
    }
    base.Removed(scene);
  }

  public override void SceneEnd(Scene scene)
  {
    this.SceneAs<Level>().Session.SetFlag(this.flag, false);
    base.SceneEnd(scene);
  }
}
