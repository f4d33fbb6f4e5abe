// Stand-in for the game's player and actors (written for this project from the mod's callers): a plain
// platformer with run, gravity, jump, eight-way dash, climb and climb hop, duck, boosts, triggers,
// player colliders, death, respawn and the camera follow.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Microsoft.Xna.Framework;
using Celeste.Mod;
using Monocle;
using Hooks = On.Celeste.Player;

namespace Celeste {
    public delegate void Collision(CollisionData data);

    public struct CollisionData {
        public Vector2 Direction, Moved, TargetPosition;
        public Platform Hit;
        public Solid Pusher;
    }

    [Tracked(true)]
    public class Actor : Entity {
        public Vector2 movementCounter;
        public bool TreatNaive, IgnoreJumpThrus;
        private Vector2 liftSpeed;
        private float liftSpeedTimer;

        public Actor(Vector2 position) : base(position) { }

        public Vector2 LiftSpeed {
            get => liftSpeed;
            set { liftSpeed = value; if (value != Vector2.Zero) liftSpeedTimer = 0.16f; }
        }

        public override void Update() {
            base.Update();
            if (liftSpeedTimer > 0f && (liftSpeedTimer -= Engine.DeltaTime) <= 0f) liftSpeed = Vector2.Zero;
        }

        /// <summary>
        /// Removes the actor at once, with no attempt to wiggle it free of the solid; the game's
        /// actor tries that first and removes itself only when it fails.
        /// </summary>
        public virtual void Squish(CollisionData data) => RemoveSelf();

        public bool IsRiding(Solid solid) => CollideCheck(solid, Position + Vector2.UnitY);
        public bool IsRiding(JumpThru jumpThru) => !IgnoreJumpThrus && CollideCheckOutside(jumpThru, Position + Vector2.UnitY);
        public bool OnGround(int downCheck = 1) =>
            CollideCheck<Solid>(Position + Vector2.UnitY * downCheck) || (!IgnoreJumpThrus && CollideCheckOutside<JumpThru>(Position + Vector2.UnitY * downCheck));

        public bool MoveH(float moveH, Collision onCollide = null, Solid pusher = null) {
            movementCounter.X += moveH;
            int move = (int)Math.Round(movementCounter.X, MidpointRounding.ToEven);
            if (move == 0) return false;
            movementCounter.X -= move;
            return MoveHExact(move, onCollide, pusher);
        }

        public bool MoveV(float moveV, Collision onCollide = null, Solid pusher = null) {
            movementCounter.Y += moveV;
            int move = (int)Math.Round(movementCounter.Y, MidpointRounding.ToEven);
            if (move == 0) return false;
            movementCounter.Y -= move;
            return MoveVExact(move, onCollide, pusher);
        }

        public bool MoveHExact(int moveH, Collision onCollide = null, Solid pusher = null) {
            Vector2 target = Position + Vector2.UnitX * moveH;
            int sign = Math.Sign(moveH), moved = 0;
            while (moveH != 0) {
                Platform hit = TreatNaive ? null : CollideFirst<Solid>(Position + Vector2.UnitX * sign);
                if (hit != null) {
                    movementCounter.X = 0f;
                    onCollide?.Invoke(new CollisionData { Direction = Vector2.UnitX * sign, Moved = Vector2.UnitX * moved, TargetPosition = target, Hit = hit, Pusher = pusher });
                    return true;
                }
                moved += sign; moveH -= sign; X += sign;
            }
            return false;
        }

        // Moving down also stops on jump-throughs that the actor is not already inside.
        public bool MoveVExact(int moveV, Collision onCollide = null, Solid pusher = null) {
            Vector2 target = Position + Vector2.UnitY * moveV;
            int sign = Math.Sign(moveV), moved = 0;
            while (moveV != 0) {
                Platform hit = null;
                if (!TreatNaive) {
                    hit = CollideFirst<Solid>(Position + Vector2.UnitY * sign);
                    if (hit == null && sign > 0 && !IgnoreJumpThrus) hit = CollideFirstOutside<JumpThru>(Position + Vector2.UnitY);
                }
                if (hit != null) {
                    movementCounter.Y = 0f;
                    onCollide?.Invoke(new CollisionData { Direction = Vector2.UnitY * sign, Moved = Vector2.UnitY * moved, TargetPosition = target, Hit = hit, Pusher = pusher });
                    return true;
                }
                moved += sign; moveV -= sign; Y += sign;
            }
            return false;
        }

