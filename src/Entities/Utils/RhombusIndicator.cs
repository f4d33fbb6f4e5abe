/*
 * Shows a rhombus sprite 7 pixels above the player. With start true it is cyan and shrinks from
 * full size; otherwise it is magenta and grows from zero. It removes itself once its scale leaves
 * the range 0 to 1.
 */
namespace Celeste.Mod.TorsaNix.Entities.Utils;

using Microsoft.Xna.Framework;
using Monocle;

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
        // With no player in the scene, the indicator stays at the zero position passed to the base
        // constructor.
        if (scene is Level level && level.Tracker.GetEntity<Player>() is Player player) {
            Position = player.Position + new Vector2(0, -7);
        }
        Depth = 100;
        base.Added(scene);
    }

    public override void Update()
    {
        // A step of 0.075 per update takes about 14 updates to cross the range; for example, 1 -
        // 14 * 0.075 = -0.05 is below 0.
        rhombus.Scale += (start ? -1 : 1) * new Vector2(0.075f, 0.075f);
        if (rhombus.Scale.X < 0 || rhombus.Scale.X > 1) RemoveSelf();
        // Alpha is twice the missing scale, so the sprite is invisible at full size and opaque by
        // half size; at a scale of 0.25 the alpha is 1.5.
        alpha = (1 - rhombus.Scale.X) * 2;
        rhombus.Color = color * alpha;
        base.Update();
    }
}
