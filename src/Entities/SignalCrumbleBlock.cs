/*
 * Acts as a placeholder solid. Once awake, it fills its rectangle with 8x8 SingleCrumbleBlock
 * tiles that share its settings, then removes itself.
 */
using Microsoft.Xna.Framework;
using Monocle;
using Celeste.Mod.Entities;
using Celeste.Mod.TorsaNix.Entities.Utils;

namespace Celeste.Mod.TorsaNix.Entities;

[CustomEntity("TorsaNix/SignalCrumbleBlock")]
public class SignalCrumbleBlock : Solid
{
	private readonly bool oneUse;

	private readonly float respawnDelay;

    private readonly float spreadDelay;

    private readonly string blockTexture;

    private readonly string outlineTexture;

    public SignalCrumbleBlock(EntityData data, Vector2 offset) : base(data.Position + offset, data.Width, data.Height, false)
	{
		oneUse = data.Bool("oneUse");
        respawnDelay = data.Float("respawnDelay", 0f);
        spreadDelay = data.Float("spreadDelay", 0f);
        blockTexture = data.Attr("blockTexture", "");
        outlineTexture = data.Attr("outlineTexture", "");
    }
    public override void Awake(Scene scene)
    {
        base.Awake(scene);
        // Tile counts round up: a width of 20 gives 20/8 = 2.5, so tiles start at x offsets 0, 8
        // and 16, and the last one overhangs by 4.
        for (int i = 0; i < (float)Width / 8f; i++)
        {
            for (int j = 0; j < (float)Height / 8f; j++)
            {
                scene.Add(new SingleCrumbleBlock(Position + new Vector2(i * 8, j * 8), oneUse, respawnDelay, spreadDelay, blockTexture, outlineTexture));
            }
        }
        RemoveSelf();
    }
}
