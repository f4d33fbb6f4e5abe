/*
 * Adds a set of Celeste entities and the player and booster hooks they rely on. SlimeBlock catches
 * the player on contact and holds them in a dummy state until they can dash. SmallJumpThru picks a
 * single tile by its neighbours. ThreadDoll mirrors the player and lets a grab press pull the
 * player to the nearest doll. Whirlpool drags the player to its centre. Boostar is a booster whose
 * use and position follow a shared track. CrumbleSoundPlayer limits how often two sounds can play.
 * Every hook is attached in a static Load and removed in the matching Unload.
 */
using System;
using Microsoft.Xna.Framework;
using Monocle;
using Celeste.Mod.TorsaNix.Module;
using Celeste.Mod.TorsaNix.Entities.Controllers;
using Celeste.Mod.Entities;
using Celeste.Mod.TorsaNix.Entities.Utils;
using System.Reflection;
using Mono.Cecil.Cil;
using MonoMod.Cil;
using MonoMod.RuntimeDetour;
using System.Collections.Generic;
using MonoMod.Utils;

namespace Celeste.Mod.TorsaNix.Entities {
    [CustomEntity("TorsaNix/SlimeBlock")]
    [Tracked]
    public class SlimeBlock : Entity {
        /// <summary>
        /// Target of the IL hook: the public instance orig_Update of Player, found by reflection
        /// once when the class is first used.
        /// </summary>
        private static MethodInfo playerUpdateInfo = typeof(Player).GetMethod("orig_Update", BindingFlags.Instance | BindingFlags.Public);
        private static ILHook playerUpdateHook;
        private Image glue;

        public bool twoDashes;

        public static void Load() {
            // Unload disposes this hook and clears the field, so each Load needs a matching
            // Unload.
            playerUpdateHook = new ILHook(playerUpdateInfo, IL_PlayerUpdate);
        }
        public static void Unload() {
            playerUpdateHook?.Dispose();
            playerUpdateHook = null;
        }

        /// <summary>
        /// A 4x4 grid of 8x8 tiles. The first index is the tile column and the second the row.
        /// Index 0 is the leading edge, 1 the middle, 2 the trailing edge, and 3 is used when the
        /// block is only one tile across.
        /// </summary>
        MTexture[,] nineSlice;
        /// <summary>
        /// Set by SlimeBlockCollide when the player sticks to this block. Update clears it once it
        /// starts the player's dash.
        /// </summary>
        Player stuckPlayer;

