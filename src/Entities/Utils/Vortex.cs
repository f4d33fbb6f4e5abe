/*
 * Draws a rotating, glowing swirl that follows the player at a set distance in the aim direction,
 * with bloom and particles. It is global and updates during transitions, but growth, rotation, aim
 * changes and particles pause while the level is transitioning. Once disappear is true, it moves
 * to the player, collapses its distance to zero and shrinks toward zero. Below a tenth of full
 * size it emits a burst of regen particles and removes itself.
 */
using Microsoft.Xna.Framework;
using Monocle;
using Celeste.Mod.Entities;
using System;

namespace Celeste.Mod.TorsaNix.Entities.Utils;
class Vortex : Entity
{
    public bool disappear = false;
    public string sprites;
    public bool preserveState;
    public float aimGoal;

    private Monocle.Image swirl;
    private BloomPoint bloom;
    private float aim;
    private float size = 0f;
    private bool jumped = false;
    private ParticleType p_glow;
    private ParticleType p_regen;
    private float distance;
    private bool cardinal;
    /// <summary>
    /// The particle types copy the refill ones with only their colours replaced.
    /// </summary>
    public Vortex(bool preserveState, string sprites, Color particleColor, Color particleColor2, float distance, bool cardinal) : base(Vector2.Zero)
    {
        Tag = (int)Tags.Global | (int)Tags.TransitionUpdate;
        this.preserveState = preserveState;
        this.sprites = sprites;
        this.distance = distance;
        this.cardinal = cardinal;
        Depth = -12000;
        p_glow = new ParticleType(Refill.P_Glow)
        {
            Color = particleColor,
            Color2 = particleColor2
        };
        p_regen = new ParticleType(Refill.P_Regen)
        {
            Color = particleColor,
            Color2 = particleColor2
        };
    }

    public override void Added(Scene scene)
    {
        Add(bloom = new BloomPoint(0f, 0f));
        Add(swirl = new Monocle.Image(GFX.Game[sprites + "vortex"]));
        swirl.CenterOrigin();
        swirl.Scale = new Vector2(0f, 0f);
        Level level = scene as Level;
        Player entity;
        // Seeds aim from the player's last aim, so interpolation starts there rather than at angle
        // zero.
        if (level != null && (entity = level.Tracker.GetEntity<Player>()) != null) aim = Calc.Angle(entity.lastAim);
        base.Added(scene);
    }

    public override void Update()
    {
        if (disappear)
        {
            Player entity;
            if (!jumped && (entity = Scene.Tracker.GetEntity<Player>()) != null)
            {
                // Move the orb back into the player position
                // Setting distance to 0 is kinda just a hack, but it looks okay-ish
                Position = entity.Position;
                distance = 0f;
                jumped = true;
            }
            if (!SceneAs<Level>().Transitioning)
                size = Calc.LerpClamp(size, 0f, 0.25f);
        }
        else if (Scene.Tracker.GetEntity<Player>() is Player player)
        {
            Position = player.Position;

            if (!SceneAs<Level>().Transitioning)
            {
                // Multiples of a quarter turn mark cardinal aims; when cardinal is set, a diagonal
                // aim leaves aimGoal unchanged.
                if (!cardinal || Calc.Angle(player.lastAim) % (float)(Math.PI / 2) == 0f) // Only change direction if we're holding a cardinal direction
                    aimGoal = Calc.Angle(player.lastAim);
                size = Calc.LerpClamp(size, 1f, 0.33f);
            }
            jumped = true;
        }

        // Closes half the angular gap each frame; for example, from 0 toward π/2 the aim is π/4
        // after one frame.
        aim = Calc.AngleLerp(aim, aimGoal, 0.5f);

        if (!SceneAs<Level>().Transitioning)
            swirl.Rotation += preserveState ? 0.075f : -0.075f;

        // The swirl sits at distance along the aim, raised 8 pixels. Bloom radius and alpha scale
        // with size, reaching 18 and 0.66 at full size.
        swirl.Position = Calc.AngleToVector(aim, distance);
        swirl.Position.Y -= 8f;
        swirl.Scale = new Vector2(size, size);
        bloom.Position = swirl.Position;
        bloom.Radius = size * 18f;
        bloom.Alpha = size * 0.66f;

        if (Scene.OnInterval(0.05f) && !SceneAs<Level>().Transitioning)
            SceneAs<Level>().ParticlesFG.Emit(p_glow, 1, Position + swirl.Position, Vector2.One * 8f);

        if (disappear && size < 0.1f)
        {
            SceneAs<Level>().ParticlesFG.Emit(p_regen, 16, Position + swirl.Position, Vector2.One * 2f);

            RemoveSelf();
        }

        base.Update();
    }

    public override void Render()
    {
        swirl.DrawOutline();
        base.Render();
    }
}
