/*
 * Component for the player that lets an outside caller end a shrine approach; CancelShrine does
 * nothing unless its entity is a Player.
 */
using Monocle;
using Microsoft.Xna.Framework;
using Celeste.Mod.TorsaNix.Entities;
using Celeste.Mod.Entities;

namespace Celeste.Mod.TorsaNix.Components;

class CancelShrineComponent : Component
{
  LonnShrine shrine;
  public CancelShrineComponent(LonnShrine shrine) : base(true, true)
  {
    this.shrine = shrine;
  }

  public void CancelShrine() {
    if (this.Entity is Player player)
    {
      shrine.ConcludeApproach(player);
    }
  }
}
