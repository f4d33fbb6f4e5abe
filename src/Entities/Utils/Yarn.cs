/*
 * Shows a yarn image that starts at half scale with a random quarter-turn, grows toward full size
 * while fading out, then removes itself.
 */
using Microsoft.Xna.Framework;
using Monocle;
using Celeste.Mod.Entities;
using System;

namespace Celeste.Mod.TorsaNix.Entities.Utils;
class Yarn : Entity
{
    private Monocle.Image yarn;
    public Yarn(Vector2 Position) : base(Position)
    {
    }

    public override void Added(Scene scene)
    {
        Add(yarn = new Monocle.Image(GFX.Game["objects/Quanoren/TorsaNix/ThreadsUndoneController/yarn"]));
        yarn.CenterOrigin();
        yarn.Scale = new Vector2(0.5f, 0.5f);
        yarn.Rotation = Calc.Chance(Calc.Random, 0.5f) ? 0f : (float)(Math.PI / 2);
        Depth = 1500;
        base.Added(scene);
    }

    public override void Update()
    {
        // Closes a fifth of the gap each frame: 0.5, 0.6, 0.68 and so on. Alpha is 4×(1−scale), so
        // the image fades only once scale passes 0.75.
        yarn.Scale += (Vector2.One - yarn.Scale) / 5f;
        if (yarn.Scale.X > 0.99)
            RemoveSelf();
        yarn.Color = Color.White * ((1 - yarn.Scale.X) * 4);
        base.Update();
    }
}
