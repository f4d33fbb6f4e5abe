using Celeste;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.TorsaNix.Triggers;

/// <summary>
/// Removes entities whose type name ends with className. With one node it removes only the matching
/// entity nearest that node.
/// </summary>
[CustomEntity("TorsaNix/EntityRemoveTrigger")]
class EntityRemoveTrigger : Trigger
{
    private string className;
    private bool onlyOnce;

    private Vector2 node = Vector2.Zero;

    public EntityRemoveTrigger(EntityData data, Vector2 offset) : base(data, offset)
    {
        // Name of the class of the entities that needs to be removed (without the full name)
        className = data.Attr("className", "");
        // This trigger needs to be used only once?
        onlyOnce = data.Bool("onlyOnce", false);
        // Option to remove entity closest to that node instead of removing all entities
        if (data.Nodes.Length == 1) node = data.Nodes[0] + offset;
    }

    public override void OnEnter(Player player)
    {
        // Vector2.Zero stands for "no node", so a node placed exactly at the world origin behaves
        // like no node.
        if (node == Vector2.Zero)
        {
            foreach (Entity entity in player.level.Entities)
            {
                // EndsWith on the short type name: an empty className matches every entity, and
                // "Spinner" also matches any type name ending in it.
                if ((entity.GetType().Name).EndsWith(className)) entity.RemoveSelf();
            }
        }
        else
        {
            float closestDistance = 0f;
            float distance = 0f;
            Entity closest = null;
            foreach (Entity entity in player.level.Entities)
            {
                if ((entity.GetType().Name).EndsWith(className))
                {
                    // The first match seeds the search; later ones replace it only when strictly
                    // closer, so ties keep the earlier entity.
                    if (closest == null)
                    {
                        closest = entity;
                        closestDistance = Vector2.Distance(node, closest.Position);
                        continue;
                    }
                    if (closestDistance > (distance = Vector2.Distance(node, entity.Position)))
                    {
                        closestDistance = distance;
                        closest = entity;
                    }
                }
            }
            if (closest != null) closest.RemoveSelf();
        }
        if (onlyOnce) RemoveSelf();
    }
}
