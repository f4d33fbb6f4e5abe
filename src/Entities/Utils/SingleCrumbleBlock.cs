/*
 * An 8x8 solid crumble tile. It begins breaking when a player stands on it or climbs it, or when a
 * crumbling neighbor spreads to it. It shakes for one second and falls away, and then either
 * removes itself (oneUse) or respawns after respawnDelay once nothing overlaps it. Awake links
 * each tile to its orthogonal neighbors and shares one CrumbleSoundPlayer among the tiles with the
 * same spreadDelay. The Sequence coroutine drives the state, while the fall and outlineFader
 * coroutines are restarted with Replace to play the out, in and outline animations.
 */
using Microsoft.Xna.Framework;
using Monocle;
using System.Collections;
using System.Collections.Generic;

namespace Celeste.Mod.TorsaNix.Entities.Utils;

[Monocle.Tracked(inherited: false)]
public class SingleCrumbleBlock : Solid
{
    private bool oneUse;
    private bool triggered = false;
    private bool spread = false;
    private float respawnDelay;
    private float spreadDelay;

    private string blockTexture;
    private string outlineTexture;
    private Image block;
    private Image outline;
    private Coroutine fall;

    private Shaker shaker;

    private Coroutine outlineFader;

    private int variation;

    private CrumbleSoundPlayer soundPlayer;

    /// <summary>
    /// Filled in Awake with tiles exactly 8 pixels away horizontally or vertically; diagonal tiles
    /// are sqrt(128) away and are left out.
    /// </summary>
    private List<SingleCrumbleBlock> neighbors = new List<SingleCrumbleBlock>();

    public SingleCrumbleBlock(Vector2 position, bool oneUse, float respawnDelay, float spreadDelay, string blockTexture, string outlineTexture) : base(position, 8, 8, safe: false)
    {
        Depth = -8500;
        this.oneUse = oneUse;
        this.respawnDelay = respawnDelay;
        this.spreadDelay = spreadDelay;

        this.blockTexture = blockTexture;
        this.outlineTexture = outlineTexture;
    }

    private IEnumerator Sequence()
    {
        while (true)
        {

            // Standing on top starts the crumble. Climbing only starts it when the tile is not
            // already triggered, and a tile that a neighbor triggered goes ahead with no player at
            // all.
            if (GetPlayerOnTop() != null)
            {
                Input.Rumble(RumbleStrength.Medium, RumbleLength.Medium);
            }
            else if (!triggered)
            {
                if (GetPlayerClimbing() != null)
                {
                    Input.Rumble(RumbleStrength.Medium, RumbleLength.Medium);
                }
                else
                {
                    yield return null;
                    continue;
                }
            }

            if (!triggered)
            {
                // The disintegrate sound plays only when no neighbor is already crumbling and
                // solid, so a spreading chain does not replay it for each tile.
                bool noNeighborCrumbling = true;
                foreach (SingleCrumbleBlock neighbor in neighbors) if (neighbor.triggered && neighbor.Collidable) noNeighborCrumbling = false;
                if (noNeighborCrumbling) Audio.Play("event:/game/general/platform_disintegrate", Center);
                
                triggered = true;
            }
            
            shaker.ShakeFor(1f, false);

            // The one-second shake shows the cracked column (x = 8) of this tile's variation row.
            float time = 1f;
            while (time > 0f)
            {
                block.Texture = GFX.Game["objects/signalCrumbleBlock/" + blockTexture].GetSubtexture(8, variation * 8, 8, 8);
                yield return null;
                time -= Engine.DeltaTime;

                // 1 - time is the elapsed time; with a spreadDelay of 0.3, the neighbors are
                // triggered on the first frame after 0.3 seconds, and only once per crumble.
                if (1 - time > spreadDelay && !spread)
                {
                    foreach (SingleCrumbleBlock neighbor in neighbors) neighbor.triggered = true;
                    spread = true;

                    soundPlayer.PlayBreak = true;
                    // Every breaking tile that shares the player lowers BreakDistance to its own
                    // distance to the player, so the shared player ends up with the nearest one.
                    if (SceneAs<Level>() is Level level && level.Tracker.GetEntity<Player>() is Player player) soundPlayer.BreakDistance = float.Min(Vector2.Distance(Center, player.Position), soundPlayer.BreakDistance);
                }
            }
            
            Collidable = false;
            fall.Replace(TileOut());

            if (!oneUse)
                outlineFader.Replace(OutlineFade(1f));
            
            // After the delay, respawning waits until no actor or solid overlaps the tile, so the
            // tile does not reappear inside the player.
            yield return respawnDelay;
            while (CollideCheck<Actor>() || CollideCheck<Solid>())
            {
                yield return null;
            }

            if (!oneUse)
                outlineFader.Replace(OutlineFade(0f));

            // The flags are reset so the next pass of the loop can be triggered again.
            Collidable = true;
            triggered = false;
            spread = false;

            fall.Replace(TileIn());
        }
    }

