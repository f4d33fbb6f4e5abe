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

	}
}
