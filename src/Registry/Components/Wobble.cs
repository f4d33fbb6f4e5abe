/*
 * Pulses a decal's scale around OrigScale by the sine value times Scale on each axis, while the
 * flag is empty or set.
 */
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.TorsaNix.Registry.Components {
	internal class Wobble:Component {

		public Vector2 Scale;
		public string UpdateFlag;
		public SineWave WobbleSine;
		public Vector2 OrigScale;
		public Wobble(SineWave sine, Vector2 scale, string updateFlag, Vector2 origScale) : base(active: true, visible: true) {
			Scale = scale;
			UpdateFlag = updateFlag;
			WobbleSine = sine;
			OrigScale = origScale;
		}

		public override void Update() {
			if (UpdateFlag == "" || (SceneAs<Level>().Session.GetFlag(UpdateFlag))) {
				Decal d = (Decal)Entity;
				WobbleSine.Update();
				// OrigScale (1, 1), Scale (0.2, 0) and sine 1 give (1.2, 1), and sine -1 gives
				// (0.8, 1).
				d.Scale = OrigScale + new Vector2(WobbleSine.Value * Scale.X, WobbleSine.Value * Scale.Y);
			}

			base.Update();
		}

	}
}
