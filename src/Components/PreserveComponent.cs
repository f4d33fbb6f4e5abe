/*
 * Saves the player's movement state when a dash starts, if a crystal dash controller is present
 * and its session flag is empty or set, and writes that state back shortly after the dash ends.
 * The dash-begin hook attaches the snapshot component and spawns an indicator. The dash-end hook
 * releases its countdown, and the player update hook counts down and then restores. Bounces, super
 * jumps, super wall jumps, boosts, dream dashes and cassette flight remove the component first, so
 * those moves keep their own momentum instead of being reverted.
 */
using Celeste.Mod.TorsaNix.Entities.Controllers;
using Celeste.Mod.TorsaNix.Entities.Utils;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.TorsaNix.Components;

/// <summary>
/// Built inactive and invisible, so Monocle never runs its own update or render; all timing is
/// driven from the player hooks below.
/// </summary>
internal class PreserveComponent(Vector2 prevSpeed, bool prevAutoJump, float prevVarJumpTimer, bool prevLaunched, float prevVarJumpSpeed, int prevForceMoveX, float prevForceMoveXTimer) : Component(false, false)
{
    public Vector2 prevSpeed = prevSpeed;
    public bool prevAutoJump = prevAutoJump;
    public float prevVarJumpTimer = prevVarJumpTimer;
    public bool prevLaunched = prevLaunched;
    public float prevVarJumpSpeed = prevVarJumpSpeed;
    public int prevForceMoveX = prevForceMoveX;
    public float prevForceMoveXTimer = prevForceMoveXTimer;

    /// <summary>
    /// Restore delay in seconds, counted down only once waiting is false.
    /// </summary>
    public float timer = 0.1f;
    /// <summary>
    /// True while the dash is still running; the countdown is held until the dash-end hook clears
    /// it.
    /// </summary>
    public bool waiting = true;

    /// <summary>
    /// Must be paired with Unload, which detaches the same eleven hooks.
    /// </summary>
    public static void Load()
    {
        On.Celeste.Player.DashBegin += modDashBegin;
        On.Celeste.Player.DashEnd += modDashEnd;
        On.Celeste.Player.Update += modUpdate;
        On.Celeste.Player.Bounce += modBounce;
        On.Celeste.Player.SideBounce += modSideBounce;
        On.Celeste.Player.SuperBounce += modSuperBounce;
        On.Celeste.Player.SuperJump += modSuperJump;
        On.Celeste.Player.SuperWallJump += modSuperWallJump;
        On.Celeste.Player.BoostBegin += modBoostBegin;
        On.Celeste.Player.DreamDashBegin += modDreamDashBegin;
        On.Celeste.Player.StartCassetteFly += modStartCassetteFly;
    }

    /// <summary>
    /// Removing the snapshot before the original runs cancels any pending restore, so the bounce
    /// speed is not overwritten a moment later; the hooks below follow the same pattern.
    /// </summary>
    static void modBounce(On.Celeste.Player.orig_Bounce orig, Player self, float fromY)
    {
        self.Remove(self.Get<PreserveComponent>());
        orig(self, fromY);
    }

    static bool modSideBounce(On.Celeste.Player.orig_SideBounce orig, Player self, int dir, float fromX, float fromY)
    {
        self.Remove(self.Get<PreserveComponent>());
        return orig(self, dir, fromX, fromY);
    }

    static void modSuperBounce(On.Celeste.Player.orig_SuperBounce orig, Player self, float fromY)
    {
        self.Remove(self.Get<PreserveComponent>());
        orig(self, fromY);
    }

    static void modSuperJump(On.Celeste.Player.orig_SuperJump orig, Player self)
    {
        self.Remove(self.Get<PreserveComponent>());
        orig(self);
    }

    static void modSuperWallJump(On.Celeste.Player.orig_SuperWallJump orig, Player self, int dir)
    {
        self.Remove(self.Get<PreserveComponent>());
        orig(self, dir);
    }

    static void modBoostBegin(On.Celeste.Player.orig_BoostBegin orig, Player self)
    {
        self.Remove(self.Get<PreserveComponent>());
        orig(self);
    }