        // Moves without collision, keeping the sub-pixel remainder.
        public void NaiveMove(Vector2 amount) {
            movementCounter += amount;
            int x = (int)Math.Round(movementCounter.X), y = (int)Math.Round(movementCounter.Y);
            Position += new Vector2(x, y);
            movementCounter -= new Vector2(x, y);
        }
    }

    [Tracked]
    public class Player : Actor {
        public const int StNormal = 0, StClimb = 1, StDash = 2, StBoost = 4, StRedDash = 5, StDummy = 11, StIntroRespawn = 14,
            StReflectionFall = 18, StStarFly = 19, StTempleFall = 20, StCassetteFly = 21;
        public const float MaxRun = 90f, Gravity = 900f, MaxFall = 160f, JumpSpeed = -105f, VarJumpTime = 0.2f, DashSpeed = 240f, DashTime = 0.15f;

        public enum IntroTypes { Transition, Respawn, WalkInRight, WalkInLeft, Jump, WakeUp, Fall, TempleMirrorVoid, None, ThinkForABit }

        public IntroTypes IntroType;
        public Level level;
        public StateMachine StateMachine;
        public PlayerSprite Sprite;
        public PlayerHair Hair;
        public Vector2 Speed, DashDir, lastAim;
        public Facings Facing = Facings.Right;
        public int Dashes = 1, MaxDashes = 1;
        public bool Dead, JustRespawned, ForceCameraUpdate, DummyGravity = true, DummyAutoAnimate = true;
        public bool onGround, wasOnGround, AutoJump, launched;
        public float AutoJumpTimer, varJumpTimer, varJumpSpeed, jumpGraceTimer, forceMoveXTimer, dashAttackTimer;
        public int forceMoveX, dashTrailCounter;
        public Booster CurrentBooster;
        public Vector2 CameraAnchor, CameraAnchorLerp;
        public bool CameraAnchorIgnoreX, CameraAnchorIgnoreY;
        public Hitbox normalHitbox = new(8f, 11f, -4f, -11f), duckHitbox = new(8f, 6f, -4f, -6f), starFlyHitbox = new(8f, 8f, -4f, -10f);

        private int moveX;
        private float dashCooldownTimer, dashTrailTimer, boostTimer, climbNoGrabTimer;
        private bool boostRed;
        private Vector2 cassetteTarget;
        private readonly HashSet<Trigger> triggersInside = new();

        public Player(Vector2 position, PlayerSpriteMode spriteMode) : base(position) {
            Collider = normalHitbox;
            Add(StateMachine = new StateMachine(26));
            // Only the states registered here run any logic; the other constants, such as
            // StReflectionFall, StStarFly and StTempleFall, name states that have no callbacks in
            // this stub, whereas the game's player gives its states their own behaviour.
            StateMachine.SetCallbacks(StNormal, NormalUpdate);
            StateMachine.SetCallbacks(StClimb, ClimbUpdate, null, ClimbBegin);
            StateMachine.SetCallbacks(StDash, DashUpdate, DashCoroutine, DashBegin, DashEnd);
            StateMachine.SetCallbacks(StBoost, BoostUpdate, null, BoostBegin);
            StateMachine.SetCallbacks(StRedDash, RedDashUpdate, RedDashCoroutine);
            StateMachine.SetCallbacks(StDummy, DummyUpdate);
            StateMachine.SetCallbacks(StIntroRespawn, () => StIntroRespawn, IntroRespawnCoroutine);
            StateMachine.SetCallbacks(StCassetteFly, CassetteFlyUpdate);
            Sprite = new PlayerSprite(spriteMode);
            Add(Hair = new PlayerHair(Sprite));
            Add(Sprite);
        }

        public override void Added(Scene scene) {
            base.Added(scene);
            level = SceneAs<Level>();
            lastAim = Vector2.UnitX;
            if (IntroType == IntroTypes.Respawn) {
                JustRespawned = true;
                StateMachine.State = StIntroRespawn;
            } else StateMachine.State = StNormal;
            if (level != null) Dashes = MaxDashes = level.Session.Inventory.Dashes;
        }