        public SlimeBlock(EntityData data, Vector2 offset) : base(data.Position + offset) {
            Depth = -9000;
            Collider = new Hitbox(data.Width, data.Height);
            twoDashes = data.Bool("twoDashes");

            glue = new Image(GFX.Game["objects/slimeBlock/glue" + (twoDashes ? "_pink" : "")]);
            glue.CenterOrigin();
            // The glue starts at zero scale and hidden, so base.Render skips it. Render draws it
            // by hand, and Update grows it while a player is stuck.
            glue.Scale = Vector2.Zero;
            glue.Visible = false;
            Add(glue);

            MTexture tiles = GFX.Game["objects/slimeBlock/tiles" + (twoDashes ? "_pink" : "")];
            // Cuts the top-left 32x32 area of the tiles texture into sixteen 8x8 pieces.
            nineSlice = new MTexture[4, 4];
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                    nineSlice[i, j] = tiles.GetSubtexture(new Rectangle(i * 8, j * 8, 8, 8));
        }
        public override void Render() {
            // The glue outline is drawn before the tiles and the glue fill after them, so the
            // outline sits behind the block and the fill on top.
            glue.Texture = GFX.Game["objects/slimeBlock/glue_outline" + (twoDashes ? "_pink" : "")];
            glue.Render();
            // w and h are the indices of the last tile column and row. A width of 24 gives w = 2,
            // so i = 0, 1, 2 pick columns 0, 1, 2. A width of 8 gives w = 0, so column 3 is used.
            float w = Width / 8 - 1;
            float h = Height / 8 - 1;
            for (int i = 0; i <= w; i++)
                for (int j = 0; j <= h; j++)
                    nineSlice[i < w ? Math.Min(i, 1) : (w == 0 ? 3 : 2), j < h ? Math.Min(j, 1) : (h == 0 ? 3 : 2)].Draw(Position + new Vector2(i * 8, j * 8));
            glue.Texture = GFX.Game["objects/slimeBlock/glue" + (twoDashes ? "_pink" : "")];
            glue.Render();
            base.Render();
        }
        public override void Update() {
            base.Update();
            if (stuckPlayer != null && !stuckPlayer.Dead) {
                // Each axis moves toward 1 by half the remaining gap plus 0.01. From 0 the scale
                // goes to 0.51, then to about 0.77, so the glue pops in quickly and then settles.
                glue.Scale = new Vector2(Calc.Approach(glue.Scale.X, 1, (1 - glue.Scale.X) / 2 + 0.01f), Calc.Approach(glue.Scale.Y, 1, (1 - glue.Scale.Y) / 2 + 0.01f));
                // Places the glue at the player's centre, relative to the block. When that point
                // lies more than 1 px outside the block, it is pulled back toward the edge (7 px
                // from above, otherwise 5 px).
                glue.Position = stuckPlayer.Center - Position;
                if (glue.Position.X > Width + 1)
                    glue.Position.X -= 5f;
                else if (glue.Position.X < -1)
                    glue.Position.X += 5f;
                if (glue.Position.Y > Height + 1)
                    glue.Position.Y -= 5f;
                else if (glue.Position.Y < -1)
                    glue.Position.Y += 7f;

                // Speed is zeroed every frame, which keeps the stuck player still while they are
                // in the dummy state.
                stuckPlayer.Speed = Vector2.Zero;
                // Once the player can dash, they are sent straight into a dash. The camera and
                // gravity flags set when they stuck are undone, and the block lets go.
                if (stuckPlayer.CanDash) {
                    stuckPlayer.StateMachine.State = stuckPlayer.StartDash();
                    stuckPlayer.ForceCameraUpdate = false;
                    stuckPlayer.DummyGravity = true;
                    stuckPlayer = null;
                }
            } else {
                // Shrinks by (scale)/2 + 0.01 each frame, written as (scale - 1) / -2 gives 0.5 -
                // scale/2... the step is (1 - scale)/2 + 0.01. At scale 1 the step is 0.01 (to
                // 0.99), then about 0.015, so shrinking speeds up as the glue gets smaller.
                glue.Scale = new Vector2(Calc.Approach(glue.Scale.X, 0, (glue.Scale.X - 1) / -2 + 0.01f), Calc.Approach(glue.Scale.Y, 0, (glue.Scale.Y - 1) / -2 + 0.01f));
            }
        }

