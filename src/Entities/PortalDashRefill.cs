using System;
using Celeste.Mod.Entities;
using Celeste.Mod.TorsaNix.Components;
using Celeste.Mod.TorsaNix.Module;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.TorsaNix.Entities;

/// <summary>
/// A refill that gives a dash and a portal dash (a PortalDashComponent built from its fields). The
/// hooks installed by Load send a dash taken with a component through its vortex.
/// </summary>
[CustomEntity("TorsaNix/PortalDashRefill")]
[Tracked(false)]
class PortalDashRefill : Entity
{
    public float distance;
    public float speed;
    public bool preserveState;
    public string spritePath;
    public Color particleColor;
    public Color particleColor2;
    public bool cardinal;

    private Sprite sprite;
    private Image outline;
    private ParticleType p_shatter;
    private ParticleType p_glow;
    private ParticleType p_regen;
    private float respawnTimer = 0f;

    /// <summary>
    /// The portal dash under way (there is one player): the way out of the vortex and the speed the
    /// player had before the dash.
    /// </summary>
    private static Vector2 portalDirection;
    private static Vector2 speedBeforeDash;

    public PortalDashRefill(EntityData data, Vector2 offset) : base(data.Position + offset)
    {
        distance = data.Float("distance", 32f);
        speed = data.Float("speed", 240f);
        preserveState = data.Bool("preserveState", false);
        // A folder prefix: "idle" frames, "outline" and the vortex's "vortex" are read under it.
        spritePath = data.Attr("spritePath", "objects/portalDashRefill/");
        particleColor = data.HexColor("particleColor", Calc.HexToColor("b45fd6"));
        particleColor2 = data.HexColor("particleColor2", Calc.HexToColor("f0b8ff"));
        cardinal = data.Bool("cardinal", false);

        Collider = new Hitbox(16f, 16f, -8f, -8f);
        Add(new PlayerCollider(OnPlayer));
        Depth = -100;

        Add(outline = new Image(GFX.Game[spritePath + "outline"]));
        outline.CenterOrigin();
        outline.Visible = false;
        Add(sprite = new Sprite(GFX.Game, spritePath));
        sprite.AddLoop("idle", "idle", 0.1f);
        sprite.Play("idle");
        sprite.CenterOrigin();

        // Copies of the game's refill particles with this refill's two colours.
        p_shatter = new ParticleType(Refill.P_Shatter) { Color = particleColor, Color2 = particleColor2 };
        p_glow = new ParticleType(Refill.P_Glow) { Color = particleColor, Color2 = particleColor2 };
        p_regen = new ParticleType(Refill.P_Regen) { Color = particleColor, Color2 = particleColor2 };
    }

    public override void Update()
    {
        base.Update();
        if (respawnTimer > 0f)
        {
            respawnTimer -= Engine.DeltaTime;
            if (respawnTimer <= 0f)
                Respawn();
        }
        else if (Scene.OnInterval(0.1f))
            SceneAs<Level>().ParticlesFG.Emit(p_glow, 1, Position, Vector2.One * 5f);
    }

    private void OnPlayer(Player player)
    {
        // Used when it gives the player a dash or the player holds no portal dash; its own portal
        // then takes the place of any the player holds.
        PortalDashComponent held = player.Get<PortalDashComponent>();
        int dashes = player.Dashes;
        player.RefillDash();
        if (player.Dashes <= dashes && held != null)
            return;
        if (held != null)
            player.Remove(held);
        player.Add(new PortalDashComponent(preserveState, spritePath, particleColor, particleColor2, speed, distance, cardinal));

        Audio.Play("event:/game/general/diamond_touch", Position);
        SceneAs<Level>().ParticlesFG.Emit(p_shatter, 5, Position, Vector2.One * 4f);
        Collidable = false;
        sprite.Visible = false;
        outline.Visible = true;
        respawnTimer = 2.5f;
    }

    private void Respawn()
    {
        Collidable = true;
        sprite.Visible = true;
        outline.Visible = false;
        Audio.Play("event:/game/general/diamond_return", Position);
        SceneAs<Level>().ParticlesFG.Emit(p_regen, 16, Position, Vector2.One * 2f);
    }

    public static void Load()
    {
        On.Celeste.Player.DashBegin += modDashBegin;
        On.Celeste.Player.DashEnd += modDashEnd;
    }

    public static void Unload()
    {
        On.Celeste.Player.DashBegin -= modDashBegin;
        On.Celeste.Player.DashEnd -= modDashEnd;
    }

    /// <summary>
    /// A dash taken with a component goes through the portal: the player comes out where the vortex
    /// is, distance px along its aim. Without preserveState the dash then goes on from there and
    /// DashEnd sends the player on at speed; with preserveState the player goes back to the state
    /// it was in, which ends the dash at once, and DashEnd gives back the speed from before.
    /// </summary>
    private static void modDashBegin(On.Celeste.Player.orig_DashBegin orig, Player self)
    {
        // Read before the original, which may change it.
        Vector2 speedBefore = self.Speed;
        orig(self);
        int stateBefore = self.StateMachine.PreviousState;
        PortalDashComponent portal = self.Get<PortalDashComponent>();
        // A booster's launch also starts a dash state, but it is not a dash the player took.
        if (portal == null || portal.dashing || stateBefore == Player.StBoost)
            return;
        portal.dashing = true;
        speedBeforeDash = speedBefore;

        // The vortex's own rule, applied now so it is up to date on this frame: with cardinal only a
        // straight aim turns it.
        float aim = Calc.Angle(self.lastAim);
        if (!portal.cardinal || aim % (float)(Math.PI / 2) == 0f)
            portal.vortex.aimGoal = aim;
        portalDirection = Calc.AngleToVector(portal.vortex.aimGoal, 1f);

        // A way out inside a solid is wiggled free; if no free spot is near, the player stays where
        // it was.
        Vector2 from = self.Position;
        Vector2 counter = self.movementCounter;
        self.NaiveMove(portalDirection * portal.distance);
        if (!TorsaNixModule.TrySquishWiggle(self))
        {
            self.Position = from;
            self.movementCounter = counter;
        }

        if (portal.preserveState)
            self.StateMachine.State = stateBefore;
    }

    /// <summary>
    /// The end of a portal dash uses the component up; removing it makes its vortex disappear.
    /// </summary>
    private static void modDashEnd(On.Celeste.Player.orig_DashEnd orig, Player self)
    {
        orig(self);
        if (self.Get<PortalDashComponent>() is PortalDashComponent portal && portal.dashing)
        {
            self.Speed = portal.preserveState ? speedBeforeDash : portalDirection * portal.speed;
            self.Remove(portal);
        }
    }
}
