/*
 * Turns a PortalDashRefill placed at exactly the same position into a lasting source of portal
 * dashes. Awake copies that refill's settings and removes the refill. If no such refill exists, or
 * the scene is not a Level, the propagator removes itself. After that, each frame, while its flag
 * is empty or set, any player with at least one dash and no PortalDashComponent gets a new one
 * built from the copied settings.
 */
using System.Collections.Generic;
using Monocle;
using Microsoft.Xna.Framework;
using Celeste.Mod.TorsaNix.Components;
using Celeste.Mod.Entities;

namespace Celeste.Mod.TorsaNix.Entities.Controllers;

[CustomEntity("TorsaNix/PermanentPortalPropagator")]
[Tracked(false)]
class PermanentPortalPropagator : Entity
{
  public float distance;
  public float speed;
  public string spritePath;
  public bool preserveState;
  public Color particleColor;
  public Color particleColor2;
  public bool cardinal;
  public string flag;
  public PermanentPortalPropagator(EntityData data, Vector2 offset) : base(data.Position + offset)
  {
    this.flag = data.Attr("flag", "");
  }

  public override void Awake(Scene scene)
  {
    base.Awake(scene);
    Level level = this.SceneAs<Level>();
    if (level != null)
    {
      List<Entity> entities = level.Tracker.GetEntities<PortalDashRefill>();
      foreach (PortalDashRefill refill in entities)
      {
        // Exact Vector2 equality: the refill must sit at the same coordinates as the propagator.
        if (refill.Position == this.Position)
        {
          this.distance = refill.distance;
          this.speed = refill.speed;
          this.preserveState = refill.preserveState;
          this.spritePath = refill.spritePath;
          this.particleColor = refill.particleColor;
          this.particleColor2 = refill.particleColor2;
          this.cardinal = refill.cardinal;
          refill.RemoveSelf();
          return;
        }
      }
    }
    RemoveSelf();
  }

  public override void Update()
  {
    base.Update();
    Level level = SceneAs<Level>();
    // Checking for an existing component keeps the player to one at a time.
    if (level != null && (this.flag == "" || level.Session.GetFlag(this.flag)) && level.Tracker.GetEntity<Player>() is Player player && player.Dashes > 0 && player.Get<PortalDashComponent>() == null)
    {
      player.Add(new PortalDashComponent(preserveState, spritePath, particleColor, particleColor2, speed, distance, cardinal));
    }
  }
}