        /// <summary>
        /// Places a call to SlimeBlockCollide with the player (ldarg_0) just after the player's
        /// UpdateSprite call in orig_Update. GotoNext throws if that call is not found.
        /// </summary>
        public static void IL_PlayerUpdate(ILContext il) {
            ILCursor cursor = new ILCursor(il);
            cursor.GotoNext(MoveType.After, instr => instr.MatchCallvirt<Player>("UpdateSprite"));
            cursor.Emit(OpCodes.Ldarg_0);
            cursor.EmitDelegate<Action<Player>>(SlimeBlockCollide);
        }
        private static void SlimeBlockCollide(Player player) {
            Level level = (player.Scene as Level);
            // Skips all collision work in levels that have no SlimeBlock.
            if (level == null || level.Tracker.GetEntity<SlimeBlock>() == null)
                return;

            bool duck = player.Ducking;
            bool starfly = player.StateMachine.state == Player.StStarFly;
            // Collision is tested with the standing hitbox. The duck or star-fly hitbox is put
            // back below only if the player did not stick.
            player.UnDuck();

            SlimeBlock stuck = null;
            var blocks = player.CollideAll<SlimeBlock>();
            foreach (SlimeBlock block in blocks) {
                if (player.CollideCheck(block)) {
                    // Steps the player 1 px at a time, opposite to their speed, for at most
                    // |Speed| steps, until they no longer overlap. At speed 90 that is up to 90
                    // steps. With zero speed the loop does not run.
                    for (int i = 0; i < player.Speed.Length(); i++) {
                        Vector2 dir = Vector2.Normalize(player.Speed * -1);
                        // When the GravityHelper inversion flag is set, the vertical push is
                        // flipped to match the inverted player.
                        if (player.level.Session.GetFlag("GravityHelper_PlayerInverted")) dir.Y *= -1;
                        player.NaiveMove(dir);
                        if (!player.CollideCheck(block)) {
                            break;
                        }
                    }
                    // When several blocks overlap, the last one in the CollideAll result becomes
                    // the holder.
                    stuck = block;
                }
            }
            if (stuck != null) {
                Audio.Play("event:/char/badeline/dreamblock_enter");
                stuck.stuckPlayer = player;
                // Sticking refills the dash, and a twoDashes block sets it to two.
                player.RefillDash();
                if (stuck.twoDashes)
                    player.Dashes = 2;
                player.Speed = Vector2.Zero;
                // Clearing varJumpTimer stops a held jump from going on lifting the player once
                // they are freed.
                player.varJumpTimer = 0;
                player.StateMachine.State = Player.StDummy;
                player.ForceCameraUpdate = true;
                player.DummyGravity = false;
                // A squash of 1.2 by 0.8 on impact. The sprite's own update then brings it back to
                // normal.
                player.Sprite.Scale = new Vector2(1.2f, 0.8f);
            } else {
                if (starfly)
                    player.Collider = player.starFlyHitbox;
                else if(duck)
                    player.Duck();
            }
        }
    }

    [CustomEntity("TorsaNix/SmallJumpThru")]
    [TrackedAs(typeof(JumpthruPlatform))]
    public class SmallJumpThru : JumpthruPlatform {
        public SmallJumpThru(EntityData data, Vector2 offset) : base(data, offset) { }

        /// <summary>
        /// Swaps the base jump-through image for one 8x8 tile. The tile comes from the area's
        /// default jump-through name, unless overrideTexture is set to something other than empty
        /// or "default".
        /// </summary>
        public override void Awake(Scene scene) {
            base.Awake(scene);
            string texture = AreaData.Get(scene).Jumpthru;
            if (!string.IsNullOrEmpty(overrideTexture) && !overrideTexture.Equals("default")) {
                texture = overrideTexture;
            }
            // Removes the first Image that the base platform added, so only the tile added below
            // is drawn.
            Remove(Get<Image>());
            MTexture tiles = GFX.Game["objects/smallJumpthru/" + texture];
            // The column is 1 when a solid touches the right side but does not overlap the
            // platform. The row is 1 likewise for the left side. With walls on both sides the tile
            // at (8, 8) is used.
            int tileNumX = CollideCheck<Solid,SwapBlock,ExitBlock>(Position + new Vector2(1, 0)) && !CollideCheck<Solid, SwapBlock, ExitBlock>(Position) ? 1 : 0;
            int tileNumY = CollideCheck<Solid, SwapBlock, ExitBlock>(Position + new Vector2(-1, 0)) && !CollideCheck<Solid, SwapBlock, ExitBlock>(Position) ? 1 : 0;
            Add(new Image(tiles.GetSubtexture(tileNumX * 8, tileNumY * 8, 8, 8)));
        }
    }

