/*
 * Map entity that only stores its flag attribute, which is empty when absent; it adds no behaviour
 * to the base Entity.
 */
using Monocle;
using Microsoft.Xna.Framework;
using Celeste.Mod.Entities;

namespace Celeste.Mod.TorsaNix.Entities.Controllers;

[CustomEntity("TorsaNix/ThreadsUndoneController")]
[Tracked(false)]
class ThreadsUndoneController : Entity
{
  public string flag;
  public ThreadsUndoneController(EntityData data, Vector2 offset) : base(data.Position + offset)
  {
    this.flag = data.Attr("flag", "");
  }
}
