/*
 * Jitters a decal around its starting position while the flag is empty or set.
 */
using System;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.TorsaNix.Registry.Components {
	internal class Shake:Component {
		public float Delay;
		public Vector2 Scale;
		public string Flag;
		public Vector2 OrigPosition;
		public Vector2 PositionDelta = Vector2.Zero;
		public float Timer = 0;
		public Shake(float delay, Vector2 scale, string flag, Vector2 origPosition) : base(active: true, visible: true) {
			Delay = delay;
			Scale = scale;
			Flag = flag;
			OrigPosition = origPosition;
		}

		public override void Update() {
			if (Flag == "" || (SceneAs<Level>().Session.GetFlag(Flag))) {
				Decal d = (Decal)Entity;
				d.Position = OrigPosition - PositionDelta;
				Timer += Engine.DeltaTime;
				// Every Delay seconds, with the remainder carried over, picks a new offset: a
				// random direction with a length from 0 to 1, scaled per axis by Scale. With Scale
				// (4, 2), the offset is at most 4 px on X and 2 px on Y.
				if (Timer > Delay) {
					Timer -= Delay;
					PositionDelta = Calc.AngleToVector(Calc.NextAngle(Calc.Random), Calc.NextFloat(Calc.Random));
					PositionDelta *= Scale;
				}

				d.Position = OrigPosition + PositionDelta;
			}
			base.Update();
		}

	}
}
