/*
 * Plays a one-shot rhombus pulse a little above where the player stands when it is added. A start
 * pulse begins at full size in cyan and shrinks, any other begins at zero in magenta and grows,
 * and the entity removes itself once the scale leaves the 0 to 1 range.
 */
using Monocle;
using Celeste;
using Microsoft.Xna.Framework;

namespace Celeste.Mod.TorsaNix.Entities;

internal class RhombusIndicator : Entity
{
    private bool start;

    private Image rhombus;

    private Color color;

    private float alpha;

    public RhombusIndicator(bool start) : base(Vector2.Zero)
    {
        this.start = start;
    }

    public override void Added(Scene scene)
    {
        Add(rhombus = new Image(GFX.Game["objects/Quanoren/TorsaNix/CrystalDashController/rhombus"]));
        rhombus.CenterOrigin();
        if (!start) rhombus.Scale = new Vector2(0, 0);
        color = start ? new Color(0, 255, 255) : new Color(255, 0, 191);
        alpha = start ? 0 : 1;
        rhombus.Color = color * alpha;
        if (scene is Level level && level.Tracker.GetEntity<Player>() is Player player)
        {
            Position = player.Position + new Vector2(0, -7);
        }
        Depth = 100;
        base.Added(scene);
    }

    public override void Update()
    {
        // Scale moves 0.075 per frame, so a growing pulse passes 1 after 14 updates; alpha is
        // twice the distance from full size, giving 1 at scale 0.5 and 0 at scale 1.
        rhombus.Scale += (start ? -1 : 1) * new Vector2(0.075f, 0.075f);
        if (rhombus.Scale.X < 0 || rhombus.Scale.X > 1) RemoveSelf();
        alpha = (1 - rhombus.Scale.X) * 2;
        rhombus.Color = color * alpha;
        base.Update();
    }
}