        // ---- properties ----
        public bool Ducking { get => Collider == duckHitbox; set => Collider = value ? duckHitbox : normalHitbox; }
        public bool CanUnDuck { get { var was = Collider; Collider = normalHitbox; bool free = !CollideCheck<Solid>(); Collider = was; return free; } }
        public bool CanDash => Input.Dash.Pressed && dashCooldownTimer <= 0f && Dashes > 0;
        public bool InControl => StateMachine.state != StDummy && StateMachine.state != StIntroRespawn;

        // The camera position the camera eases toward: the player at the viewport's centre, shifted by
        // level.CameraOffset, kept in the room, then pulled toward CameraAnchor by CameraAnchorLerp.
        public Vector2 CameraTarget {
            get {
                if (level == null) return Position;
                var view = level.Camera.Viewport;
                Vector2 at = Position + new Vector2(-view.Width / 2f, -view.Height / 2f) + level.CameraOffset;
                Rectangle b = level.Bounds;
                at.X = MathHelper.Clamp(at.X, b.Left, Math.Max(b.Left, b.Right - view.Width));
                at.Y = MathHelper.Clamp(at.Y, b.Top, Math.Max(b.Top, b.Bottom - view.Height));
                if (!CameraAnchorIgnoreX) at.X = MathHelper.Lerp(at.X, CameraAnchor.X, CameraAnchorLerp.X);
                if (!CameraAnchorIgnoreY) at.Y = MathHelper.Lerp(at.Y, CameraAnchor.Y, CameraAnchorLerp.Y);
                return at;
            }
        }

        // ---- update ----
        public override void Update() => Hooks.UpdateHooks.Chain(s => s.orig_Update())(this);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void orig_Update() {
            float dt = Engine.DeltaTime;
            if (varJumpTimer > 0f) varJumpTimer -= dt;
            if (jumpGraceTimer > 0f) jumpGraceTimer -= dt;
            if (dashCooldownTimer > 0f) dashCooldownTimer -= dt;
            if (dashAttackTimer > 0f) dashAttackTimer -= dt;
            if (climbNoGrabTimer > 0f) climbNoGrabTimer -= dt;
            if (AutoJump && (AutoJumpTimer -= dt) <= 0f) { AutoJump = false; AutoJumpTimer = 0f; }
            if (forceMoveXTimer > 0f) { forceMoveXTimer -= dt; moveX = forceMoveX; } else moveX = Input.MoveX.Value;
            lastAim = Input.GetAimVector(Facing);

            wasOnGround = onGround;
            onGround = Speed.Y >= 0f && OnGround();
            if (onGround) {
                jumpGraceTimer = 0.1f;
                if (StateMachine.state != StDash && StateMachine.state != StRedDash) RefillDash();
            }

            base.Update();
            if (CurrentBooster != null && StateMachine.state != StBoost && StateMachine.state != StDash && StateMachine.state != StRedDash)
                CurrentBooster = null;

            if (StateMachine.state != StBoost && StateMachine.state != StIntroRespawn) {
                MoveH(Speed.X * dt, OnCollideH);
                MoveV(Speed.Y * dt, OnCollideV);
            }
            UpdateSprite();
            Hair.Facing = Facing;
            // Only two hair colours are used here, red while a dash is left and blue with none; in
            // the game the hair also turns pink when two or more dashes are left.
            Hair.Color = Dashes > 0 ? Calc.HexToColor("AC3232") : Calc.HexToColor("44B7FF");

            if (dashTrailCounter > 0 && (dashTrailTimer -= dt) <= 0f) { CreateTrail(); dashTrailCounter--; dashTrailTimer = 0.1f; }
            if (JustRespawned && Speed != Vector2.Zero) JustRespawned = false;

            if (!Dead && Scene != null) {
                foreach (Entity e in Scene.Tracker.GetEntitiesTrackIfNeeded<Trigger>().ToArray()) {
                    Trigger trigger = (Trigger)e;
                    if (CollideCheck(trigger)) {
                        if (triggersInside.Add(trigger)) trigger.OnEnter(this);
                        if (!Dead) trigger.OnStay(this);
                    } else if (triggersInside.Remove(trigger)) trigger.OnLeave(this);
                    if (Dead) return;
                }
                triggersInside.RemoveWhere(IsGone);
                foreach (Component c in Scene.Tracker.GetComponentsCopy<PlayerCollider>()) {
                    if (c.Entity != null && ((PlayerCollider)c).Check(this) && Dead) return;
                }
            }

            if (level != null && (InControl || ForceCameraUpdate)) {
                float mult = StateMachine.state == StTempleFall ? 8f : 1f;
                level.Camera.Position += (CameraTarget - level.Camera.Position) * (1f - (float)Math.Pow(0.01f / mult, dt));
            }
        }

