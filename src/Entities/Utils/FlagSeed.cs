using Microsoft.Xna.Framework;
using Monocle;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Celeste.Mod.TorsaNix.Entities.Utils;

/// <summary>
/// One seed of a FlagSeedMain. Touching it collects it, and it then trails the player in a chain
/// behind the seeds collected before it. If the player dies before the main's cutscene has
/// started, it goes back to where it was placed.
/// </summary>
[Tracked]
public class FlagSeed : Entity
{
    public bool collected = false;
    /// <summary>
    /// Set once the cutscene has taken the seed over; from then on it neither follows nor resets.
    /// </summary>
    public bool finished = false;

    private Vector2 home;
    private Entity leader;
    private Image image;
    private Coroutine animation;

    public static void Load()
    {
        Everest.Events.Player.OnDie += onDie;
    }

    public static void Unload()
    {
        Everest.Events.Player.OnDie -= onDie;
    }

    public FlagSeed(Vector2 position) : base(position)
    {
        home = position;
        Depth = -100;
        Collider = new Hitbox(12f, 12f, -6f, -6f);
        Add(image = new Image(GFX.Game["objects/Quanoren/TorsaNix/FlagSeed/seed"]));
        image.CenterOrigin();
        Add(animation = new Coroutine(false));
    }

    public override void Update()
    {
        if (!collected && CollideFirst<Player>() is Player player && !player.Dead)
        {
            // Joins the end of the chain: the player, or the last seed that already follows.
            Entity last = player;
            FlagSeed next;
            while ((next = followers().Find(s => s.leader == last)) != null) last = next;
            leader = last;
            collected = true;
        }

        if (leader != null)
        {
            // Keeps 10 px behind its leader (the player's centre, or the seed ahead), closing a
            // fifth of the gap each frame.
            Vector2 leaderPos = leader is Player p ? p.Center : leader.Position;
            Vector2 target = leaderPos + Calc.SafeNormalize(Position - leaderPos) * 10f;
            Position = Vector2.Lerp(Position, target, 0.2f);
        }

        base.Update();
    }

    public void OnAllCollected()
    {
        // Seeds of another main that trail this one move up to this seed's leader.
        foreach (FlagSeed seed in followers())
            if (seed.leader == this) seed.leader = leader;
        leader = null;
        finished = true;
        Collidable = false;
    }

    /// <summary>
    /// Over time seconds the seeds close in on a ring of 16 px around a centre that moves from
    /// averagePos to centerPos, while the ring turns twice, gathering speed. Each seed sits on
    /// the ring at angleOffset from the ring's start.
    /// </summary>
    public void StartSpinAnimation(Vector2 averagePos, Vector2 centerPos, float angleOffset, float time)
    {
        animation.Replace(spin(averagePos, centerPos, angleOffset, time));
    }

    /// <summary>
    /// Over time seconds the seed moves from where it is onto centerPos, speeding up.
    /// </summary>
    public void StartCombineAnimation(Vector2 centerPos, float time)
    {
        animation.Replace(combine(centerPos, time));
    }

    private IEnumerator spin(Vector2 averagePos, Vector2 centerPos, float angleOffset, float time)
    {
        Vector2 from = Position;
        for (float t = 0f; t < 1f; t += Engine.DeltaTime / time)
        {
            Position = Vector2.Lerp(from, ringPosition(averagePos, centerPos, angleOffset, t), Ease.CubeOut(Math.Min(t * 4f, 1f)));
            yield return null;
        }
        Position = ringPosition(averagePos, centerPos, angleOffset, 1f);
    }

    private static Vector2 ringPosition(Vector2 averagePos, Vector2 centerPos, float angleOffset, float t)
    {
        Vector2 center = Vector2.Lerp(averagePos, centerPos, Ease.SineInOut(t));
        return center + Calc.AngleToVector(angleOffset + Ease.SineIn(t) * MathF.Tau * 2f, 16f);
    }

    private IEnumerator combine(Vector2 centerPos, float time)
    {
        Vector2 from = Position;
        for (float t = 0f; t < 1f; t += Engine.DeltaTime / time)
        {
            Position = Vector2.Lerp(from, centerPos, Ease.CubeIn(t));
            yield return null;
        }
        Position = centerPos;
    }

    private void returnHome()
    {
        collected = false;
        leader = null;
        Position = home;
    }

    private List<FlagSeed> followers()
    {
        return Scene.Tracker.GetEntities<FlagSeed>().ConvertAll(e => (FlagSeed)e).FindAll(s => s.leader != null);
    }

    /// <summary>
    /// Every seed that was collected but not yet taken over by a cutscene goes back home.
    /// </summary>
    private static void onDie(Player player)
    {
        if (player.Scene == null) return;
        foreach (FlagSeed seed in player.Scene.Tracker.GetEntities<FlagSeed>())
            if (seed.collected && !seed.finished) seed.returnHome();
    }
}
