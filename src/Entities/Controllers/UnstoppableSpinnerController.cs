/*
 * While one of these controllers is in the level, track and rotating spinners keep moving after
 * touching the player: the OnPlayer hooks run the original method and then set Moving back to
 * true. On player death the controller also queues an end-of-frame pass. That pass finds the first
 * entity whose source name ends in TrackSpinnerMultinode and has a playerDead member set to true,
 * clears it, and updates that entity once.
 */
using Monocle;
using MonoMod.Utils;
using Microsoft.Xna.Framework;
using Celeste.Mod.Entities;

namespace Celeste.Mod.TorsaNix.Entities.Controllers;

[CustomEntity("TorsaNix/UnstoppableSpinnerController")]
[Tracked(false)]
class UnstoppableSpinnerController : Entity
{
  internal static void Load()
  {
    On.Celeste.TrackSpinner.OnPlayer += modOnPlayer;
    On.Celeste.RotateSpinner.OnPlayer += modOnPlayerAlt;
    Everest.Events.Player.OnDie += onDie;
  }

  internal static void Unload()
  {
    On.Celeste.TrackSpinner.OnPlayer -= modOnPlayer;
    On.Celeste.RotateSpinner.OnPlayer -= modOnPlayerAlt;
    Everest.Events.Player.OnDie -= onDie;
  }

  public UnstoppableSpinnerController(EntityData data, Vector2 offset) : base(data.Position + offset)
  {
  }

  public static void onDie(Player self)
  {
    if (self.SceneAs<Level>().Tracker.GetEntity<UnstoppableSpinnerController>() is UnstoppableSpinnerController controller && self.Scene is Level level)
    {
      // Deferred to the end of the frame, after this frame's updates have run.
      self.Scene.OnEndOfFrame += delegate() {
        foreach (Entity entity in level.Entities)
        {
          // Entities with no SourceData are skipped instead of throwing.
          if (entity.SourceData?.Name.EndsWith("TrackSpinnerMultinode") ?? false){
            DynamicData data = DynamicData.For(entity);
            if (data.Get("playerDead") is bool playerDead && playerDead)
            {
              data.Set("playerDead", false);
              entity.Update();
              // Only the first matching entity is reset.
              break;
            }
          }
        }
      };
    }
  }

  private static void modOnPlayer(On.Celeste.TrackSpinner.orig_OnPlayer orig, TrackSpinner self, Player player)
  {
    orig(self, player);
    if (player.SceneAs<Level>().Tracker.GetEntity<UnstoppableSpinnerController>() is UnstoppableSpinnerController spin)
    {
      self.Moving = true;
    }
  }

  private static void modOnPlayerAlt(On.Celeste.RotateSpinner.orig_OnPlayer orig, RotateSpinner self, Player player)
  {
    orig(self, player);
    if (player.SceneAs<Level>().Tracker.GetEntity<UnstoppableSpinnerController>() is UnstoppableSpinnerController spin)
    {
      self.Moving = true;
    }
  }
}
