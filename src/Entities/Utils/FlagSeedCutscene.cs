/*
 * Runs the collection cutscene for a FlagSeedMain once all of its seeds are gathered. Each seed is
 * told it was collected and then spins around the main's position for four seconds. The seeds then
 * merge into that position over 0.6 seconds and are removed, and the main's collect flag is set.
 * The cutscene removes itself half a second later. The coroutine only starts when the entity is
 * added to a Level.
 */
using FMOD.Studio;
using Microsoft.Xna.Framework;
using Monocle;
using System;
using System.Collections;

namespace Celeste.Mod.TorsaNix.Entities.Utils;

internal class FlagSeedCutscene : Entity
{
    private FlagSeedMain main;
    private EventInstance snapshot;
    private EventInstance sfx;
    
    public FlagSeedCutscene(FlagSeedMain main)
    {
        this.main = main;
    }

    public override void Added(Scene scene)
    {
        base.Added(scene);
        if (scene is Level level) Add(new Coroutine(Sequence(level)));
    }

    private IEnumerator Sequence(Level level)
    {
        Player player = Scene.Tracker.GetEntity<Player>();

        foreach (FlagSeed seed in main.Seeds) {
            seed.OnAllCollected();
        }

        // The seeds are spread evenly around a full turn, starting straight up at PI/2 and
        // stepping clockwise; with 4 seeds the step is PI/2, so the angles are PI/2, 0, -PI/2 and
        // -PI.
        float angleStep = MathF.Tau / main.Seeds.Count;
        float angle = MathF.PI / 2f;

        // The centroid of the seed positions is passed to every seed as the point its spin starts
        // from.
        Vector2 avg = Vector2.Zero;
        foreach (FlagSeed seed in main.Seeds) avg += seed.Position;
        avg /= main.Seeds.Count;

        foreach (FlagSeed seed in main.Seeds) {
            seed.StartSpinAnimation(avg, main.Position, angle, 4f);
            angle -= angleStep;
        }

        Vector2 cameraTarget = main.Position - new Vector2(320f, 180f) / 2;

        yield return 4f;

        Input.Rumble(RumbleStrength.Light, RumbleLength.Long);
        Audio.Play("event:/game/general/seed_complete_berry", main.Position);

        foreach (FlagSeed seed in main.Seeds)
            seed.StartCombineAnimation(main.Position, 0.6f);

        yield return 0.6f;

        Input.Rumble(RumbleStrength.Medium, RumbleLength.Medium);

        foreach (FlagSeed seed in main.Seeds)
            seed.RemoveSelf();

        // The flag is set only after the seeds are gone, so anything waiting on it sees the
        // finished merge.
        level.Session.SetFlag(main.collectFlag, true);
        yield return 0.5f;

        RemoveSelf();
    }
}
