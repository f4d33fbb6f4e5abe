/*
 * Turns a decal into flying DecalDebris. On awake, a decal with a StaticMover wraps its destroy
 * callback so debris spawns first, and with OnDisable it also wraps the disable callback. Each
 * update, a set BreakFlag spawns debris and removes the decal. Debris is blasted from
 * LaunchPosition. That is the player's or FinalBoss's center with FromPlayer or FromBadeline, else
 * the top center of the solid carrying the mover. For BreakFlag it is otherwise a random point one
 * unit from the decal's center.
 */
using Microsoft.Xna.Framework;
using Monocle;
using System.Collections;
using System;
using Celeste.Mod.TorsaNix.Registry.Entities;

namespace Celeste.Mod.TorsaNix.Registry.Components;

class DebrisSpawner : Component
{
	/// <summary>
	/// Stays at zero when no solid, player or boss supplies a position.
	/// </summary>
	public Vector2 LaunchPosition = Vector2.Zero;

	public MTexture Texture;
	public string ImpactAudio;
	public bool FromPlayer;
	public bool FromBadeline;
	public bool OnlyDebris;
	public bool OnDisable;
	public string BreakFlag;

    public DebrisSpawner(MTexture texture, string impactAudio, bool fromPlayer, bool fromBadeline, bool onlyDebris, string breakFlag, bool onDisable) : base(true, true)
    {
		Texture = texture;
		ImpactAudio = impactAudio;
		FromPlayer = fromPlayer;
		FromBadeline = fromBadeline;
		OnlyDebris = onlyDebris;
		BreakFlag = breakFlag;
		OnDisable = onDisable;
    }

	public override void EntityAwake()
    {
		Decal decal = (Decal)Entity;

		StaticMover staticMover;
        if((staticMover = Entity.Get<StaticMover>()) != null)
		{
			if(!FromPlayer && !FromBadeline)
			{
				foreach(Solid solid in decal.Scene.Tracker.GetEntities<Solid>())
				{
					if(solid.staticMovers.Contains(staticMover))
					{
						LaunchPosition = solid.TopCenter;
						break;
					}
				}
			}

			Action origDestroy = staticMover.OnDestroy;

			staticMover.OnDestroy = () => {
				SpawnDebris(decal);
				origDestroy();
			};

			if(OnDisable)
			{
				Action origDisable = staticMover.OnDisable;

				staticMover.OnDisable = () => {
					if(!Entity.Visible && !Entity.Collidable || Entity.Active)
					{
						SpawnDebris(decal);
						// The original disable runs one frame later, after the debris has been
						// added.
						Entity.Add(new Coroutine(wait()));
					}
					else
						origDisable();
				};

				IEnumerator wait()
				{
					yield return null;
					origDisable();
				}
			}
		}

        base.EntityAwake();
    }

	public void SpawnDebris(Decal decal)
	{
		if(FromPlayer)
		{
			Player player;
			// If the tracked entity is missing, the previous LaunchPosition is kept.
			if((player = Scene.Tracker.GetEntity<Player>()) != null)
				LaunchPosition = player.Center;
		}
		else if(FromBadeline)
		{
			FinalBoss finalBoss;
			if((finalBoss = Scene.Tracker.GetEntity<FinalBoss>()) != null)
				LaunchPosition = finalBoss.Center;
		}

		// Debris comes from the pool and is only added when the decal is in a Level.
		if(decal.Scene is Level)
			decal.Scene.Add(Engine.Pooler.Create<DecalDebris>().Init(decal.Position, Texture, ImpactAudio, decal.Rotation, decal.Scale, decal.Color, decal.Depth).BlastFrom(LaunchPosition));
	}

	public override void Update()
    {
        base.Update();
		Decal decal = (Decal)Entity;

		if(BreakFlag != "" && SceneAs<Level>().Session.GetFlag(BreakFlag))
		{
			LaunchPosition = decal.Center + Calc.AngleToVector(Calc.Random.NextFloat(MathF.Tau), 1f);

			if(FromPlayer)
			{
				Player player;
				if((player = Scene.Tracker.GetEntity<Player>()) != null)
					LaunchPosition = player.Center;
			}
			else if(FromBadeline)
			{
				FinalBoss finalBoss;
				if((finalBoss = Scene.Tracker.GetEntity<FinalBoss>()) != null)
					LaunchPosition = finalBoss.Center;
			}

			if(decal.Scene is Level)
				decal.Scene.Add(Engine.Pooler.Create<DecalDebris>().Init(decal.Position, Texture, ImpactAudio, decal.Rotation, decal.Scale, decal.Color, decal.Depth).BlastFrom(LaunchPosition));
			
			// Removing the decal makes the break happen only once.
			decal.RemoveSelf();
		}
    }
}
