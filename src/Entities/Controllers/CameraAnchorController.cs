/*
 * Pins the player's camera to a fixed point. On Awake and on every Update it looks up the tracked
 * Player and rewrites that player's camera anchor fields, so the anchor is reapplied each frame
 * for as long as this entity is in the level.
 */
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.TorsaNix.Entities.Controllers;

[CustomEntity("TorsaNix/CameraAnchorController")]
[Tracked(false)]
class CameraAnchorController : Entity
{
    private Vector2 cameraOffset = Vector2.Zero;
    public CameraAnchorController(EntityData data, Vector2 offset) : base(data.Position + offset)
    {
        cameraOffset = new Vector2(data.Float("offsetX", 0),
                                   data.Float("offsetY", 0));
    }

    public override void Awake(Scene scene)
    {
        base.Awake(scene);
        if (SceneAs<Level>() is Level level &&
            level.Tracker.GetEntity<Player>() is Player player)
        {
            AnchorCamera(player);
        }
    }

    public override void Update()
    {
        base.Update();
        if (SceneAs<Level>() is Level level &&
            level.Tracker.GetEntity<Player>() is Player player)
        {
            AnchorCamera(player);
        }
    }

    public void AnchorCamera(Player player)
    {
        // This is the top-left corner of a viewport centred on the room, shifted by the configured
        // offset. For example, a room centred at (480,270) with a 320x180 viewport gives (320,180)
        // before the offset; halving an odd width or height rounds down.
        player.CameraAnchor = player.level.Bounds.Center.ToVector2() -
                                new Vector2(player.level.Camera.Viewport.Width / 2, player.level.Camera.Viewport.Height / 2) +
                                cameraOffset;
        player.CameraAnchorLerp = Vector2.One;
        player.CameraAnchorIgnoreX = false;
        player.CameraAnchorIgnoreY = false;
    }
}