    [CustomEntity("TorsaNix/ThreadDoll")]
    [Tracked(false)]
    class ThreadDoll : Entity {
        public PlayerSprite DollSprite;
        public PlayerHair Hair;
        VertexLight light;
        public static void Load() {
            On.Celeste.Player.Update += modUpdate;
        }
        public static void Unload() {
            On.Celeste.Player.Update -= modUpdate;
        }
        /// <summary>
        /// Map-placed dolls sit 8 px below their data position.
        /// </summary>
        public ThreadDoll(EntityData data, Vector2 offset) : base(data.Position + offset + Vector2.UnitY * 8) {
            Construct();
        }
        public ThreadDoll(Vector2 Position) : base (Position) {
            Construct();
        }
        /// <summary>
        /// Shared by both constructors. The light is placed 7 px above the origin, near the
        /// figure's chest.
        /// </summary>
        public void Construct() {
            Depth = 2000;
            DollSprite = new PlayerSprite(PlayerSpriteMode.Playback);
            Add(Hair = new PlayerHair(DollSprite));
            Add(DollSprite);
            light = new VertexLight(Color.White,1,16,48);
            light.position = Vector2.UnitY * -7;
            Add(light);
            Hair.Color = Color.Yellow;
        }
        public override void Added(Scene scene) {
            base.Added(scene);
            Visuals();
        }
        public override void Update() {
            base.Update();
            Visuals();
        }

        public void Visuals() {
            Player player = SceneAs<Level>().Tracker.GetEntity<Player>();
            if (player != null) {
                // Copies the player's scale, negated when they face left, and derives the hair's
                // facing from its sign.
                DollSprite.Scale = new Vector2(player.Sprite.Scale.X * ((int) player.Facing == -1 ? -1 : 1),player.Sprite.Scale.Y);
                Hair.Facing = (Facings) Math.Sign(DollSprite.Scale.X);
                string animation = player.Sprite.CurrentAnimationID;
                int frame = player.Sprite.CurrentAnimationFrame;
                // The player's three idle variants all map to the doll's single "idle" animation.
                // Animations the doll lacks are skipped, so it keeps its last pose.
                if (animation is "idleA" or "idleB" or "idleC")
                    animation = "idle";
                if (DollSprite.Has(animation)) {
                    DollSprite.Play(animation);
                    DollSprite.SetAnimationFrame(frame);
                }
                // The doll stands still, so its hair is shifted by the reverse of the player's
                // movement this frame. This makes it trail the way the player's hair does.
                Hair.MoveHairBy(player.Speed * Engine.DeltaTime * -1f);
            }
        }

        public void SpawnThreads(Vector2 target) {
            Vector2 start = Position - Vector2.UnitY * 7;
            // One thread per full 16 px between the doll's chest and the target. A distance under
            // 16 spawns none.
            int count = (int) (Vector2.Distance(start, target) / 16);
            if (count == 0)
                return;
            Vector2 speed = (target - start) / count;
            for (int i = 0; i < count; i++) {
                // Threads sit at segment midpoints. For a distance of 50, count is 3, so threads
                // go at 0.5, 1.5 and 2.5 segments with last arguments 2/15, 1/15 and 0.
                Scene.Add(new Thread(start + (i + 0.5f) * speed, Calc.Angle(speed),(count - i - 1) / 15f));
            }
        }

