/*
 * Ends the player's portal dash on entry. If a PortalDashComponent is attached, its vortex is
 * removed at once when instant is set, or marked to disappear otherwise. The component is then
 * taken off the player.
 */
using Celeste;
using Celeste.Mod.TorsaNix.Components;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.TorsaNix.Triggers;

[CustomEntity("TorsaNix/ResetPortalDashTrigger")]
class ResetPortalDashTrigger : Trigger
{
    private bool instant;

    public ResetPortalDashTrigger(EntityData data, Vector2 offset) : base(data, offset)
    {
        instant = data.Bool("instant", false);
    }

    public override void OnEnter(Player player)
    {
        if (player.Get<PortalDashComponent>() is PortalDashComponent component)
        {
            if (instant) component.vortex.RemoveSelf();
            else component.vortex.disappear = true;
            player.Remove(component);
        }
    }
}
