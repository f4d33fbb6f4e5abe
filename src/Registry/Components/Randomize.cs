/*
 * Each time the decal's animation reaches a new frame, jumps ahead a random number of frames.
 */
using System;
using Monocle;

namespace Celeste.Mod.TorsaNix.Registry.Components {
	internal class Randomize:Component {
		
		private int prevFrame = 0;
		private int currentFrame = 0;
		public Randomize() : base(active: true, visible: true) {
		}

		public override void Update() {
			Decal d = (Decal)Entity;
			if (prevFrame != (int)d.frame) {
				// Adds 0 to Count-2 frames and wraps. With 4 frames and frame 1, it lands on 1, 2
				// or 3.
				d.frame = (d.frame + Calc.Random.Next(d.textures.Count - 1)) % d.textures.Count;
				prevFrame = (int)d.frame;
			}
			base.Update();
		}


	}
}
