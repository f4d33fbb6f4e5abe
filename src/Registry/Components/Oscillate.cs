/*
 * Turns a decal like a card on a vertical axis by driving its horizontal scale from a sine wave,
 * while the flag is empty or set.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.TorsaNix.Registry.Components {
	class Oscillate:Component {
		public string BackPath;
		public string UpdateFlag;
		public bool NoFlip;
		public float MinWidth;
		public SineWave OscillateSine;
		public float OrigScale;
		public List<MTexture> FrontTexture;
		public List<MTexture> BackTexture;

		public Oscillate(SineWave sine, string updateFlag, string backPath, bool noFlip, float origScale, List<MTexture> frontTexture, float minWidth) : base(active: true, visible: true) {
			BackPath = backPath;
			UpdateFlag = updateFlag;
			NoFlip = noFlip;
			MinWidth = minWidth;
			OrigScale = origScale;
			OscillateSine = sine;
			if (backPath != "") {
				FrontTexture = frontTexture;
				BackTexture = GFX.Game.GetAtlasSubtextures(backPath);
			}
		}

		public override void Update() {
			if (UpdateFlag == "" || (SceneAs<Level>().Session.GetFlag(UpdateFlag))) {
				Decal d = (Decal)Entity;

				OscillateSine.Update();

				// OrigScale 1 and sine -0.5 give -0.5, a mirrored frame. With NoFlip or a back
				// path, the next step keeps OrigScale's sign and gives 0.5.
				d.scale.X = OrigScale * OscillateSine.Value;

				if (BackPath != "" || NoFlip) {
					d.scale.X = Math.Abs(d.scale.X) * Math.Sign(OrigScale);
				}


				// Keeps the width at least MinWidth. A zero scale becomes -MinWidth, since its
				// sign isn't 1.
				if (Math.Abs(d.Scale.X) < MinWidth) {
					d.scale.X = MinWidth * (Math.Sign(d.scale.X) == 1 ? 1 : -1);
				}


				if (BackTexture != null) {
					 
					// Front frames show while the sine is positive, and back frames show at zero
					// or below.
					d.textures = Math.Sign(OscillateSine.Value) > 0 ? FrontTexture : BackTexture;
				}
			}
			base.Update();
		}

	}
}
