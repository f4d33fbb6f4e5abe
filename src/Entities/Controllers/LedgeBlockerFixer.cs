using Celeste.Mod.Entities;
using Monocle;
using Microsoft.Xna.Framework;
using On.Celeste;

namespace Celeste.Mod.TorsaNix.Entities.Controllers;

//Sets some LedgeBlocker things to fix issues with Gravity Helper. Does not work when LedgeBlocker has an extended CollideCheck in a larger hitbox.
[CustomEntity("TorsaNix/LedgeBlockerFixer")]
[Tracked(false)]
public class LedgeBlockerFixer : Entity
{
    internal static void Load()
    {
        On.Celeste.LedgeBlocker.HopBlockCheck += modHopBlockCheck;
    }

    internal static void Unload()
    {
        On.Celeste.LedgeBlocker.HopBlockCheck -= modHopBlockCheck;
    }

    private static bool modHopBlockCheck(On.Celeste.LedgeBlocker.orig_HopBlockCheck orig, LedgeBlocker self, Player player)
    {
        // Replaces the vanilla check only while a fixer is in the room; otherwise runs orig.
        if(self.SceneAs<Level>().Tracker.GetEntity<LedgeBlockerFixer>() is LedgeBlockerFixer fixer)
        {
            //Return true if the post-license-fixed hopping check returns true.
            if (self.Blocking && player.CollideCheck(self.Entity, player.Position + Vector2.UnitX * (int)player.Facing * 8f + Vector2.UnitY * (player.SceneAs<Level>().Session.GetFlag("GravityHelper_PlayerInverted") ? 5 : -5)))
            {
                // A custom BlockChecker has the final say when the probe hits.
                if (self.BlockChecker != null)
                {
                    return self.BlockChecker(player);
                }
                return true;
            }
            return false;
        }
        return orig(self, player);
    }
}
