// Stand-in for the game's own entities that the mod touches: boosters, springs, barriers, switches, spinners, refills and a few more (written for this project from the mod's callers).
using System;
using System.Collections;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste {
    // The ride: OnPlayer -> player.Boost(this) -> (the player's boost state, on dash or timeout) PlayerBoosted
    // -> BoostRoutine while the player dashes out -> PlayerReleased -> respawnTimer -> Respawn -> AppearParticles.
    [Tracked]
    public class Booster : Entity {
        public static ParticleType P_Burst = new() { Color = Color.LightGreen, Color2 = Color.Green };
        public static ParticleType P_BurstRed = new() { Color = Color.OrangeRed, Color2 = Color.DarkRed };
        public static ParticleType P_Appear = new() { Color = Color.PaleGreen, Color2 = Color.LightGreen };
        public static ParticleType P_RedAppear = new() { Color = Color.Salmon, Color2 = Color.OrangeRed };
        public static readonly Vector2 playerOffset = new(0f, -2f);

        public bool red;
        public Sprite sprite;
        public Entity outline;
        public Wiggler wiggler;
        public SoundSource loopingSfx;
        public ParticleType particleType;
        public Coroutine dashRoutine;
        public float respawnTimer, cannotUseTimer;
        public bool BoostingPlayer;

        public Booster(Vector2 position, bool red) : base(position) {
            Depth = -8500;
            Collider = new Circle(10f, 0f, 2f);
            this.red = red;
            string sheet = red ? "boosterRed" : "booster";
            sprite = new Sprite(GFX.Game, "objects/booster/");
            sprite.AddLoop("loop", sheet, 0.1f, 0, 1, 2, 3, 4);
            sprite.AddLoop("inside", sheet, 0.1f, 5, 6, 7, 8);
            sprite.AddLoop("spin", sheet, 0.06f, 18, 19, 20, 21, 22, 23, 24, 25);
            sprite.Add("pop", sheet, 0.08f, 9, 10, 11, 12, 13, 14, 15, 16, 17);
            sprite.Play("loop");
            Add(sprite);
            Add(new PlayerCollider(OnPlayer));
            Add(wiggler = Wiggler.Create(0.5f, 4f, f => sprite.Scale = Vector2.One * (1f + f * 0.25f)));
            Add(dashRoutine = new Coroutine(false));
            Add(loopingSfx = new SoundSource());
            particleType = red ? P_BurstRed : P_Burst;
        }

        public Booster(EntityData data, Vector2 offset) : this(data.Position + offset, data.Bool("red")) { }

        public override void Added(Scene scene) {
            base.Added(scene);
            var image = new Image(GFX.Game["objects/booster/outline"]);
            image.CenterOrigin();
            image.Color = Color.White * 0.75f;
            outline = new Entity(Position) { Depth = 8999, Visible = false };
            outline.Add(image);
            outline.Add(new MirrorReflection());
            scene.Add(outline);
        }

        public void AppearParticles() => On.Celeste.Booster.AppearParticlesHooks.Chain(s => s.orig_AppearParticles())(this);
        public void orig_AppearParticles() {
            ParticleSystem particles = SceneAs<Level>().ParticlesBG;
            ParticleType type = red ? P_RedAppear : P_Appear;
            for (int i = 0; i < 360; i += 30) particles.Emit(type, 1, Center, Vector2.One * 2f, type.Color, MathHelper.ToRadians(i));
        }

        public void OnPlayer(Player player) => On.Celeste.Booster.OnPlayerHooks.Chain((s, p) => s.orig_OnPlayer(p))(this, player);
        public void orig_OnPlayer(Player player) {
            if (respawnTimer > 0f || cannotUseTimer > 0f || BoostingPlayer) return;
            cannotUseTimer = 0.45f;
            if (red) player.RedBoost(this); else player.Boost(this);
            // Green-booster sound events are played for red boosters too, here and in
            // PlayerBoosted and PlayerReleased; the game plays its separate red-booster events for
            // a red bubble.
            Audio.Play("event:/game/04_cliffside/greenbooster_enter", Position);
            wiggler.Start();
            sprite.Play("inside");
            sprite.FlipX = player.Facing == Facings.Left;
        }

        public void PlayerBoosted(Player player, Vector2 direction) => On.Celeste.Booster.PlayerBoostedHooks.Chain((s, p, d) => s.orig_PlayerBoosted(p, d))(this, player, direction);
        public void orig_PlayerBoosted(Player player, Vector2 direction) {
            BoostingPlayer = true;
            loopingSfx.Play("event:/game/04_cliffside/greenbooster_dash");
            sprite.Play("spin");
            sprite.FlipX = player.Facing == Facings.Left;
            outline.Visible = true;
            wiggler.Start();
            dashRoutine.Replace(BoostRoutine(player, direction));
        }

        public IEnumerator BoostRoutine(Player player, Vector2 dir) => On.Celeste.Booster.BoostRoutineHooks.Chain((s, p, d) => s.orig_BoostRoutine(p, d))(this, player, dir);
        public IEnumerator orig_BoostRoutine(Player player, Vector2 dir) {
            float angle = (-dir).Angle();
            while ((player.StateMachine.State == Player.StDash || player.StateMachine.State == Player.StRedDash) && BoostingPlayer) {
                sprite.RenderPosition = player.Center + playerOffset;
                loopingSfx.Position = sprite.Position;
                if (Scene.OnInterval(0.02f))
                    SceneAs<Level>().ParticlesBG.Emit(particleType, 2, player.Center - dir * 3f + new Vector2(0f, -2f), new Vector2(3f, 3f), particleType.Color, angle);
                yield return null;
            }
            PlayerReleased();
            if (player.StateMachine.State == Player.StBoost) sprite.Visible = false;
            while (SceneAs<Level>().Transitioning) yield return null;
            Tag = 0;
        }

        public void PlayerReleased() => On.Celeste.Booster.PlayerReleasedHooks.Chain(s => s.orig_PlayerReleased())(this);
        public void orig_PlayerReleased() {
            Audio.Play("event:/game/04_cliffside/greenbooster_end", sprite.RenderPosition);
            sprite.Play("pop");
            cannotUseTimer = 0f;
            respawnTimer = 1f;
            BoostingPlayer = false;
            wiggler.Stop();
            loopingSfx.Stop();
        }

        public void Respawn() => On.Celeste.Booster.RespawnHooks.Chain(s => s.orig_Respawn())(this);
        public void orig_Respawn() {
            sprite.Position = Vector2.Zero;
            sprite.Visible = true;
            outline.Visible = false;
            sprite.Play("loop", true);
            wiggler.Start();
            AppearParticles();
        }

        public override void Update() => On.Celeste.Booster.UpdateHooks.Chain(s => s.orig_Update())(this);
        public void orig_Update() {
            base.Update();
            if (cannotUseTimer > 0f) cannotUseTimer -= Engine.DeltaTime;
            if (respawnTimer > 0f) {
                respawnTimer -= Engine.DeltaTime;
                if (respawnTimer <= 0f) Respawn();
            }
            // A finished pop leaves only the outline; a player who left without boosting frees the bubble.
            if (sprite.CurrentAnimationID == "pop" && !sprite.Animating) sprite.Visible = false;
            if (sprite.CurrentAnimationID == "inside" && !BoostingPlayer && Scene.Tracker.GetEntity<Player>()?.CurrentBooster != this) sprite.Play("loop");
        }
    }

    public class Spring : Entity {
        public enum Orientations { Floor, WallLeft, WallRight }
        public Orientations Orientation;
        public Sprite sprite;

        public Spring(Vector2 position, Orientations orientation) : base(position) {
            Orientation = orientation;
            Depth = -8501;
            Collider = orientation switch {
                Orientations.WallLeft => new Hitbox(6f, 16f, 0f, -8f),
                Orientations.WallRight => new Hitbox(6f, 16f, -6f, -8f),
                _ => new Hitbox(16f, 6f, -8f, -6f)
            };
            sprite = new Sprite(GFX.Game, "objects/spring/");
            sprite.Add("idle", "", 0f, 0);
            sprite.Add("bounce", "", 0.07f, "idle", 0, 1, 2, 3, 4, 5);
            sprite.Play("idle");
            Add(sprite);
            Add(new PlayerCollider(OnCollide));
        }

        public Spring(EntityData data, Vector2 offset, Orientations orientation) : this(data.Position + offset, orientation) { }
        // The map names: spring, wallSpringLeft, wallSpringRight.
        public Spring(EntityData data, Vector2 offset)
            : this(data, offset, data.Name == "wallSpringLeft" ? Orientations.WallLeft : data.Name == "wallSpringRight" ? Orientations.WallRight : Orientations.Floor) { }

        // Floor springs send a falling or standing player up; wall springs send the player away from the wall.
        private void OnCollide(Player player) {
            if (Orientation == Orientations.Floor) {
                if (player.Speed.Y < 0f) return;
                BounceAnimate();
                player.SuperBounce(Top);
            } else if (player.SideBounce(Orientation == Orientations.WallLeft ? 1 : -1, Orientation == Orientations.WallLeft ? Right : Left, CenterY)) {
                BounceAnimate();
            }
        }

        public void BounceAnimate() => sprite.Play("bounce", true);
    }

    // A field that only seekers (and the mod's SelfBooster) collide with: no wall for the player.
    [Tracked]
    public class SeekerBarrier : Solid {
        public SeekerBarrier(EntityData data, Vector2 offset) : base(data.Position + offset, data.Width, data.Height, false) {
            Collidable = false;
        }
    }

    // On while the switch is activated; Check is true when the scene holds switches and every one is on.
    [Tracked]
    public class Switch : Component {
        public bool Activated;
        public Switch() : base(false, false) { }

        public bool Activate() {
            if (Activated) return false;
            Activated = true;
            return true;
        }

        public static bool Check(Scene scene) {
            var switches = scene.Tracker.GetComponents<Switch>();
            if (switches.Count == 0) return false;
            foreach (Switch s in switches) if (!s.Activated) return false;
            return true;
        }
    }

    public class TouchSwitch : Entity {
        public static ParticleType P_Fire = new() { Color = Color.Orange, Color2 = Color.Yellow };
        public static ParticleType P_FireWhite = new() { Color = Color.White, Color2 = Color.LightYellow };
        public Switch Switch;

        public TouchSwitch(Vector2 position) : base(position) {
            Depth = 2000;
            Collider = new Hitbox(16f, 16f, -8f, -8f);
            Add(Switch = new Switch());
            Add(new PlayerCollider(OnPlayer));
        }

        public TouchSwitch(EntityData data, Vector2 offset) : this(data.Position + offset) { }

        private void OnPlayer(Player player) => TurnOn();

        public void TurnOn() {
            if (Switch.Activate()) SceneAs<Level>().ParticlesFG.Emit(P_Fire, 6, Position, Vector2.One * 6f);
        }
    }

    // Moves back and forth between its position and its node, pausing at each end; blocks climb hops.
    [Tracked(true)]
    public class TrackSpinner : Entity {
        public Vector2 Start, End;
        public float Percent, PauseTimer, MoveTime;
        public bool Up = true, Moving = true;

        public TrackSpinner(EntityData data, Vector2 offset) : base(data.Position + offset) {
            Depth = -50;
            Start = Position;
            End = data.Nodes[0] + offset;
            MoveTime = data.Attr("speed", "Normal") switch { "Slow" => 1.6f, "Fast" => 0.4f, _ => 0.8f };
            Collider = new Circle(6f);
            Add(new PlayerCollider(OnPlayer));
            Add(new LedgeBlocker());
        }

        public override void Update() {
            base.Update();
            if (!Moving) return;
            if (PauseTimer > 0f) { PauseTimer -= Engine.DeltaTime; return; }
            Percent = Calc.Approach(Percent, Up ? 1f : 0f, Engine.DeltaTime / MoveTime);
            Position = Vector2.Lerp(Start, End, Ease.SineInOut(Percent));
            if (Percent == (Up ? 1f : 0f)) { Up = !Up; PauseTimer = 0.2f; }
        }

        // Kills the player and, when that death happens, stops.
        public void OnPlayer(Player player) => On.Celeste.TrackSpinner.OnPlayerHooks.Chain((s, p) => s.orig_OnPlayer(p))(this, player);
        public void orig_OnPlayer(Player player) {
            if (player.Die((player.Position - Position).SafeNormalize()) != null) Moving = false;
        }
    }

    // Circles its node, clockwise or not, one turn every 1.8 s; blocks climb hops.
    [Tracked(true)]
    public class RotateSpinner : Entity {
        public Vector2 center;
        public float length, rotationPercent;
        public bool Clockwise, Moving = true;

        public RotateSpinner(EntityData data, Vector2 offset) : base(data.Position + offset) {
            Depth = -50;
            center = data.Nodes[0] + offset;
            Clockwise = data.Bool("clockwise");
            length = (Position - center).Length();
            rotationPercent = Calc.Angle(center, Position) / MathHelper.TwoPi;
            Collider = new Circle(6f);
            Add(new PlayerCollider(OnPlayer));
            Add(new LedgeBlocker());
        }

        public override void Update() {
            base.Update();
            if (!Moving) return;
            rotationPercent += Engine.DeltaTime / 1.8f * (Clockwise ? 1f : -1f);
            rotationPercent -= MathF.Floor(rotationPercent);
            Position = center + Calc.AngleToVector(rotationPercent * MathHelper.TwoPi, length);
        }

        public void OnPlayer(Player player) => On.Celeste.RotateSpinner.OnPlayerHooks.Chain((s, p) => s.orig_OnPlayer(p))(this, player);
        public void orig_OnPlayer(Player player) {
            if (player.Die((player.Position - Position).SafeNormalize()) != null) Moving = false;
        }
    }

    // Touching it refills the player's dashes (two with twoDashes); it breaks and comes back after 2.5 s.
    [Tracked]
    public class Refill : Entity {
        public static ParticleType P_Shatter = new() { Color = Color.LightGreen, Color2 = Color.Green };
        public static ParticleType P_Regen = new() { Color = Color.PaleGreen, Color2 = Color.LightGreen };
        public static ParticleType P_Glow = new() { Color = Color.LightGreen, Color2 = Color.PaleGreen };
        public static ParticleType P_ShatterTwo = new() { Color = Color.Pink, Color2 = Color.HotPink };
        public static ParticleType P_RegenTwo = new() { Color = Color.LightPink, Color2 = Color.Pink };
        public static ParticleType P_GlowTwo = new() { Color = Color.Pink, Color2 = Color.LightPink };

        public bool twoDashes, oneUse;
        public float respawnTimer;

        public Refill(Vector2 position, bool twoDashes, bool oneUse) : base(position) {
            Depth = -100;
            this.twoDashes = twoDashes;
            this.oneUse = oneUse;
            Collider = new Hitbox(16f, 16f, -8f, -8f);
            Add(new PlayerCollider(OnPlayer));
        }

        public Refill(EntityData data, Vector2 offset) : this(data.Position + offset, data.Bool("twoDash"), data.Bool("oneUse")) { }

        /// <summary>
        /// This refill breaks only when the player's dash count rises. The game's refill goes
        /// through Player.UseRefill, which also refills stamina and also breaks for a player whose
        /// stamina is below 20, even when the player's dashes are already full.
        /// </summary>
        private void OnPlayer(Player player) {
            int before = player.Dashes;
            player.RefillDash();
            if (twoDashes && player.Dashes < 2) player.Dashes = 2;
            if (player.Dashes <= before) return;
            Audio.Play("event:/game/general/diamond_touch", Position);
            Collidable = false;
            SceneAs<Level>().ParticlesFG.Emit(twoDashes ? P_ShatterTwo : P_Shatter, 5, Position, Vector2.One * 4f);
            if (oneUse) RemoveSelf();
            else respawnTimer = 2.5f;
        }

        public override void Update() {
            base.Update();
            if (respawnTimer <= 0f) return;
            respawnTimer -= Engine.DeltaTime;
            if (respawnTimer > 0f) return;
            Collidable = true;
            Audio.Play("event:/game/general/diamond_return", Position);
            SceneAs<Level>().ParticlesFG.Emit(twoDashes ? P_RegenTwo : P_Regen, 16, Position, Vector2.One * 2f);
        }
    }

    [Tracked]
    public class TheoCrystal : Actor {
        public TheoCrystal(Vector2 position) : base(position) { Collider = new Hitbox(8f, 10f, -4f, -10f); }
        public TheoCrystal(EntityData data, Vector2 offset) : this(data.Position + offset) { }
    }

    [Tracked]
    public class FinalBoss : Entity {
        public FinalBoss(EntityData data, Vector2 offset) : base(data.Position + offset) { Collider = new Circle(14f, 0f, -6f); }
    }

    // Plain solids here: the mod only tells them apart from other solids.
    public class SwapBlock : Solid {
        public static ParticleType P_Move = new() { Color = Color.LightBlue, Color2 = Color.CornflowerBlue };
        public SwapBlock(EntityData data, Vector2 offset) : base(data.Position + offset, data.Width, data.Height, false) { }
    }

    public class ExitBlock : Solid {
        public ExitBlock(EntityData data, Vector2 offset) : base(data.Position + offset, data.Width, data.Height, true) { }
    }

    // A solid that breaks when the player dashes into it: its static movers are destroyed and it is
    // removed (what destroys a solid that a debris decal rides).
    public class DashBlock : Solid {
        public DashBlock(EntityData data, Vector2 offset) : base(data.Position + offset, data.Width, data.Height, true) { }
        /// <summary>
        /// Here the block breaks whenever a dashing player touches any of its four sides, whatever
        /// the dash's direction. The game's dash block instead breaks through its dash-collision
        /// callback, only on the side the player dashes into.
        /// </summary>
        public override void Update() {
            base.Update();
            if (Scene.Tracker.GetEntity<Player>() is Player p && p.StateMachine.State == Player.StDash &&
                (CollideCheck(p, Position + Vector2.UnitX) || CollideCheck(p, Position - Vector2.UnitX) || CollideCheck(p, Position + Vector2.UnitY) || CollideCheck(p, Position - Vector2.UnitY))) Break();
        }
        public void Break() {
            Console.WriteLine($"[break] {GetType().Name} {Dump.V(Position)}");
            DestroyStaticMovers();
            RemoveSelf();
        }
    }
}
