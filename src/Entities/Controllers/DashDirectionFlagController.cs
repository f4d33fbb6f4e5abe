/*
 * Sets a session flag named for the direction of each player dash, choosing from eight
 * configurable names. A DashListener calls OnDash, which maps the dash vector through
 * directionToFlag and sets that flag; in Temporary mode it first clears the other seven. In
 * Semipermanent mode the flags' values are recorded in Added, and on player death a static OnDie
 * handler clears every flag that was unset at that time. Permanent mode leaves flags set. Load and
 * Unload must be paired so the death handler is added and removed.
 */
using System;
using Monocle;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;

namespace Celeste.Mod.TorsaNix.Entities.Controllers;

[CustomEntity("TorsaNix/DashDirectionFlagController")]
[Tracked(false)]
class DashDirectionFlagController : Entity
{
    private string flagU, flagUR, flagR, flagDR, flagD, flagDL, flagL, flagUL;
    /// <summary>
    /// Flag values captured in Added. They are filled only in Semipermanent mode and are read by
    /// Player_OnDie.
    /// </summary>
    private bool origFlagU, origFlagUR, origFlagR, origFlagDR, origFlagD, origFlagDL, origFlagL,
                 origFlagUL;
    private Persistence persistence;
    private enum Persistence
    {
        Temporary,
        Semipermanent,
        Permanent
    };

    internal static void Load()
    {
        Everest.Events.Player.OnDie += Player_OnDie;
    }

    public DashDirectionFlagController(EntityData data, Vector2 offset)
        : base(data.Position + offset)
    {
        flagU = data.Attr("flagU", "");
        flagUR = data.Attr("flagUR", "");
        flagR = data.Attr("flagR", "");
        flagDR = data.Attr("flagDR", "");
        flagD = data.Attr("flagD", "");
        flagDL = data.Attr("flagDL", "");
        flagL = data.Attr("flagL", "");
        flagUL = data.Attr("flagUL", "");

        // Any value other than the two named ones, including a missing attribute, falls back to
        // Permanent.
        switch (data.Attr("persistence", ""))
        {
            case "Semipermanent":
                persistence = DashDirectionFlagController.Persistence.Semipermanent;
                break;
            case "Temporary":
                persistence = DashDirectionFlagController.Persistence.Temporary;
                break;
            default:
                persistence = DashDirectionFlagController.Persistence.Permanent;
                break;
        }

        Add(new DashListener
        {
            OnDash = new Action<Vector2>(OnDash)
        });
    }

    public override void Added(Scene scene)
    {
        base.Added(scene);

        // Creating instance temp flags
        if (persistence == DashDirectionFlagController.Persistence.Semipermanent)
        {
            origFlagU = SceneAs<Level>().Session.GetFlag(flagU);
            origFlagUR = SceneAs<Level>().Session.GetFlag(flagUR);
            origFlagR = SceneAs<Level>().Session.GetFlag(flagR);
            origFlagDR = SceneAs<Level>().Session.GetFlag(flagDR);
            origFlagD = SceneAs<Level>().Session.GetFlag(flagD);
            origFlagDL = SceneAs<Level>().Session.GetFlag(flagDL);
            origFlagL = SceneAs<Level>().Session.GetFlag(flagL);
            origFlagUL = SceneAs<Level>().Session.GetFlag(flagUL);
        }
    }

    /// <summary>
    /// Classifies the vector by the signs of its components: (0.7,-0.7) gives flagUR and (-1,0)
    /// gives flagL. A zero vector matches none of the tests and falls through to flagUL, as does
    /// any up-left vector.
    /// </summary>
    private string directionToFlag(Vector2 direction)
    {
        if (direction.X == 0f && direction.Y < 0f)
            return flagU;
        else if (direction.X > 0f && direction.Y < 0f)
            return flagUR;
        else if (direction.X > 0f && direction.Y == 0f)
            return flagR;
        else if (direction.X > 0f && direction.Y > 0f)
            return flagDR;
        else if (direction.X == 0f && direction.Y > 0f)
            return flagD;
        else if (direction.X < 0f && direction.Y > 0f)
            return flagDL;
        else if (direction.X < 0f && direction.Y == 0f)
            return flagL;
        else
            return flagUL;
    }

    private void OnDash(Vector2 direction)
    {
        if (persistence == DashDirectionFlagController.Persistence.Temporary)
        {
            // Setting all flags to false
            if (direction.X != 0f || direction.Y >= 0f) 
                SceneAs<Level>().Session.SetFlag(flagU, false);
            if ((direction.X <= 0f || direction.Y >= 0f))
                SceneAs<Level>().Session.SetFlag(flagUR, false);
            if ((direction.X <= 0f || direction.Y != 0f))
                SceneAs<Level>().Session.SetFlag(flagR, false);
            if ((direction.X <= 0f || direction.Y <= 0f))
                SceneAs<Level>().Session.SetFlag(flagDR, false);
            if (direction.X != 0f || direction.Y <= 0f)
                SceneAs<Level>().Session.SetFlag(flagD, false);
            if ((direction.X >= 0f || direction.Y <= 0f))
                SceneAs<Level>().Session.SetFlag(flagDL, false);
            if ((direction.X >= 0f || direction.Y != 0f))
                SceneAs<Level>().Session.SetFlag(flagL, false);
            if ((direction.X >= 0f || direction.Y >= 0f))
                SceneAs<Level>().Session.SetFlag(flagUL, false);
        }
        // This runs after the clearing, so the chosen flag ends up true in every mode.
        SceneAs<Level>().Session.SetFlag(directionToFlag(direction), true);
    }

    private static void Player_OnDie(Player player)
    {
        // Iterates every tracked controller in the dying player's scene; Temporary and Permanent
        // controllers are left untouched here.
        foreach (DashDirectionFlagController entity in player.Scene.Tracker.GetEntities<DashDirectionFlagController>())
        {
            // Semipermanent code & undoing temporary flags (if they were not already set)
            if (entity.persistence == DashDirectionFlagController.Persistence.Semipermanent)
            {
                // Only flags that were false when the controller was added are reset, so flags
                // already set beforehand survive the death.
                if (!entity.origFlagU)
                    player.SceneAs<Level>().Session.SetFlag(entity.flagU, false);
                if (!entity.origFlagUR)
                    player.SceneAs<Level>().Session.SetFlag(entity.flagUR, false);
                if (!entity.origFlagR)
                    player.SceneAs<Level>().Session.SetFlag(entity.flagR, false);
                if (!entity.origFlagDR)
                    player.SceneAs<Level>().Session.SetFlag(entity.flagDR, false);
                if (!entity.origFlagD)
                    player.SceneAs<Level>().Session.SetFlag(entity.flagD, false);
                if (!entity.origFlagDL)
                    player.SceneAs<Level>().Session.SetFlag(entity.flagDL, false);
                if (!entity.origFlagL)
                    player.SceneAs<Level>().Session.SetFlag(entity.flagL, false);
                if (!entity.origFlagUL)
                    player.SceneAs<Level>().Session.SetFlag(entity.flagUL, false);
            }

        }
    }
    internal static void Unload()
    {
        Everest.Events.Player.OnDie -= Player_OnDie;
    }
}
