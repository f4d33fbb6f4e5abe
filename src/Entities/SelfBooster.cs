/*
 * Makes a booster that travels. Each time the player leaves it, its target point moves distance
 * pixels in the player's last aim direction, and the booster glides there. A separate indicator
 * entity shows the current aim around it. The outline sprite is what eases toward the target each
 * frame, and Position is copied from it. A seeker barrier destroys it and springs push it away.
 * Two hooks apply respawnTime after release and snap boosts to four directions when cardinal is
 * set.
 */
using Celeste.Mod.Entities;
using System;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.TorsaNix.Entities;

[CustomEntity("TorsaNix/SelfBooster")]
[TrackedAs(typeof(Booster))]
class SelfBooster : Booster
{
    private int distance;
    private float respawnTime;
    private float movementSpeed;
    private string indicatorSprite;
    private bool cardinal;

    /// <summary>
    /// These are the indicator's goals and its eased state: indicatorAim is an angle in radians and
    /// indicatorLength a distance in pixels, and indicatorOffset moves toward them each frame.
    /// </summary>
    private float indicatorAim = 0f;
    private float indicatorLength = 0f;
    private Vector2 indicatorPosition = new Vector2(0f, 0f);
    private Vector2 indicatorOffset = new Vector2(0f, 0f);
    private Vector2 indicatorTarget = new Vector2(15f, 0f);

    private Image indicatorImage;
    private Entity indicator;
    private Vector2 boosterTarget;