        private static bool IsGone(Trigger t) => t.Scene == null;

        // Virtual so that orig_Update calls it with callvirt (SlimeBlock's ILHook matches that call).
        public virtual void UpdateSprite() {
            Sprite.Scale = new Vector2(Calc.Approach(Sprite.Scale.X, 1f, 1.75f * Engine.DeltaTime), Calc.Approach(Sprite.Scale.Y, 1f, 1.75f * Engine.DeltaTime));
            int st = StateMachine.state;
            if (st == StDummy && !DummyAutoAnimate) return;
            string anim;
            if (st == StDash || st == StRedDash || st == StBoost) anim = "dash";
            else if (st == StClimb) anim = "climbUp";
            else if (Ducking) anim = "duck";
            else if (onGround) anim = Speed.X != 0f ? "walk" : (st == StNormal && Input.MoveY.Value == -1 ? "lookUp" : "idle");
            else if (Speed.Y < 0f) anim = Math.Abs(Speed.Y) > 60f ? "jumpFast" : "jumpSlow";
            else anim = Speed.Y > 120f ? "fallFast" : "fallSlow";
            if (Sprite.Has(anim)) Sprite.Play(anim);
        }

        private void OnCollideH(CollisionData data) {
            Speed.X = 0f;
            if (StateMachine.state == StRedDash) StateMachine.State = StNormal;
        }

        private void OnCollideV(CollisionData data) {
            if (Speed.Y < 0f) varJumpTimer = 0f;
            else if (Speed.Y > 60f) Sprite.Scale = new Vector2(1.2f, 0.8f);
            Speed.Y = 0f;
            if (StateMachine.state == StRedDash) StateMachine.State = StNormal;
        }

        public override void Squish(CollisionData data) => Die(Vector2.Zero);

        // ---- normal ----
        private int NormalUpdate() {
            float dt = Engine.DeltaTime;
            if (Input.Grab.Check && !Ducking && climbNoGrabTimer <= 0f && moveX != -(int)Facing && CollideCheck<Solid>(Position + Vector2.UnitX * (int)Facing))
                return StClimb;
            if (CanDash) return StartDash();

            if (onGround && Input.MoveY.Value == 1) { if (!Ducking) Duck(); }
            else if (Ducking && CanUnDuck) UnDuck();
            if (moveX != 0 && !Ducking) Facing = (Facings)moveX;

            if (Ducking && onGround) Speed.X = Calc.Approach(Speed.X, 0f, 500f * dt);
            else {
                float accel = (Math.Abs(Speed.X) > MaxRun && Math.Sign(Speed.X) == moveX ? 400f : 1000f) * (onGround ? 1f : 0.65f);
                Speed.X = Calc.Approach(Speed.X, MaxRun * moveX, accel * dt);
            }
            if (!onGround) Speed.Y = Calc.Approach(Speed.Y, MaxFall, Gravity * dt);
            if (varJumpTimer > 0f) {
                if (AutoJump || Input.Jump.Check) Speed.Y = Math.Min(Speed.Y, varJumpSpeed);
                else varJumpTimer = 0f;
            }
            // Only a ground jump or a jump within the grace time is handled here; the game's
            // normal state also wall-jumps and wall-slides.
            if (Input.Jump.Pressed && jumpGraceTimer > 0f) Jump();
            return StNormal;
        }

        public void Jump() {
            Input.Jump.ConsumePress();
            jumpGraceTimer = 0f; varJumpTimer = VarJumpTime; AutoJump = false; dashAttackTimer = 0f;
            Speed.X += 40f * moveX;
            Speed.Y = JumpSpeed;
            Speed += LiftSpeed;
            varJumpSpeed = Speed.Y;
            Sprite.Scale = new Vector2(0.6f, 1.4f);
        }

