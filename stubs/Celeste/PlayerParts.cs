// Stand-in for the game's player parts (written for this project from the mod's callers): sprite,
// hair, facings, player colliders, dash listeners and the dead body.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste {
    public enum Facings { Right = 1, Left = -1 }

    public enum PlayerSpriteMode { Madeline, MadelineNoBackpack, Badeline, MadelineAsBadeline, Playback }

    // Animations whose frames are the blank textures "characters/player/<name>00", "...01" ...
    public class PlayerSprite : Sprite {
        public PlayerSpriteMode Mode;
        public int HairCount = 4;
        private static readonly (string id, string path, int frames, float delay, bool loop)[] anims = {
            ("idle", "idle", 9, 0.1f, true), ("walk", "walk", 12, 0.08f, true), ("duck", "duck", 1, 0f, false),
            ("lookUp", "lookup", 8, 0.1f, false), ("dash", "dash", 4, 0.08f, false), ("climbUp", "climb", 15, 0.07f, true),
            ("jumpFast", "jumpFast", 2, 0.1f, true), ("jumpSlow", "jumpSlow", 2, 0.1f, true),
            ("fallFast", "fallFast", 2, 0.1f, true), ("fallSlow", "fallSlow", 2, 0.1f, true),
        };

        public PlayerSprite(PlayerSpriteMode mode) : base(null, "") {
            Mode = mode;
            foreach (var a in anims) {
                var frames = new MTexture[a.frames];
                for (int i = 0; i < a.frames; i++) {
                    string path = "characters/player/" + a.path + i.ToString("00");
                    frames[i] = GFX.Game?[path] ?? new MTexture(path, 8, 8);
                }
                if (a.loop) AddLoop(a.id, a.delay, frames); else Add(a.id, a.delay, null, frames);
            }
            Play("idle");
        }

        public Vector2 HairOffset => CurrentAnimationID == "duck" ? new Vector2(0f, 3f) : Vector2.Zero;
    }

    public class PlayerHair : Component {
        public PlayerSprite Sprite;
        public Color Color = Calc.HexToColor("AC3232");
        public Facings Facing = Facings.Right;
        public List<Vector2> Nodes = new();
        public PlayerHair(PlayerSprite sprite) : base(true, true) {
            Sprite = sprite;
            for (int i = 0; i < sprite.HairCount; i++) Nodes.Add(Vector2.Zero);
        }
        public override void EntityAdded(Scene scene) {
            base.EntityAdded(scene);
            for (int i = 0; i < Nodes.Count; i++) Nodes[i] = Entity.Position;
        }
        public void MoveHairBy(Vector2 amount) { for (int i = 0; i < Nodes.Count; i++) Nodes[i] += amount; }
        public override void Update() {
            if (Entity == null) return;
            Vector2 at = Entity.Position + new Vector2(-(int)Facing * 2f, -9f) + Sprite.HairOffset;
            for (int i = 0; i < Nodes.Count; i++) { Nodes[i] = Vector2.Lerp(Nodes[i], at, 0.5f); at = Nodes[i] + new Vector2(-(int)Facing * 2f, 1f); }
        }
    }

    // Checked by the player every frame (Player.orig_Update); calls onCollide when the player overlaps.
    [Tracked]
    public class PlayerCollider : Component {
        public Action<Player> OnCollide;
        public Collider Collider;
        public PlayerCollider(Action<Player> onCollide, Collider collider = null) : base(false, false) { OnCollide = onCollide; Collider = collider; }
        public bool Check(Player player) {
            Collider was = Entity.Collider;
            if (Collider != null) Entity.Collider = Collider;
            bool hit = player.CollideCheck(Entity);
            Entity.Collider = was;
            if (hit) OnCollide?.Invoke(player);
            return hit;
        }
    }

    // OnDash(direction) is called by the player when a dash starts.
    [Tracked]
    public class DashListener : Component {
        public Action<Vector2> OnDash;
        public DashListener() : base(false, false) { }
    }

    // Not added to the scene: the stand-in's death is the level's wipe and respawn.
    public class PlayerDeadBody : Entity {
        /// <summary>
        /// The player and direction are not used here; the game's dead body keeps them to play the
        /// death animation and bounce before the level reloads.
        /// </summary>
        public PlayerDeadBody(Player player, Vector2 direction) : base(player.Position) { }
    }
}