    /// <summary>
    /// Set while the player is inside this booster. On the first frame they are not, the target
    /// shifts once and the flag clears, so each use moves the booster once.
    /// </summary>
    bool moveReady = false;
    bool destroyed = false;
    /// <summary>
    /// Fade progress after destruction, falling from 1 at five units per second.
    /// </summary>
    float destroyFloat = 1f;
    public static void Load()
    {
        On.Celeste.Booster.PlayerReleased += modPlayerReleased;
        On.Celeste.Booster.PlayerBoosted += modPlayerBoosted;
    }
    public static void Unload()
    {
        On.Celeste.Booster.PlayerReleased -= modPlayerReleased;
        On.Celeste.Booster.PlayerBoosted -= modPlayerBoosted;
    }
    public SelfBooster(EntityData data, Vector2 offset) : base(data, offset)
    {
        distance = data.Int("distance", 0);
        respawnTime = data.Float("respawnTime", 0f);
        movementSpeed = data.Float("movementSpeed", 1f);
        indicatorSprite = data.Attr("indicatorSprite", "indicator");
        cardinal = data.Bool("cardinal", false);
        boosterTarget = Position;
    }
    public override void Added(Scene scene)
    {
        indicatorImage = new Image(GFX.Game["objects/selfBooster/" + indicatorSprite]);
        indicatorImage.CenterOrigin();
        // The indicator is a separate entity; Update moves it each frame to follow the outline.
        indicator = new(Position)
        {
            Depth = 8999
        };
        indicator.Add(indicatorImage);
        indicator.Add(new MirrorReflection());
        scene.Add(indicator);

        if (scene.Tracker.GetEntity<Player>() is { } p)
        {
            // Starts the arrow on the side the player faces: 0 radians for right, π for left.
            indicatorAim = p.Facing == Facings.Right ? 0f : MathF.PI;
        }
        base.Added(scene);
    }
    public override void Update()
    {
        // Eases halfway toward the aimed angle and a quarter of the way toward the goal length
        // each frame. Both goals are rebuilt just below, so this line uses the previous frame's
        // values.
        indicatorOffset = Calc.AngleToVector(Calc.AngleLerp(Calc.Angle(indicatorOffset), indicatorAim, 0.5f), Calc.LerpClamp(indicatorOffset.Length(), indicatorLength, 0.25f));
        // Goal length is 15 while the booster is ready and not boosting, plus 4 while the player
        // is inside with no respawn pending, so it can reach 19.
        indicatorLength = 0f;
        if (!BoostingPlayer && respawnTimer <= 0f)
        {
            indicatorLength += 15f;
        }
        if (SceneAs<Level>().Tracker.GetEntity<Player>() is { } player)
        {
            if (player.CurrentBooster == this && respawnTimer <= 0f)
            {
                indicatorLength += 4f;
                boosterTarget = Position;
            }
            indicatorAim = Calc.Angle(Calc.EightWayNormal(player.lastAim));
            if (cardinal)
                indicatorAim = Calc.Angle(Calc.FourWayNormal(player.lastAim));

            if (player.CurrentBooster == this)
                moveReady = true;
            else if (moveReady)
            {
                if (cardinal)
                    boosterTarget += Calc.AngleToVector(Calc.Angle(Calc.FourWayNormal(player.lastAim)), distance);
                else
                    boosterTarget += Calc.AngleToVector(Calc.Angle(Calc.EightWayNormal(player.lastAim)), distance);
                moveReady = false;
            }
        }

        // With movementSpeed 1 the outline closes 10% of the gap each frame; a value of 10 makes
        // the factor 1, so it reaches the target in one frame.
        outline.Position = Vector2.Lerp(outline.Position, boosterTarget, 0.1f*movementSpeed);
        indicator.Position = outline.Position + indicatorPosition + indicatorOffset;
        Position = outline.Position;

        if (!destroyed)
        {
            foreach (SeekerBarrier seekerBarrier in Scene.Tracker.GetEntities<SeekerBarrier>())
            {
                // Each barrier is made collidable only for this check and switched back off
                // afterwards.
                seekerBarrier.Collidable = true;
                if (CollideCheck(seekerBarrier))
                {
                    Collidable = false;
                    destroyed = true;
                    Audio.Play("event:/game/04_cliffside/greenbooster_end", sprite.RenderPosition);
                    // The pop animation plays only if the booster is out of its respawn and
                    // cooldown timers; the sound plays either way.
                    if (respawnTimer <= 0f && cannotUseTimer <= 0f)
                    {
                        sprite.Play("pop");
                    }
                }
                seekerBarrier.Collidable = false;
            }
            if (!BoostingPlayer)
            {
                // Each overlapping spring retargets the booster distance pixels away from itself:
                // above a Floor spring, right of a WallLeft spring, left of a WallRight spring,
                // and below for any other orientation.
                foreach (Spring spring in Scene.Tracker.GetEntitiesTrackIfNeeded<Spring>())
                {
                    if (CollideCheck(spring))
                    {
                        spring.BounceAnimate();
                        switch (spring.Orientation)
                        {
                            case Spring.Orientations.Floor:
                                boosterTarget = spring.Position - Vector2.UnitY * distance;
                                break;
                            case Spring.Orientations.WallLeft:
                                boosterTarget = spring.Position + Vector2.UnitX * distance;
                                break;
                            case Spring.Orientations.WallRight:
                                boosterTarget = spring.Position - Vector2.UnitX * distance;
                                break;
                            default:
                                boosterTarget = spring.Position + Vector2.UnitY * distance;
                                break;
                        }
                    }
                }
            }
        }
        else
        {
            // Holding the respawn timer at 1 keeps the dying booster from being entered again.
            respawnTimer = 1f;
            destroyFloat -= Engine.DeltaTime*5f;
            // Starting from 1 at 5 per second, the outline and indicator disappear after 0.2 s,
            // and the entity removes itself once the value reaches -10, about 2.2 s after
            // destruction.
            if (destroyFloat <= 0f)
            {
                outline.RemoveSelf();
                indicator.RemoveSelf();
                if (destroyFloat <= -10f)
                    RemoveSelf();
            }
            else
            {
                indicatorImage.Scale = Vector2.One * destroyFloat;
                var img = outline.Get<Image>();
                img.Color = Color.Lerp(Color.Transparent, Color.White, destroyFloat);
                img.Scale = Vector2.One + Vector2.One * (1f-destroyFloat)/4f;
            }
        }
        base.Update();
    }
    static void modPlayerReleased(On.Celeste.Booster.orig_PlayerReleased orig, Booster self)
    {
        // Runs after the original so that respawnTime replaces whatever timer it set; a
        // respawnTime of 0 makes the booster usable again at once.
        orig(self);
        if (self is SelfBooster sb)
        {
            sb.respawnTimer = sb.respawnTime;
        }
    }
    static void modPlayerBoosted(On.Celeste.Booster.orig_PlayerBoosted orig, Booster self, Player player, Vector2 direction)
    {
        orig(self, player, direction);
        if (self is SelfBooster sb && sb.cardinal)
        {
            // Keeps the launch speed's magnitude but snaps its direction to the nearest of four
            // axes, and snaps the dash direction the same way.
            player.Speed = Calc.AngleToVector(Calc.Angle(Calc.FourWayNormal(player.Speed)), player.Speed.Length());
            player.DashDir = Calc.FourWayNormal(player.DashDir);
        }
    }
}