        public void Duck() => Collider = duckHitbox;
        public void UnDuck() => Collider = normalHitbox;

        public bool RefillDash() {
            if (Dashes >= MaxDashes) return false;
            Dashes = MaxDashes;
            return true;
        }

        // ---- climb and climb hop ----
        private void ClimbBegin() { Speed.X = 0f; Speed.Y *= 0.2f; }

        /// <summary>
        /// No stamina is kept or spent here, so the player can hold a wall forever; in the game
        /// climbing drains stamina and the player lets go when it runs out.
        /// </summary>
        private int ClimbUpdate() {
            if (!Input.Grab.Check) return StNormal;
            if (Input.Jump.Pressed) { Jump(); return StNormal; }
            if (CanDash) return StartDash();
            Speed.X = 0f;
            int moveY = Input.MoveY.Value;
            Speed.Y = moveY < 0 ? -45f : moveY > 0 ? 80f : 0f;
            if (!CollideCheck<Solid>(Position + Vector2.UnitX * (int)Facing)) {
                if (Speed.Y < 0f) ClimbHop();
                return StNormal;
            }
            // The wall ends below the player's head: hop over the ledge unless a LedgeBlocker says no.
            if (moveY < 0 && !CollideCheck<Solid>(Position + new Vector2((int)Facing, -6f))) {
                if (ClimbHopBlockedCheck()) { Speed.Y = 0f; return StClimb; }
                ClimbHop();
                return StNormal;
            }
            return StClimb;
        }

        private bool ClimbHopBlockedCheck() {
            foreach (LedgeBlocker blocker in Scene.Tracker.GetComponentsCopy<LedgeBlocker>())
                if (blocker.Blocking && blocker.HopBlockCheck(this)) return true;
            return false;
        }

        private void ClimbHop() {
            Speed.X = (int)Facing * 100f;
            Speed.Y = Math.Min(Speed.Y, -120f);
            forceMoveX = (int)Facing; forceMoveXTimer = 0.2f;
            climbNoGrabTimer = 0.15f;
        }

        // ---- dash ----
        public int StartDash() {
            Dashes = Math.Max(0, Dashes - 1);
            Input.Dash.ConsumePress();
            return StDash;
        }

        public void DashBegin() => Hooks.DashBeginHooks.Chain(s => s.orig_DashBegin())(this);
        private void orig_DashBegin() {
            dashCooldownTimer = 0.2f;
            dashAttackTimer = 0.3f;
            launched = false;
            if (StateMachine.PreviousState != StBoost) CurrentBooster = null;
            if (Ducking && CanUnDuck) UnDuck();
        }

        public void DashEnd() => Hooks.DashEndHooks.Chain(s => s.orig_DashEnd())(this);
        private void orig_DashEnd() { }

        private int DashUpdate() {
            if (DashDir.Y == 0f && onGround && Input.Jump.Pressed) { SuperJump(); return StNormal; }
            return StDash;
        }

        // Sets the direction from the aim, tells the booster it left from (if any), the dash listeners
        // and the trail, then ends after DashTime.
        public IEnumerator DashCoroutine() {
            Booster booster = StateMachine.PreviousState == StBoost ? CurrentBooster : null;
            StartDashMove(booster);
            yield return DashTime;
            if (DashDir.Y <= 0f) Speed = DashDir * 160f;
            if (Speed.Y < 0f) Speed.Y *= 0.75f;
            StateMachine.State = StNormal;
        }

        private void StartDashMove(Booster booster) {
            DashDir = lastAim;
            if (DashDir.X != 0f) Facing = (Facings)Math.Sign(DashDir.X);
            Speed = DashDir * DashSpeed;
            booster?.PlayerBoosted(this, DashDir);
            foreach (Component c in Scene.Tracker.GetComponentsCopy<DashListener>()) ((DashListener)c).OnDash?.Invoke(DashDir);
            CreateTrail();
            dashTrailCounter = 2; dashTrailTimer = 0.1f;
        }

        private void CreateTrail() => TrailManager.Add(this, Dashes > 0 ? Calc.HexToColor("AC3232") : Calc.HexToColor("44B7FF"));