    private IEnumerator OutlineFade(float to)
    {
        // Fading to 1 starts from 0 and fading to 0 starts from 1; the doubled time step makes
        // each fade last half a second.
        float from = 1 - to;
        float time;
        for (time = 0f; time < 1f; time += Engine.DeltaTime * 2f)
        {
            Color color = Color.White * (from + (to - from) * Ease.CubeInOut(time));
            outline.Color = color;
            yield return null;
        }
    }

    private IEnumerator TileOut()
    {
        block.Color = Color.Gray;
        // This gives a fall depth that depends on X; with block.X at 4 it is (28 % 3 + 1) * 12 =
        // 24 pixels.
        float distance = (block.X * 7 % 3 + 1) * 12;
        Vector2 from = block.Position;
        for (float time = 0f; time < 1f; time += Engine.DeltaTime / 0.4f)
        {
            yield return null;
            block.Position = from + Vector2.UnitY * Ease.CubeIn(time) * distance;
            block.Color = Color.Gray * (1f - time);
            block.Scale = Vector2.One * (1f - time * 0.5f);
        }

        block.Visible = false;

        // Removing the entity also ends the Sequence coroutine, so a oneUse tile never reaches the
        // respawn code.
        if (oneUse)
        {
            RemoveSelf();
        }
    }

    /// <summary>
    /// Signals the shared player to play the spawn sound, keeps the nearest spawn distance, and
    /// pops the intact texture back in with a bounce.
    /// </summary>
    private IEnumerator TileIn()
    {
        soundPlayer.PlaySpawn = true;
        if (SceneAs<Level>() is Level level && level.Tracker.GetEntity<Player>() is Player player) soundPlayer.SpawnDistance = float.Min(Vector2.Distance(Center, player.Position), soundPlayer.SpawnDistance);

        block.Visible = true;
        block.Color = Color.White;
        block.Texture = GFX.Game["objects/signalCrumbleBlock/" + blockTexture].GetSubtexture(0, variation * 8, 8, 8);
        // The block is put back at the tile center because TileOut moved it and the origin is
        // centered.
        block.Position = new Vector2(4, 4);
        for (float time = 0f; time < 1f; time += Engine.DeltaTime / 0.25f)
        {
            yield return null;
            // The scale starts at 1.2 because BounceOut(1) is 1, then settles to 1 over 0.25
            // seconds.
            block.Scale = Vector2.One * (1 + Ease.BounceOut(1 - time) * 0.2f);
        }

        block.Scale = Vector2.One;
    }

    public override void Added(Scene scene)
    {
        base.Added(scene);
        if (!oneUse)
        {
            outline = new Image(GFX.Game["objects/signalCrumbleBlock/" + outlineTexture]);
            outline.Color = Color.White * 0f;
            Add(outline);
            Add(outlineFader = new Coroutine(true));
            // RemoveOnComplete is false so the same coroutine component can be restarted with
            // Replace on every cycle.
            outlineFader.RemoveOnComplete = false;
        }
        // Picks a random 8-pixel row of the texture; a texture 24 pixels tall gives rows 0 to 2.
        // Column 0 is intact, and column 8 is shown while shaking.
        variation = Calc.Random.Next(0, GFX.Game["objects/signalCrumbleBlock/" + blockTexture].Height / 8);
        block = new Image(GFX.Game["objects/signalCrumbleBlock/" + blockTexture].GetSubtexture(0, variation * 8, 8, 8));
        block.Position = new Vector2(4, 4);
        block.CenterOrigin();
        Add(block);
        (fall = new Coroutine(true)).RemoveOnComplete = false;
        Add(fall);
        Add(new Coroutine(Sequence()));
        Add(shaker = new Shaker(on: false, delegate (Vector2 v)
        {
            block.Position = new Vector2(4, 4) + v;
        }));
    }

    public override void Awake(Scene scene)
    {
        base.Awake(scene);

        if (scene is Level level)
        {
            bool firstLoaded = false;
            // The first tile that reaches Awake without a sound player creates one and hands it to
            // every tracked tile with the same spreadDelay, so those tiles skip creating their
            // own.
            if (soundPlayer == null)
            {
                Scene.Add(soundPlayer = new CrumbleSoundPlayer(spreadDelay));
                firstLoaded = true;
            }
            foreach (SingleCrumbleBlock neighbor in level.Tracker.GetEntities<SingleCrumbleBlock>()) {
                // A squared distance of 64 means an offset of exactly 8 pixels along one axis.
                if ((neighbor.Position - Position).LengthSquared() == 64) neighbors.Add(neighbor);
                if (firstLoaded && neighbor.spreadDelay == spreadDelay) neighbor.soundPlayer = soundPlayer;
            }
        }
    }
}
