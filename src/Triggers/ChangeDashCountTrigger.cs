/*
 * Sets the player's dash count when they enter the trigger. For onSpawn triggers, it does so only
 * once, when the player spawns inside the trigger. Load and Unload attach and detach the static
 * spawn handler on Everest's player spawn event, so they must be called in pairs. Awake removes
 * onSpawn triggers when the player's intro type is not Respawn.
 */
using Celeste;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.TorsaNix.Triggers;

[CustomEntity("TorsaNix/ChangeDashCountTrigger")]
[Tracked]
class ChangeDashCountTrigger : Trigger
{
    
    private int dashes;
    private bool onSpawn;
    private string condition;

    public static void Load()
    {
        Everest.Events.Player.OnSpawn += SpawnHandler;
    }

    public static void Unload()
    {
        Everest.Events.Player.OnSpawn -= SpawnHandler;
    }

    public ChangeDashCountTrigger(EntityData data, Vector2 offset) : base(data, offset)
    {
        dashes = data.Int("dashes");
        onSpawn = data.Bool("onSpawn");
        condition = data.Attr("condition", "always");
    }

    private void ChangeDashes(Player player)
    {
        // Example with dashes 2 and a player holding 1 dash: "always" and "increase" set the count
        // to 2, while "decrease" does nothing. Any other condition value never changes the count.
        if (condition == "always" ||
            (condition == "increase" && player.Dashes < dashes) ||
            (condition == "decrease" && player.Dashes > dashes))
        {
            player.Dashes = dashes;
        }
    }

    public override void OnEnter(Player player)
    {
        ChangeDashes(player);
    }

    private static void SpawnHandler(Player self)
    {
        var scene = self.SceneAs<Level>();
        foreach (ChangeDashCountTrigger trigger in scene.Tracker.GetEntities<ChangeDashCountTrigger>())
        {
            if (trigger.onSpawn)
            {
                if (trigger.Collider.Collide(self)) trigger.ChangeDashes(self);
                // Each onSpawn trigger removes itself after the first spawn, whether or not it
                // touched the player, so it acts at most once.
                trigger.RemoveSelf();
            }
        }
    }

    public override void Awake(Scene scene)
    {
        if (onSpawn)
        {
            var player = scene.Tracker.GetEntity<Player>();
            if (player.IntroType != Player.IntroTypes.Respawn) RemoveSelf();
        }
        base.Awake(scene);
    }
}
