/*
 * Keeps a flag set while the player is inside any trigger that shares that flag. The number of
 * occupied zones per flag is stored in the module session's ZoneFlagCounts. Awake resets that
 * count and clears the flag, which is why OnEnter and OnLeave can index the dictionary without
 * checking for the key.
 */
using Celeste;
using Celeste.Mod.TorsaNix.Module;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.TorsaNix.Triggers;

[CustomEntity("TorsaNix/ConnectedFlagZoneTrigger")]
[Tracked]
class ConnectedFlagZoneTrigger : Trigger
{

    private string flag;

    public ConnectedFlagZoneTrigger(EntityData data, Vector2 offset) : base(data, offset)
    {
        flag = data.String("flag");
    }

    public override void Awake(Scene scene)
    {
        if (!TorsaNixModule.Session.ZoneFlagCounts.ContainsKey(flag)) TorsaNixModule.Session.ZoneFlagCounts.Add(flag, 0);
        else TorsaNixModule.Session.ZoneFlagCounts[flag] = 0;
        
        SceneAs<Level>().Session.SetFlag(flag, false);
        base.Awake(scene);
    }

    public override void OnEnter(Player player)
    {
        Level level = player.SceneAs<Level>();
        if (level != null)
        {
            TorsaNixModule.Session.ZoneFlagCounts[flag]++;
            level.Session.SetFlag(flag, true);
        }
    }

    public override void OnLeave(Player player)
    {
        Level level = player.SceneAs<Level>();
        if (level != null)
        {
            TorsaNixModule.Session.ZoneFlagCounts[flag]--;

            // Only the last zone the player leaves clears the flag. For example, entering two
            // overlapping zones brings the count to 2; leaving one brings it to 1, and the flag
            // stays set.
            if (TorsaNixModule.Session.ZoneFlagCounts[flag] == 0)
                level.Session.SetFlag(flag, false);
        }
    }
}