        /// <summary>
        /// Runs before the vanilla player update. A grab press either pulls the player to the
        /// nearest doll, which is then removed, or, when no doll exists, spawns a Yarn and a new
        /// doll at the player.
        /// </summary>
        private static void modUpdate(On.Celeste.Player.orig_Update orig, Player self) {
            if (TorsaNixModule.GrabButton.Pressed) {
                var doll = self.level.Tracker.GetEntity<ThreadDoll>();

                // Closest doll
                if (doll != null) {
                    // Compares squared distances to find the nearest doll, which avoids a square
                    // root per doll.
                    float distance = Vector2.DistanceSquared(self.Position, doll.Position);
                    foreach (ThreadDoll d in self.level.Tracker.GetEntities<ThreadDoll>()) {
                        if (Vector2.DistanceSquared(self.Position, d.Position) < distance) {
                            distance = Vector2.DistanceSquared(self.Position, d.Position);
                            doll = d;
                        }
                    }

                    // Consumes the press so the same grab press is not handled again.
                    TorsaNixModule.GrabButton.ConsumePress();
                    Audio.Play("event:/ui/main/whoosh_large_out");
                    doll.SpawnThreads(self.Position - Vector2.UnitY * 7);
                    // NaiveMove ignores collisions, so the player may end up inside terrain. If
                    // TrySquishWiggle returns false, the player dies.
                    self.NaiveMove(doll.Position - self.Position);
                    if (!TorsaNixModule.TrySquishWiggle(self))
                        self.Die(Vector2.Zero, false, true);
                    doll.RemoveSelf();
                } else {
                    ThreadsUndoneController controller = self.level.Tracker.GetEntity<ThreadsUndoneController>();
                    // A new doll needs a ThreadsUndoneController in the level whose flag is either
                    // empty or set in the session.
                    if (controller != null && (controller.flag == "" || self.level.Session.GetFlag(controller.flag))) {
                        TorsaNixModule.GrabButton.ConsumePress();
                        Audio.Play("event:/ui/main/whoosh_large_in");
                        self.Scene.Add(new Yarn(self.Position - Vector2.UnitY * 7));
                        self.Scene.Add(new ThreadDoll(self.Position));
                    }
                }
            }
            orig(self);
        }
    }

    [CustomEntity("TorsaNix/Whirlpool")]
    [Tracked(false)]
    class Whirlpool : Entity {
        int radius;
        bool affectDash;
        string toggleFlag;
        /// <summary>
        /// Rings start from this radius, 10 px beyond the hit circle, and shrink toward the centre.
        /// </summary>
        float waveRadius;
        public Whirlpool(EntityData data, Vector2 offset) : base(data.Position + offset) {
            Depth = 2000;
            radius = data.Int("radius");
            Visible = !data.Bool("invisible");
            affectDash = data.Bool("affectDash");
            toggleFlag = data.String("toggleFlag", "");
            Collider = new Circle(radius);
            Add(new PlayerCollider(OnPlayer));
            for (int i = 0; i < 2; i++) {
                spiral[i] = new Image(GFX.Game["objects/whirlpool/Quanoren/TorsaNix/spiral"]);
                spiral[i].CenterOrigin();
                spiral[i].Rotation = i * (float) Math.PI / 4f;
                Add(spiral[i]);
            }
            spiral[1].Color = lightBlue;
            spiral[0].Color = darkBlue;
            waveRadius = radius + 10;
            // Spaces the rings evenly about 12 px apart. A radius of 26 gives a waveRadius of 36
            // and a step of 36/3 = 12, so rings start at 0, 12 and 24.
            for (float i = 0; i < waveRadius; i += waveRadius / (int) Math.Floor(waveRadius / 12f)) {
                waves.Add(i);
            }
        }
        Image[] spiral = new Image[2];
        readonly Color lightBlue = Calc.HexToColor("007fff");
        readonly Color darkBlue = Calc.HexToColor("0053a6");

        /// <summary>
        /// Lerp weight from the player's speed to the pull. It rises by DeltaTime each frame of
        /// contact, so it reaches 1 after about one second.
        /// </summary>
        float speedDecay = 0;
        bool speedDecayed = false;

        /// <summary>
        /// Set to true by OnPlayer whenever the pull applies. Update resets the ramp and the pin
        /// when no pull has happened since its last run.
        /// </summary>
        bool drawn = false;
        bool snapped = false;

