using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.TorsaNix.Registry.Components {
	  class Rotate:Component {
		public float RotationSpeed;
		public float AddX;
		public float AddY;
		public float AddWind;
		public float Delay;
		public string Flag;
		public float OrigRotation;
		public Vector2 OrigPosition;
		public float? RotationDelta;
		public float? PositionDelta;
		public float Timer;

		public Rotate(float speed, float addX, float addY, float addWind, float delay, string flag, float origRotation, Vector2 origPosition) : base(active: true, visible: true) {
			RotationSpeed = speed;
			// Settings are rescaled once here: X and Y by 1/33, wind by 1/100. For example, addX
			// 66 gives 2.
			AddX = addX / 33;
			AddY = addY / 33;
			AddWind = addWind / 100;
			// Timer starts full, so the first delay has already elapsed.
			Timer = Delay = delay;
			Flag = flag;
			OrigRotation = origRotation;
			OrigPosition = origPosition;
		}

		public override void Update() {
			if (Flag == "" || SceneAs<Level>().Session.GetFlag(Flag)) {
				Decal d = (Decal)Entity;
				// Radians a second: the own speed plus the level's horizontal wind and the player's
				// speed, times their rescaled factors. Moving right turns it clockwise.
				float speed = RotationSpeed + AddWind * SceneAs<Level>().Wind.X;
				if (Scene.Tracker.GetEntity<Player>() is Player player)
					speed += AddX * player.Speed.X + AddY * player.Speed.Y;

				// Turns in steps, one each Delay seconds, by the time gone since the last step. With
				// no delay that is every frame. The timer only runs while the flag allows.
				Timer += Engine.DeltaTime;
				if (Timer >= Delay) {
					// Rebuilds the base rotation by removing the turn made so far, so rotation changed
					// elsewhere (another component on the same decal) is kept.
					OrigRotation = RotationDelta != null ? d.Rotation - (float)RotationDelta : OrigRotation;
					RotationDelta = (RotationDelta ?? 0f) + speed * Timer;
					d.Rotation = OrigRotation + (float)RotationDelta;
					Timer = 0f;
				}
			}
			base.Update();
		}
	}
}
