/*
 * Draws a decal's current frame moved along the decal's own rotation. The offset is Amount in that
 * direction, scaled by Width on X and Height on Y, and Locked draws the frame unrotated.
 */
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.TorsaNix.Registry.Components {
	internal class MoveImage:Component {

		public float Amount;

		public bool Locked;

		public float Width;

		public float Height;

		public Vector2 PositionDelta;
		public MoveImage(float amount, bool locked, float width, float height) : base(active: true, visible: true) {
			Amount = amount;
			Locked = locked;
			Width = width;
			Height = height;
		}

		public override void Render() {
			Decal d = (Decal)Entity;
			// At rotation 0, with Amount 2 and Width 8, the offset is (16, 0).
			PositionDelta = Calc.AngleToVector(d.Rotation, Amount);
			PositionDelta.X *= Width;
			PositionDelta.Y *= Height;
			Vector2 pos = d.Position + PositionDelta;

			d.textures[(int)d.frame].DrawCentered(pos, d.Color, d.scale, Locked ? 0f : d.Rotation);
		}
	}
}