        List<float> waves = new();
        float waveTimer = 0;
        private void OnPlayer(Player player) {
            // The player's centre is taken as 7 px above their position, or 7 px below when the
            // GravityHelper inversion flag is set.
            float offset = player.SceneAs<Level>().Session.GetFlag("GravityHelper_PlayerInverted") ? -7 : 7;
            Vector2 playerCenter = player.Position - Vector2.UnitY * offset;
            // Active only if dashes are affected or the player is not dashing, and only if
            // toggleFlag is empty or set.
            if ((affectDash || player.StateMachine.state != Player.StDash) && (toggleFlag == "" || player.level.Session.GetFlag(toggleFlag))) {
                if (!snapped) {
                    float distance = Vector2.Distance(Position, playerCenter);
                    if ((speedDecayed || player.Speed.Length() < 18f) && distance < 1)
                        snapped = true;

                    // The pull grows with distance: (distance + 7) * 220 * DeltaTime. At 60 fps
                    // and a distance of 20 that is about 99 px/s toward the centre.
                    var direction = Calc.AngleToVector(Calc.Angle(Position - playerCenter), (distance + 7) * 220 * Engine.DeltaTime);
                    if (player.SceneAs<Level>().Session.GetFlag("GravityHelper_PlayerInverted"))
                        direction = new Vector2(direction.X,-direction.Y);
                    player.Speed = Vector2.Lerp(player.Speed, direction, speedDecay);

                    // Downward speed above 15 * 60 * DeltaTime (15 at 60 fps) is dropped while
                    // grounded, so the pull does not press the player into the floor.
                    if (player.onGround && player.Speed.Y > 15f * 60f * Engine.DeltaTime)
                        player.Speed = new Vector2(player.Speed.X, 0);
                    if (player.wasOnGround && !player.onGround && player.Ducking)
                        player.Ducking = false;

                    if (!speedDecayed) {
                        speedDecay += Engine.DeltaTime;
                        if (speedDecay > 1) {
                            speedDecay = 1;
                            speedDecayed = true;
                        }
                    }
                } else {
                    // Pinned: the player's position is set so that their centre, 7 px off their
                    // position, lines up with the whirlpool.
                    playerCenter = Position + Vector2.UnitY * offset;
                    player.Position = playerCenter;
                    player.Speed = Vector2.Zero;
                }
                drawn = true;
            } else
                drawn = false;
        }
        public override void Update() {
            base.Update();
            for (int i = 0; i < 2; i++)
                spiral[i].Rotation += 4f * Engine.DeltaTime;
            if (!drawn) {
                speedDecay = 0;
                snapped = false;
                speedDecayed = false;
            }
            drawn = false;
            for (int i = 0; i < waves.Count; i++) {
                // Rings shrink at 20 px/s and wrap back to waveRadius when they pass zero.
                waves[i] -= Engine.DeltaTime * 20;
                if (waves[i] < 0)
                    waves[i] += waveRadius;
            }
        }
        public override void Render() {
            foreach(var w in waves)
                Draw.Circle(Position, w, darkBlue * (1 - w / waveRadius) * 0.33f, 2, 7);
            for (int i = 0; i < 2; i++) {
                spiral[i].DrawOutline();
            }
            base.Render();
        }
    }
}

namespace Celeste.Mod.TorsaNix.Entities.Utils {
    [TrackedAs(typeof(Booster))]
    class Boostar : Booster {
        public Boostar(Vector2 Position, string Sprites, string Outline, Color ParticleColor, int Order, bool Delayed, BoostarTrack Track) : base(Position, false) {
            // Drops the base booster sprite and builds a new one from the given path, with frames
            // picked by index.
            Remove(Get<Sprite>());
            sprite = new Sprite(GFX.Game, Sprites) { Visible = true };
            sprite.CenterOrigin();
            sprite.Justify = new Vector2(.5f, .5f);
            sprite.AddLoop("loop", "booster", .1f, 0, 1, 2, 3, 4);
            sprite.AddLoop("inside", "booster", .1f, 5, 6, 7, 8);
            sprite.AddLoop("spin", "booster", .06f, 18, 19, 20, 21, 22, 23, 24, 25);
            sprite.Add("pop", "booster", .08f, 9, 10, 11, 12, 13, 14, 15, 16, 17);
            sprite.Play("loop");
            Add(sprite);
            particleColor = ParticleColor;
            track = Track;
            order = Order;
            delayed = Delayed;
            outlineSprite = Outline;
            // The offset from the track is kept separately. Added adds the track position once,
            // and modUpdate recomputes the absolute position every frame.
            relativePosition = Position;
        }
        public override void Added(Scene scene) {
            base.Added(scene);
            var olSprite = new Image(GFX.Game[outlineSprite]);
            olSprite.CenterOrigin();
            olSprite.Color = Color.White * .75f;
            outline = new Entity(this.Position) { Depth = 8999, Visible = false };
            outline.Add(olSprite);
            outline.Add(new MirrorReflection());
            scene.Add(outline);
            // Boosters after the first start hidden, with only the outline showing and a respawn
            // timer pending.
            if (order > 0) {
                sprite.Visible = false;
                outline.Visible = true;
                respawnTimer = delayed ? 1.15f : .01f;
            }
            Position += track.Position;
            outline.Position += track.Position;
        }

