// Stand-in for the game's small components: talk zones, ledge blockers, lights, reflections, sounds, post-update hooks (written for this project from the mod's callers).
using System;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste {
    // Talk pressed while the player (in the normal state) overlaps Bounds, relative to the entity, calls OnTalk.
    [Tracked]
    public class TalkComponent : Component {
        public Rectangle Bounds;
        public Vector2 DrawAt;
        public Action<Player> OnTalk;
        public bool Enabled = true;

        public TalkComponent(Rectangle bounds, Vector2 drawAt, Action<Player> onTalk) : base(true, true) {
            Bounds = bounds; DrawAt = drawAt; OnTalk = onTalk;
        }

        public override void Update() {
            if (!Enabled || !Input.Talk.Pressed || Scene == null) return;
            var area = new Rectangle((int)Entity.X + Bounds.X, (int)Entity.Y + Bounds.Y, Bounds.Width, Bounds.Height);
            Player player = Scene.Tracker.GetEntity<Player>();
            if (player == null || player.Dead || player.StateMachine.State != Player.StNormal || !player.CollideRect(area)) return;
            Input.Talk.ConsumePress();
            OnTalk?.Invoke(player);
        }
    }

    // The player's climb hop asks every LedgeBlocker whether it blocks the hop.
    [Tracked]
    public class LedgeBlocker : Component {
        public bool Blocking = true;
        public Func<Player, bool> BlockChecker;

        public LedgeBlocker(Func<Player, bool> blockChecker = null) : base(false, false) { BlockChecker = blockChecker; }

        public bool HopBlockCheck(Player player) => On.Celeste.LedgeBlocker.HopBlockCheckHooks.Chain((s, p) => s.orig_HopBlockCheck(p))(this, player);

        // Blocks when the entity stands 8 px ahead of the player and 2 px up; BlockChecker has the last word.
        public bool orig_HopBlockCheck(Player player) {
            if (!Blocking || !player.CollideCheck(Entity, player.Position + Vector2.UnitX * (int)player.Facing * 8f - Vector2.UnitY * 2f)) return false;
            return BlockChecker == null || BlockChecker(player);
        }
    }

    public class BloomPoint : Component {
        public Vector2 Position;
        public float Alpha, Radius;
        public BloomPoint(float alpha, float radius) : base(false, true) { Alpha = alpha; Radius = radius; }
    }

    public class VertexLight : Component {
        public Vector2 position;
        public Color Color;
        public float Alpha, startRadius, endRadius;
        public VertexLight(Color color, float alpha, int startFade, int endFade) : this(Vector2.Zero, color, alpha, startFade, endFade) { }
        public VertexLight(Vector2 position, Color color, float alpha, int startFade, int endFade) : base(false, true) {
            this.position = position; Color = color; Alpha = alpha; startRadius = startFade; endRadius = endFade;
        }
    }

    public class LightOcclude : Component {
        public Rectangle? bounds;
        public float Alpha;
        public LightOcclude(Rectangle bounds, float alpha = 1f) : base(false, false) { this.bounds = bounds; Alpha = alpha; }
    }

    public class MirrorReflection : Component {
        public MirrorReflection() : base(false, false) { }
    }

    // A positioned sound handle: Play names the event, Stop ends it. Nothing is heard.
    public class SoundSource : Component {
        public string EventName;
        public Vector2 Position;
        public bool Playing;
        public SoundSource() : base(true, false) { }
        public SoundSource Play(string path) { EventName = path; Playing = true; return this; }
        public SoundSource Stop() { Playing = false; return this; }
    }

    // Runs OnPostUpdate each frame the entity updates.
    public class PostUpdateHook : Component {
        public Action OnPostUpdate;
        public PostUpdateHook(Action onPostUpdate) : base(true, false) { OnPostUpdate = onPostUpdate; }
        public override void Update() => OnPostUpdate?.Invoke();
    }
}
