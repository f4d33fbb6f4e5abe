/*
 * Ties a Vortex to the life of its entity. Adding the component builds a Vortex from the stored
 * settings and adds it to the entity's scene. Removing the component, or removing its entity,
 * marks the vortex to disappear and strips its Global and Persistent tags. At scene end the vortex
 * is removed outright. The entity must already be in a scene when the component is added, since
 * Added goes through entity.Scene.
 */
using Monocle;
using Microsoft.Xna.Framework;
using Celeste.Mod.TorsaNix.Entities;
using Celeste.Mod.TorsaNix.Entities.Utils;
using Celeste.Mod.Entities;
using Vortex = Celeste.Mod.TorsaNix.Entities.Utils.Vortex;

namespace Celeste.Mod.TorsaNix.Components;

class PortalDashComponent : Component
{
  public string sprites;
  public bool preserveState;

  public Color particleColor;
  public Color particleColor2;
  public Vortex vortex;

  public float speed;
  public float distance;
  public bool cardinal;
  public bool dashing = false;
  public PortalDashComponent(bool preserveState, string sprites, Color particleColor, Color particleColor2, float speed, float distance, bool cardinal) : base(true, true)
  {
    this.preserveState = preserveState;
    this.sprites = sprites;
    this.particleColor = particleColor;
    this.particleColor2 = particleColor2;
    this.speed = speed;
    this.distance = distance;
    this.cardinal = cardinal;
  }

  public override void Added(Entity entity)
  {
    // The vortex is a separate scene entity, kept in vortex so the removal overrides can reach it.
    entity.Scene.Add((Entity)(this.vortex = new Vortex(preserveState, sprites, particleColor, particleColor2, distance, cardinal)));
    base.Added(entity);
  }

  public override void Removed(Entity entity)
  {
    this.vortex.disappear = true;
    this.vortex.RemoveTag((int)Tags.Global);
    this.vortex.RemoveTag((int)Tags.Persistent);
    base.Removed(entity);
  }

  public override void SceneEnd(Scene scene)
  {
    this.vortex.RemoveSelf();
    base.SceneEnd(scene);
  }

  public override void EntityRemoved(Scene scene)
  {
    this.vortex.disappear = true;
    this.vortex.RemoveTag((int)Tags.Global);
    this.vortex.RemoveTag((int)Tags.Persistent);
    base.EntityRemoved(scene);
  }
}