        /// <summary>
        /// Every hook checks whether self is a Boostar and otherwise calls the original, so plain
        /// boosters behave as in vanilla.
        /// </summary>
        public static void Load() {
            On.Celeste.Booster.AppearParticles += modAppearParticles;
            On.Celeste.Booster.BoostRoutine += modBoostRoutine;
            On.Celeste.Booster.Respawn += modRespawn;
            On.Celeste.Booster.PlayerReleased += modPlayerReleased;
            On.Celeste.Booster.OnPlayer += modOnPlayer;
            On.Celeste.Booster.Update += modUpdate;
        }

        public static void Unload() {
            On.Celeste.Booster.AppearParticles -= modAppearParticles;
            On.Celeste.Booster.BoostRoutine -= modBoostRoutine;
            On.Celeste.Booster.Respawn -= modRespawn;
            On.Celeste.Booster.PlayerReleased -= modPlayerReleased;
            On.Celeste.Booster.OnPlayer -= modOnPlayer;
            On.Celeste.Booster.Update -= modUpdate;
        }
        private Color particleColor;
        private BoostarTrack track;
        private static void modAppearParticles(On.Celeste.Booster.orig_AppearParticles orig, Booster self) {
            if (self is Boostar boostar) {
                ParticleSystem particlesBG = boostar.SceneAs<Level>().ParticlesBG;
                // Twelve appear particles every 30 degrees in the booster's own colour.
                // 0.017453292 converts degrees to radians.
                for (int i = 0; i < 360; i += 30) {
                    particlesBG.Emit(Booster.P_Appear, 1, boostar.Center, Vector2.One * 2f, boostar.particleColor, i * 0.017453292f);
                }
            } else
                orig(self);
        }

        private static System.Collections.IEnumerator modBoostRoutine(On.Celeste.Booster.orig_BoostRoutine orig, Booster self, Player player, Vector2 dir) {
            if (self is Boostar boostar) {
                // Using the current booster advances the track.
                if (boostar.track.currentBoostar == boostar.order)
                    boostar.track.Advance();
                float particleAngle = Calc.Angle(-dir);
                while (player.StateMachine.State == Player.StDash && boostar.BoostingPlayer) {
                    // While the player dashes out of this booster, the sprite and looping sound
                    // follow the player, and coloured trail particles are emitted every 0.02 s.
                    boostar.sprite.RenderPosition = player.Center + playerOffset;
                    boostar.loopingSfx.Position = boostar.sprite.Position;
                    if (boostar.Scene.OnInterval(0.02f))
                        (boostar.Scene as Level).ParticlesBG.Emit(boostar.particleType, 2, player.Center - dir * 3.0f + new Vector2(0f, -2f), new Vector2(3f, 3f), boostar.particleColor, particleAngle);
                    yield return null;
                }
                boostar.PlayerReleased();
                if (player.StateMachine.State == Player.StBoost)
                    boostar.sprite.Visible = false;
                while (boostar.SceneAs<Level>().Transitioning)
                    yield return null;
                boostar.Tag = 0;
            } else
                yield return new SwapImmediately(orig(self, player, dir));
        }
        private string outlineSprite;
        private Vector2 relativePosition;
        int order;
        bool delayed;
        private static void modPlayerReleased(On.Celeste.Booster.orig_PlayerReleased orig, Booster self) {
            orig(self);
            if (self is Boostar boostar)
                boostar.respawnTimer = boostar.respawnTimer = boostar.delayed ? 1.15f : .01f;
        }

