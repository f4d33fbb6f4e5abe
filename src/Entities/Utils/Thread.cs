/*
 * Draws a rotated thread image that fades in, holds for delay seconds, then fades out and removes
 * itself.
 */
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.TorsaNix.Entities.Utils;

internal class Thread : Entity
{
    private Image thread;
    private float rotation;
    private float delay;
    private float alpha = 0f;
    private bool appeared = false;
    public Thread(Vector2 Position, float rotation, float delay) : base(Position)
    {
        this.rotation = rotation;
        this.delay = delay;
    }

    public override void Added(Scene scene)
    {
        Add(thread = new Image(GFX.Game["objects/Quanoren/TorsaNix/ThreadDoll/thread"]));
        thread.CenterOrigin();
        thread.Rotation = rotation;
        Depth = 2000;
        base.Added(scene);
    }

    public override void Update()
    {
        if (!appeared)
        {
            // Adding four times the delta time fades the thread in over about a quarter second,
            // then alpha is clamped to 1 and the hold starts.
            if (alpha < 1f) alpha += Engine.DeltaTime * 4f;
            else
            {
                alpha = 1f;
                appeared = true;
            }
        }
        else
        {
            // The delay counts down only after the fade-in, so the thread is fully visible for
            // delay seconds.
            if (delay > 0f) delay -= Engine.DeltaTime;
            else
            {
                alpha -= Engine.DeltaTime * 4f;
                // The fade-out also takes a quarter second, and the entity removes itself once
                // alpha drops below zero.
                if (alpha < 0f) RemoveSelf();
            }
        }
        thread.Color = Color.White * alpha;
        base.Update();
    }
}
