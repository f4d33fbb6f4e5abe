/*
 * Swings a decal's rotation around a base by the sine value times Angle, while the flag is empty
 * or set.
 */
using Monocle;

namespace Celeste.Mod.TorsaNix.Registry.Components {
	class Pendulum:Component {
		public float Angle;
		public string UpdateFlag;
		public SineWave PendulumSine;
		public float OrigRotation;
		public float? RotationDelta; public Pendulum(SineWave sine, float angle, string updateFlag, float origRotation) : base(active: true, visible: true) {
			Angle = angle;
			UpdateFlag = updateFlag;
			PendulumSine = sine;
			OrigRotation = origRotation;
		}

		public override void Update() {
			if (UpdateFlag == "" || (SceneAs<Level>().Session.GetFlag(UpdateFlag))) {
				Decal d = (Decal)Entity;
				// Rebuilds the base by removing the last swing, so rotation changed elsewhere is
				// kept. RotationDelta is null before the first step. Angle 0.5 and sine 1 give
				// base + 0.5 rad.
				OrigRotation = RotationDelta != null ? d.Rotation - (float)RotationDelta : OrigRotation;
				PendulumSine.Update();
				RotationDelta = PendulumSine.Value * Angle;

				d.Rotation = OrigRotation + (float)RotationDelta;
			}
			base.Update();
		}

	}
}
