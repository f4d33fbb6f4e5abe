/*
 * Drives a decal's animation from a session flag: it either plays while the flag is set, or steps
 * one frame, wrapping, each time the flag turns on.
 */
using Monocle;

namespace Celeste.Mod.TorsaNix.Registry.Components;

class AnimateOnFlag : Component
{
	public bool SingleFrame;
	public string Flag;
	bool? prevFlag;

    public AnimateOnFlag(bool singleFrame, string flag) : base(true, true)
    {
        SingleFrame = singleFrame;
        Flag = flag;
    }

	public override void Update()
	{
		Decal decal = (Decal)Entity;

		// Seeded on the first update so the starting flag state does not count as a change.
		if(prevFlag == null)
			prevFlag = SceneAs<Level>().Session.GetFlag(Flag);

		if(SingleFrame)
		{
			bool currentFlag;

			if((currentFlag = SceneAs<Level>().Session.GetFlag(Flag)) != prevFlag)
			{
				prevFlag = SceneAs<Level>().Session.GetFlag(Flag);

				if((bool)prevFlag)
					decal.frame = (decal.frame + 1) % decal.textures.Count;
			}
		}
		else
			decal.animated = SceneAs<Level>().Session.GetFlag(Flag);

		base.Update();
	}
}