        private static void modOnPlayer(On.Celeste.Booster.orig_OnPlayer orig, Booster self, Player player) {
            if (self is Boostar boostar) {
                // The player is only taken when the respawn and cooldown timers have run out, this
                // booster is not already boosting, and it is the track's current one.
                if (boostar.respawnTimer <= 0f && boostar.cannotUseTimer <= 0f && !boostar.BoostingPlayer && boostar.track.currentBoostar == boostar.order) {
                    boostar.cannotUseTimer = .45f;
                    player.Boost(boostar);
                    Audio.Play("event:/game/04_cliffside/greenbooster_enter", boostar.Position);
                    boostar.wiggler.Start();
                    boostar.sprite.Play("inside");
                    boostar.sprite.FlipX = (int) player.Facing == -1;
                }
            } else
                orig(self, player);
        }

        private static void modRespawn(On.Celeste.Booster.orig_Respawn orig, Booster self) {
            if (self is Boostar boostar) {
                // Only the current booster actually respawns. Any other booster sets a 0.01 s
                // timer and tries again.
                if (boostar.track.currentBoostar == boostar.order) {
                    boostar.track.InAdvance();
                    orig(self);
                } else {
                    boostar.respawnTimer = .01f;
                }
            } else
                orig(self);
        }

        private static void modUpdate(On.Celeste.Booster.orig_Update orig, Booster self) {
            if (self is Boostar boostar) {
                // Adds DeltaTime back to respawnTimer, offsetting its per-frame countdown, so a
                // booster that is not current keeps waiting.
                if (boostar.track.currentBoostar != boostar.order && boostar.cannotUseTimer <= 0)
                    boostar.respawnTimer += Engine.DeltaTime;
                // Booster and outline are placed from the track position every frame.
                boostar.outline.Position = boostar.Position = boostar.track.Position + boostar.relativePosition;
            }
            orig(self);
        }
    }

    [Tracked(false)]
    class CrumbleSoundPlayer : Entity {
        float breakDelayTimer = 0;
        float spawnDelayTimer = 0;
        public float Delay;

        public bool PlayBreak = false;
        public float BreakDistance = float.MaxValue;
        public bool PlaySpawn = false;
        public float SpawnDistance = float.MaxValue;

        public CrumbleSoundPlayer(float delay) {
            Delay = delay;
        }
        public override void Update() {
            base.Update();
            // Sounds need a Level with a player. Without one, both timers keep counting down.
            if (((breakDelayTimer <= 0 && PlayBreak) || (spawnDelayTimer <= 0 && PlaySpawn)) && SceneAs<Level>() is Level level && level.Tracker.GetEntity<Player>() is Player player) {
                if (breakDelayTimer <= 0 && PlayBreak) {
                    // The sound is placed BreakDistance below the player. The distance is then
                    // reset to float.MaxValue, and the timer restarts at Delay.
                    Audio.Play("event:/game/05_mirror_temple/button_depress", player.Position + new Vector2(0f, BreakDistance));
                    PlayBreak = false;
                    BreakDistance = float.MaxValue;
                    breakDelayTimer = Delay;
                } else
                    breakDelayTimer -= Engine.DeltaTime;

                if (spawnDelayTimer <= 0 && PlaySpawn) {
                    Audio.Play("event:/game/general/platform_return", player.Position + new Vector2(0, SpawnDistance));
                    PlaySpawn = false;
                    SpawnDistance = float.MaxValue;
                    spawnDelayTimer = Delay;
                } else
                    spawnDelayTimer -= Engine.DeltaTime;

            } else {
                spawnDelayTimer -= Engine.DeltaTime;
                breakDelayTimer -= Engine.DeltaTime;
            }
        }
    }
}
