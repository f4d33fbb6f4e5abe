// Stand-in for the game's platforms (solids, jump-throughs, static movers) and triggers (written for this project from the mod's callers).
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste {
    public abstract class Platform : Entity {
        public List<StaticMover> staticMovers = new();
        public Vector2 movementCounter;
        public Vector2 LiftSpeed;
        public bool Safe;

        public Platform(Vector2 position, bool safe) : base(position) { Safe = safe; }

        public Vector2 ExactPosition => Position + movementCounter;

        // Static movers attach to the platform their checker accepts.
        public override void Awake(Scene scene) {
            foreach (StaticMover mover in scene.Tracker.GetComponents<StaticMover>().Cast<StaticMover>().ToList()) {
                if (mover.Platform != null) continue;
                bool riding = this is Solid s ? mover.IsRiding(s) : this is JumpThru j && mover.IsRiding(j);
                if (!riding) continue;
                staticMovers.Add(mover);
                mover.Platform = this;
            }
            base.Awake(scene);
        }

        public override void Update() {
            base.Update();
            LiftSpeed = Vector2.Zero;
        }

        public void MoveH(float moveH) {
            // When DeltaTime is zero this stub keeps the previous LiftSpeed.X. The game's Platform
            // sets it to zero in that case, and does the same for Y in MoveV.
            if (Engine.DeltaTime != 0) LiftSpeed.X = moveH / Engine.DeltaTime;
            movementCounter.X += moveH;
            int move = (int)Math.Round(movementCounter.X);
            if (move != 0) { movementCounter.X -= move; MoveHExact(move); }
        }

        public void MoveV(float moveV) {
            if (Engine.DeltaTime != 0) LiftSpeed.Y = moveV / Engine.DeltaTime;
            movementCounter.Y += moveV;
            int move = (int)Math.Round(movementCounter.Y);
            if (move != 0) { movementCounter.Y -= move; MoveVExact(move); }
        }

        public void MoveTo(Vector2 position) { MoveToX(position.X); MoveToY(position.Y); }
        public void MoveToX(float x) => MoveH(x - ExactPosition.X);
        public void MoveToY(float y) => MoveV(y - ExactPosition.Y);

        public void MoveHExact(int move) => MoveExact(new Vector2(move, 0));
        public void MoveVExact(int move) => MoveExact(new Vector2(0, move));

        // Moves by whole pixels: the actors riding it come along and static movers follow; a solid
        // also pushes the actors in its way (squishing those that cannot move).
        private void MoveExact(Vector2 move) {
            var actors = Actors();
            var riders = Collidable ? actors.Where(Carries).ToList() : new List<Actor>();
            Position += move;
            MoveStaticMovers(move);
            if (!Collidable) return;
            Collidable = false;
            foreach (Actor actor in actors) {
                if (this is Solid solid && !actor.TreatNaive && Collider.Collide(actor)) {
                    if (move.X > 0) actor.MoveHExact((int)(Right - actor.Left), actor.Squish, solid);
                    else if (move.X < 0) actor.MoveHExact((int)(Left - actor.Right), actor.Squish, solid);
                    else if (move.Y > 0) actor.MoveVExact((int)(Bottom - actor.Top), actor.Squish, solid);
                    else actor.MoveVExact((int)(Top - actor.Bottom), actor.Squish, solid);
                } else if (riders.Contains(actor)) {
                    if (actor.TreatNaive) actor.NaiveMove(move);
                    else if (move.X != 0) actor.MoveHExact((int)move.X);
                    else actor.MoveVExact((int)move.Y);
                } else continue;
                actor.LiftSpeed = LiftSpeed;
            }
            Collidable = true;
        }

        public void MoveStaticMovers(Vector2 amount) { foreach (var m in staticMovers) m.Move(amount); }
        public void DestroyStaticMovers() { foreach (var m in staticMovers) m.Destroy(); staticMovers.Clear(); }
        public void DisableStaticMovers() { foreach (var m in staticMovers) m.Disable(); }

        public Player GetPlayerOnTop() => CollideFirstOutside<Player>(Position - Vector2.UnitY);
        public bool HasPlayerOnTop() => GetPlayerOnTop() != null;

        public Player GetPlayerClimbing() {
            if (Scene == null) return null;
            foreach (Player player in Scene.Tracker.GetEntitiesTrackIfNeeded<Player>()) {
                if (player.StateMachine.State != Player.StClimb) continue;
                if (CollideCheck(player, Position - Vector2.UnitX * (int)player.Facing)) return player;
            }
            return null;
        }

        private bool Carries(Actor actor) => this is Solid s ? actor.IsRiding(s) : actor.IsRiding((JumpThru)this);
        private List<Actor> Actors() => Scene == null ? new List<Actor>() : Scene.Tracker.GetEntitiesTrackIfNeeded<Actor>().Cast<Actor>().ToList();
    }

    [Tracked(true)]
    public class Solid : Platform {
        public Solid(Vector2 position, float width, float height, bool safe) : base(position, safe) {
            Collider = new Hitbox(width, height);
        }
    }

    public class SolidTiles : Solid {
        /// <summary>
        /// Only the collision grid is set here, so these tiles draw nothing in this stub. The
        /// game's SolidTiles also adds tile graphics.
        /// </summary>
        public SolidTiles(Vector2 position, bool[,] data) : base(position, 0, 0, true) {
            Depth = -10000;
            Collider = new Grid(data.GetLength(0), data.GetLength(1), 8, 8) { Data = data };
        }
    }

    [Tracked(true)]
    public class JumpThru : Platform {
        public JumpThru(Vector2 position, int width, bool safe) : base(position, safe) {
            Depth = -60;
            Collider = new Hitbox(width, 5);
        }
    }

    public class JumpthruPlatform : JumpThru {
        public string overrideTexture;
        public int columns;

        public JumpthruPlatform(EntityData data, Vector2 offset) : base(data.Position + offset, data.Width, true) {
            columns = data.Width / 8;
            overrideTexture = data.Attr("texture", "default");
        }

        // One image per 8 px column, from the area's jump-through texture unless overridden.
        public override void Awake(Scene scene) {
            string texture = string.IsNullOrEmpty(overrideTexture) || overrideTexture == "default" ? AreaData.Get(scene).Jumpthru : overrideTexture;
            MTexture tiles = GFX.Game["objects/jumpthru/" + texture];
            for (int i = 0; i < columns; i++) {
                // This stub always takes the same three tiles from the top row: the first at 0,
                // middle ones at 8 and the last at 16 px. The game picks middle tiles at random
                // and changes the end tiles when a solid is beside them.
                int tile = i == 0 ? 0 : i == columns - 1 ? 2 : 1;
                Add(new Image(tiles.GetSubtexture(tile * 8, 0, 8, 8)) { X = i * 8 });
            }
            base.Awake(scene);
        }
    }

    [Tracked]
    public class StaticMover : Component {
        public Func<Solid, bool> SolidChecker;
        public Func<JumpThru, bool> JumpThruChecker;
        public Action<Vector2> OnMove;
        public Action OnDestroy, OnDisable;
        public Platform Platform;

        public StaticMover() : base(false, false) { }

        public bool IsRiding(Solid solid) => SolidChecker != null && SolidChecker(solid);
        public bool IsRiding(JumpThru jumpThru) => JumpThruChecker != null && JumpThruChecker(jumpThru);

        public void Move(Vector2 amount) { if (OnMove != null) OnMove(amount); else Entity.Position += amount; }
        public void Destroy() { if (OnDestroy != null) OnDestroy(); else Entity.RemoveSelf(); }
        public void Disable() { if (OnDisable != null) OnDisable(); else Entity.Active = Entity.Visible = Entity.Collidable = false; }
    }

    // The player calls OnEnter / OnStay / OnLeave as its collider enters, stays in and leaves the trigger.
    [Tracked(true)]
    public class Trigger : Entity {
        public bool PlayerIsInside;

        public Trigger(EntityData data, Vector2 offset) : base(data.Position + offset) {
            Collider = new Hitbox(data.Width, data.Height);
            Visible = false;
        }

        public virtual void OnEnter(Player player) { PlayerIsInside = true; }
        public virtual void OnStay(Player player) { }
        public virtual void OnLeave(Player player) { PlayerIsInside = false; }
    }
}