        public void SuperJump() => Hooks.SuperJumpHooks.Chain(s => s.orig_SuperJump())(this);
        private void orig_SuperJump() {
            Input.Jump.ConsumePress();
            jumpGraceTimer = 0f; varJumpTimer = VarJumpTime; AutoJump = false; dashAttackTimer = 0f; launched = true;
            Speed.X = 260f * (int)Facing;
            Speed.Y = JumpSpeed;
            if (Ducking) { UnDuck(); Speed.X *= 1.25f; Speed.Y *= 0.5f; }
            Speed += LiftSpeed;
            varJumpSpeed = Speed.Y;
        }

        public void SuperWallJump(int dir) => Hooks.SuperWallJumpHooks.Chain((s, d) => s.orig_SuperWallJump(d))(this, dir);
        private void orig_SuperWallJump(int dir) {
            Input.Jump.ConsumePress();
            varJumpTimer = 0.25f; AutoJump = false; dashAttackTimer = 0f; launched = true;
            Speed.X = 170f * dir;
            Speed.Y = -160f;
            varJumpSpeed = Speed.Y;
        }

        // ---- springs and other launchers ----
        public void Bounce(float fromY) => Hooks.BounceHooks.Chain((s, y) => s.orig_Bounce(y))(this, fromY);
        private void orig_Bounce(float fromY) {
            if (StateMachine.state == StBoost && CurrentBooster != null) CurrentBooster = null;
            MoveVExact((int)(fromY - Bottom));
            RefillDash();
            StateMachine.State = StNormal;
            AutoJump = true; AutoJumpTimer = 0.1f; varJumpTimer = VarJumpTime; dashAttackTimer = 0f;
            Speed.Y = -140f;
            varJumpSpeed = Speed.Y;
        }

        public void SuperBounce(float fromY) => Hooks.SuperBounceHooks.Chain((s, y) => s.orig_SuperBounce(y))(this, fromY);
        private void orig_SuperBounce(float fromY) {
            MoveVExact((int)(fromY - Bottom));
            RefillDash();
            StateMachine.State = StNormal;
            AutoJump = true; AutoJumpTimer = 0.1f; varJumpTimer = VarJumpTime; dashAttackTimer = 0f;
            Speed.X = 0f;
            Speed.Y = -185f;
            varJumpSpeed = Speed.Y;
        }

        public bool SideBounce(int dir, float fromX, float fromY) => Hooks.SideBounceHooks.Chain((s, d, x, y) => s.orig_SideBounce(d, x, y))(this, dir, fromX, fromY);
        private bool orig_SideBounce(int dir, float fromX, float fromY) {
            MoveVExact((int)MathHelper.Clamp(fromY - Bottom, -4f, 4f));
            if (dir > 0) MoveHExact((int)(fromX - Left)); else MoveHExact((int)(fromX - Right));
            RefillDash();
            StateMachine.State = StNormal;
            AutoJump = true; AutoJumpTimer = 0f; varJumpTimer = VarJumpTime; dashAttackTimer = 0f;
            Speed.X = 240f * dir;
            Speed.Y = Math.Min(Speed.Y, -140f);
            varJumpSpeed = Speed.Y;
            forceMoveX = dir; forceMoveXTimer = 0.3f;
            Facing = (Facings)dir;
            return true;
        }

        public void DreamDashBegin() => Hooks.DreamDashBeginHooks.Chain(s => s.orig_DreamDashBegin())(this);
        private void orig_DreamDashBegin() {
            Speed = DashDir * DashSpeed;
            dashAttackTimer = 0f;
        }

        public void StartCassetteFly(Vector2 targetPosition, Vector2 control) =>
            Hooks.StartCassetteFlyHooks.Chain((s, t, c) => s.orig_StartCassetteFly(t, c))(this, targetPosition, control);
        private void orig_StartCassetteFly(Vector2 targetPosition, Vector2 control) {
            cassetteTarget = targetPosition;
            Speed = Vector2.Zero;
            StateMachine.State = StCassetteFly;
        }

        private int CassetteFlyUpdate() {
            Speed = Vector2.Zero;
            NaiveMove(Calc.Approach(Position, Calc.Round(cassetteTarget), 240f * Engine.DeltaTime) - Position);
            return Position == Calc.Round(cassetteTarget) ? StNormal : StCassetteFly;
        }

