/*
 * Draws a spinning swirl that orbits the player at a set distance toward the last aim direction,
 * with a bloom and glow particles in the given colors. Setting disappear stops it following the
 * player and shrinks it until it bursts into regen particles and removes itself. Tagged global and
 * transition-updating, it survives room changes, but while a transition runs it holds its size,
 * spin and aim target and emits no glow.
 */
using Celeste;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.TorsaNix.Entities;

internal class Vortex : Entity
{
    public string sprites;

    public bool preserveState;

    public float aimGoal;

    private Image swirl;

    private BloomPoint bloom;

    private float aim;

    private ParticleType p_glow;

    private ParticleType p_regen;

    private float distance;

    public bool disappear = false;

    private float size = 0f;

    public Vortex(bool preserveState, string sprites, Color particleColor, Color particleColor2, float distance) : base(Vector2.Zero)
    {
        AddTag(Tags.Global);
        AddTag(Tags.TransitionUpdate);
        this.preserveState = preserveState;
        this.sprites = sprites;
        this.distance = distance;
        Depth = -12000;
        p_glow = new ParticleType(Refill.P_Glow)
        {
            Color = particleColor,
            Color2 = particleColor2,
        };
        p_regen = new ParticleType(Refill.P_Regen)
        {
            Color = particleColor,
            Color2 = particleColor2,
        };
    }

    public override void Added(Scene scene)
    {
        Add(bloom = new BloomPoint(0f, 0f));
        Add(swirl = new Image(GFX.Game[sprites + "vortex"]));
        swirl.CenterOrigin();
        swirl.Scale = new Vector2(0f, 0f);
        if (scene is Level level && level.Tracker.GetEntity<Player>() is Player player)
        {
            // Seeding aim from the current aim stops the swirl sweeping in from angle zero on its
            // first frame.
            aim = (float)Calc.Angle(player.lastAim);
        }
        base.Added(scene);
    }

    public override void Update()
    {
        if (disappear)
        {
            // Each frame keeps three quarters of the size, so from 1 it drops below 0.1 after nine
            // updates and triggers the burst below.
            if (!SceneAs<Level>().Transitioning) size = Calc.LerpClamp(size, 0f, 0.25f);
        }
        else
        {
            Player player = Scene.Tracker.GetEntity<Player>();
            if (player != null)
            {
                Position = player.Position;
                if (!SceneAs<Level>().Transitioning)
                {
                    aimGoal = (float)Calc.Angle(player.lastAim);
                    size = Calc.LerpClamp(size, 1f, 0.33f);
                }
            }
        }
        // Aim eases halfway toward its target each frame, and keeps doing so during transitions.
        aim = Calc.AngleLerp(aim, aimGoal, 0.5f);
        // preserveState only chooses the spin direction.
        if (!SceneAs<Level>().Transitioning) swirl.Rotation += preserveState ? 0.075f : -0.075f;
        swirl.Position = Calc.AngleToVector(aim, distance);
        // The orbit is lifted 8 pixels so it centres above the entity position rather than on it.
        swirl.Position.Y -= 8f;
        swirl.Scale = new Vector2(size, size);
        bloom.Position = swirl.Position;
        bloom.Radius = size * 18f;
        bloom.Alpha = size * 0.66f;
        if (Scene.OnInterval(0.05f) && !SceneAs<Level>().Transitioning) SceneAs<Level>().ParticlesFG.Emit(p_glow, 1, Position + swirl.Position, Vector2.One * 8f);
        if (disappear && size < 0.1f)
        {
            SceneAs<Level>().ParticlesFG.Emit(p_regen, 16, Position + swirl.Position, Vector2.One * 2f);
            RemoveSelf();
        }
        base.Update();
    }

    public override void Render()
    {
        // The one-pixel outline is drawn before the image components render on top of it.
        swirl.DrawOutline(1);
        base.Render();
    }
}
