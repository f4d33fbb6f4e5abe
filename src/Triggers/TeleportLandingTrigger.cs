/*
 * Clears the player's leftover motion when the player is inside this trigger at room load. Awake
 * checks for overlap, resets the player if needed, and then removes the trigger.
 */
using Celeste;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.TorsaNix.Triggers;

[CustomEntity("TorsaNix/TeleportLandingTrigger")]
class TeleportLandingTrigger : Trigger
{
    public TeleportLandingTrigger(EntityData data, Vector2 offset) : base(data, offset) { }

    public override void Awake(Scene scene)
    {
        base.Awake(scene);
        Player player = Scene.Tracker.GetEntity<Player>();

        // A player in the intro-respawn state is left alone. Any other overlapping player has
        // speed, jump state, forced movement, dash timers and subpixel remainder zeroed. The
        // player is then forced into the normal state, and the camera snaps to the player's camera
        // target.
        if (Collider.Collide(player) && player.StateMachine.state != Player.StIntroRespawn)
        {
            player.Speed = Vector2.Zero;
            player.AutoJump = false;
            player.AutoJumpTimer = 0f;
            player.varJumpSpeed = 0f;
            player.jumpGraceTimer = 0f;
            player.varJumpTimer = 0f;
            player.forceMoveX = 0;
            player.forceMoveXTimer = 0f;
            player.StateMachine.ForceState(Player.StNormal);
            player.dashAttackTimer = 0f;
            player.dashTrailCounter = 0;
            player.Sprite.Scale = Vector2.One;
            player.movementCounter = new Vector2(0f, 0f);
            player.SceneAs<Level>().Camera.position = player.CameraTarget;
            player.JustRespawned = true;
        }

        // The trigger is removed in every case, so it only ever acts during its first Awake.
        RemoveSelf();
    }
}
