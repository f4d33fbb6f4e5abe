using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;
using System.Collections.Generic;

namespace Celeste.Mod.TorsaNix.Entities.Utils;

/// <summary>
/// Its nodes are seeds. Once every seed has been collected and the player stands on the ground,
/// a FlagSeedCutscene merges the seeds here and sets collectFlag. A main whose flag is already
/// set removes itself without placing its seeds.
/// </summary>
[CustomEntity("TorsaNix/FlagSeedMain")]
public class FlagSeedMain : Entity
{
    public List<FlagSeed> Seeds = new List<FlagSeed>();
    public string collectFlag;

    private bool started = false;

    public FlagSeedMain(EntityData data, Vector2 offset) : base(data.Position + offset)
    {
        collectFlag = data.Attr("collectFlag", "");
        foreach (Vector2 node in data.Nodes)
            Seeds.Add(new FlagSeed(node + offset));
        Depth = -100;
        Image image;
        Add(image = new Image(GFX.Game["objects/Quanoren/TorsaNix/FlagSeed/main"]));
        image.CenterOrigin();
    }

    public override void Added(Scene scene)
    {
        base.Added(scene);
        if (SceneAs<Level>().Session.GetFlag(collectFlag))
            RemoveSelf();
        else
            scene.Add(Seeds);
    }

    public override void Update()
    {
        base.Update();
        if (started)
        {
            // The cutscene sets the flag as its last step with the seeds.
            if (SceneAs<Level>().Session.GetFlag(collectFlag)) RemoveSelf();
            return;
        }

        if (Seeds.Count > 0 && Seeds.TrueForAll(s => s.collected)
            && Scene.Tracker.GetEntity<Player>() is Player player && !player.Dead && player.OnGround())
        {
            started = true;
            Scene.Add(new FlagSeedCutscene(this));
        }
    }
}