        // ---- boosters ----
        // Entered from Booster.OnPlayer; the state is set first, so a dash that this ends does not clear CurrentBooster.
        public void Boost(Booster booster) { StateMachine.State = StBoost; boostRed = false; CurrentBooster = booster; Speed = Vector2.Zero; }
        public void RedBoost(Booster booster) { StateMachine.State = StBoost; boostRed = true; CurrentBooster = booster; Speed = Vector2.Zero; }

        public void BoostBegin() => Hooks.BoostBeginHooks.Chain(s => s.orig_BoostBegin())(this);
        private void orig_BoostBegin() {
            RefillDash();
            if (Ducking && CanUnDuck) UnDuck();
            boostTimer = 0.25f;
        }

        // Held at the booster's centre until a dash press or the boost timer, then dashes out.
        private int BoostUpdate() {
            if (CurrentBooster != null) {
                Vector2 target = Calc.Round(CurrentBooster.Center + Position - Center);
                NaiveMove(Calc.Approach(Position, target, 80f * Engine.DeltaTime) - Position);
            }
            boostTimer -= Engine.DeltaTime;
            if (Input.Dash.Pressed || boostTimer <= 0f) {
                Input.Dash.ConsumePress();
                return boostRed ? StRedDash : StDash;
            }
            return StBoost;
        }

        // A red dash goes on along its direction until it hits something or a jump / dash press.
        private IEnumerator RedDashCoroutine() {
            Booster booster = StateMachine.PreviousState == StBoost ? CurrentBooster : null;
            dashAttackTimer = 0.3f;
            StartDashMove(booster);
            yield break;
        }

        private int RedDashUpdate() {
            Speed = DashDir * DashSpeed;
            if (Input.Jump.Pressed) { Jump(); return StNormal; }
            if (CanDash) return StartDash();
            return StRedDash;
        }

        // ---- dummy, intro ----
        private int DummyUpdate() {
            if (DummyGravity && !onGround) Speed.Y = Calc.Approach(Speed.Y, MaxFall, Gravity * Engine.DeltaTime);
            if (!dummyWalking && onGround) Speed.X = Calc.Approach(Speed.X, 0f, 1000f * Engine.DeltaTime);
            return StDummy;
        }

        private bool dummyWalking;

        // Walks (in the dummy state) until the player stands at x.
        public IEnumerator DummyWalkToExact(int x, bool walkBackwards = false, float speedMultiplier = 1f, bool keepWalkingIntoWalls = false) {
            StateMachine.State = StDummy;
            if (X != x) {
                dummyWalking = true;
                while (!Dead && X != x && (keepWalkingIntoWalls || !CollideCheck<Solid>(Position + Vector2.UnitX * Math.Sign(x - X)))) {
                    int dir = Math.Sign(x - X);
                    Facing = (Facings)(walkBackwards ? -dir : dir);
                    float step = 64f * speedMultiplier * Engine.DeltaTime;
                    Speed.X = Math.Abs(x - X) <= step ? (x - X) / Engine.DeltaTime : dir * 64f * speedMultiplier;
                    if (DummyAutoAnimate) Sprite.Play("walk");
                    yield return null;
                }
                dummyWalking = false;
                Speed.X = 0f;
                if (DummyAutoAnimate) Sprite.Play("idle");
            }
        }

        private IEnumerator IntroRespawnCoroutine() {
            yield return 0.6f;
            StateMachine.State = StNormal;
        }

        // ---- death ----
        public PlayerDeadBody Die(Vector2 direction, bool evenIfInvincible = false, bool registerDeathInStats = true) {
            // evenIfInvincible and registerDeathInStats are ignored here; the game's Die skips the
            // death under the invincibility assist unless evenIfInvincible is set, and counts the
            // death in the stats when registerDeathInStats is true.
            if (Dead) return null;
            Dead = true;
            Speed = Vector2.Zero;
            var body = new PlayerDeadBody(this, direction);
            Everest.Events.Player.RaiseDie(this);
            SceneAs<Level>()?.OnPlayerDied(this);
            RemoveSelf();
            return body;
        }
    }
}