    static void modDreamDashBegin(On.Celeste.Player.orig_DreamDashBegin orig, Player self)
    {
        self.Remove(self.Get<PreserveComponent>());
        orig(self);
    }

    static void modStartCassetteFly(On.Celeste.Player.orig_StartCassetteFly orig, Player self, Vector2 target, Vector2 control)
    {
        self.Remove(self.Get<PreserveComponent>());
        orig(self, target, control);
    }

    static void modDashBegin(On.Celeste.Player.orig_DashBegin orig, Player self)
    {
        CrystalDashController controller = self.SceneAs<Level>().Tracker.GetEntity<CrystalDashController>();
        // The flag is checked only here; the end and update hooks only require the controller to
        // exist.
        if (controller is not null && (controller.flag == "" || self.level.Session.GetFlag(controller.flag)))
        {
            PreserveComponent preserver = self.Get<PreserveComponent>();
            if (preserver is null)
            {
                // Captured before the original DashBegin runs, so the snapshot holds the pre-dash
                // speed and jump state.
                self.Add(new PreserveComponent(self.Speed, self.AutoJump, self.varJumpTimer, self.launched, self.varJumpSpeed, self.forceMoveX, self.forceMoveXTimer));
                self.Scene.Add(new RhombusIndicator(true));
            }
            else
            {
                // A second dash before the restore keeps the first snapshot and only resets the
                // countdown, so the later restore returns the state from before the first dash.
                preserver.waiting = true;
                preserver.timer = 0.1f;
            }
        }
        orig(self);
    }

    static void modDashEnd(On.Celeste.Player.orig_DashEnd orig, Player self)
    {
        // The original DashEnd runs first, and only afterwards is the countdown released.
        orig(self);
        if (self.SceneAs<Level>().Tracker.GetEntity<CrystalDashController>() is not null)
        {
            PreserveComponent preserver = self.Get<PreserveComponent>();
            if (preserver is not null) preserver.waiting = false;
        }
    }

    static void modUpdate(On.Celeste.Player.orig_Update orig, Player self)
    {
        // Restoring after the original update means the saved values replace whatever this frame
        // computed.
        orig(self);
        if (self.SceneAs<Level>().Tracker.GetEntity<CrystalDashController>() is not null)
        {
            PreserveComponent preserver = self.Get<PreserveComponent>();
            if (preserver is not null && !preserver.waiting)
            {
                preserver.timer -= Engine.DeltaTime;
                // Example: with 0.1 s left and a delta of 1/60 s per update, the saved fields are
                // written back after about six updates.
                if (preserver.timer <= 0)
                {
                    self.Scene.Add(new RhombusIndicator(false));
                    self.Speed = preserver.prevSpeed;
                    self.AutoJump = preserver.prevAutoJump;
                    self.varJumpTimer = preserver.prevVarJumpTimer;
                    self.launched = preserver.prevLaunched;
                    self.varJumpSpeed = preserver.prevVarJumpSpeed;
                    self.forceMoveX = preserver.prevForceMoveX;
                    self.forceMoveXTimer = preserver.prevForceMoveXTimer;
                    // Removing the component ends the cycle, so the next qualifying dash takes a
                    // fresh snapshot.
                    self.Remove(preserver);
                }
            }
        }
    }

    /// <summary>
    /// Detaches every hook added in Load.
    /// </summary>
    public static void Unload()
    {
        On.Celeste.Player.DashBegin -= modDashBegin;
        On.Celeste.Player.DashEnd -= modDashEnd;
        On.Celeste.Player.Update -= modUpdate;
        On.Celeste.Player.Bounce -= modBounce;
        On.Celeste.Player.SideBounce -= modSideBounce;
        On.Celeste.Player.SuperBounce -= modSuperBounce;
        On.Celeste.Player.SuperJump -= modSuperJump;
        On.Celeste.Player.SuperWallJump -= modSuperWallJump;
        On.Celeste.Player.BoostBegin -= modBoostBegin;
        On.Celeste.Player.DreamDashBegin -= modDreamDashBegin;
        On.Celeste.Player.StartCassetteFly -= modStartCassetteFly;
    }
}
