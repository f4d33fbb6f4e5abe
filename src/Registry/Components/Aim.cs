/*
 * Points a decal at a target each update while Flag is empty or set. The target is the tracked
 * TheoCrystal's center when Theo is on. Otherwise it is an AimTarget chosen by TargetTag, or else
 * the player's center. With Input, it is instead a point one unit from the decal in the player's
 * eight-way aim. Flip mode mirrors scale toward the target's side; otherwise Rotation becomes
 * OrigRotation plus a smoothed RotationDelta.
 */
using Microsoft.Xna.Framework;
using Monocle;
using Celeste.Mod.TorsaNix.Entities;
using FMOD;

namespace Celeste.Mod.TorsaNix.Registry.Components;

class Aim : Component
{
	public bool Theo;
	public string Flag;
	public bool FlipX;
	public bool FlipY;
	public string TargetTag;
	public bool Input;
	public float Lerp;
	public float OrigRotation;
	public Vector2 OrigScale;
	/// <summary>
	/// Null until the first rotating update, which snaps straight to the target angle.
	/// </summary>
	public float? RotationDelta;
	public Vector2 TargetPosition;

	public Aim(bool theo, string flag, bool flipX, bool flipY, bool input, string targetTag, float lerp, float origRotation, Vector2 origScale) : base(true, true)
	{
		Theo = theo;
		Flag = flag;
		FlipX = flipX;
		FlipY = flipY;
		TargetTag = targetTag;
		Input = input;
		Lerp = lerp;
		OrigRotation = origRotation;
		OrigScale = origScale;
	}

	public override void Update()
	{
		if(Flag == "" || SceneAs<Level>().Session.GetFlag(Flag))
		{
			Decal decal = (Decal)Entity;

			if(Theo)
			{
				TheoCrystal entity;

				if((entity = Scene.Tracker.GetEntity<TheoCrystal>()) != null)
					TargetPosition = entity.Center;
			}
			else
			{
				if(TargetTag != "")
				{
					// Starts from the first tracked AimTarget, so if no tag matches, that one is
					// aimed at.
					AimTarget aimTarget = decal.SceneAs<Level>().Tracker.GetEntity<AimTarget>();

					foreach(AimTarget target in decal.SceneAs<Level>().Tracker.GetEntities<AimTarget>())
					{
						if(target.targetTag == TargetTag)
							aimTarget = target;
					}

					if(aimTarget != null)
						TargetPosition = aimTarget.Center;
				}
				else
				{
					Player player;

					if((player = Scene.Tracker.GetEntity<Player>()) != null)
					{
						if(Input)
							TargetPosition = decal.Position + Calc.EightWayNormal(player.lastAim);
						else
							TargetPosition = player.Center;
					}
				}
			}

			if(FlipX || FlipY)
			{
				decal.scale.X = OrigScale.X * ((FlipX && TargetPosition.X < Entity.Position.X) ? -1 : 1);
				decal.scale.Y = OrigScale.Y * ((FlipY && TargetPosition.Y < Entity.Position.Y) ? -1 : 1);
			}
			else
			{
				if(RotationDelta is float prevRotation)
				{
					// Subtracting last frame's delta keeps any rotation set elsewhere as the new
					// base.
					OrigRotation = decal.Rotation - RotationDelta ?? 0;

					// With Lerp 0.5, a previous delta of 0 and a target angle of 1 rad give a new
					// delta of 0.5.
					RotationDelta = Calc.AngleLerp(prevRotation, Calc.Angle(Calc.SafeNormalize(TargetPosition - Entity.Position)), Lerp);
				}
				else
				{
					RotationDelta = Calc.Angle(Calc.SafeNormalize(TargetPosition - Entity.Position));
				}

				decal.Rotation = OrigRotation + RotationDelta ?? 0;
			}
		}

		base.Update();
	}
}
