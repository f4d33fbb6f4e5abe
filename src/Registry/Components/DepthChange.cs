/*
 * Switches a decal's depth between DepthFrom and DepthTo while UpdateFlag is empty or set. With
 * DepthSine it goes by the sign of the wave. Otherwise it goes by which side of the player the
 * decal is on: horizontally with RelativeX, vertically otherwise.
 */
using Celeste;
using Monocle;

namespace Celeste.Mod.TorsaNix.Registry.Components;

class DepthChange : Component
{
    public float DepthFrom;
    public float DepthTo;
    public string UpdateFlag;
    public SineWave DepthSine;
    public bool RelativeX;
    public bool RelativeY;

    public DepthChange( float depthFrom, float depthTo, SineWave sine, string updateFlag, bool relativeX, bool relativeY ) : base( true, true )
    {
        DepthFrom = depthFrom;
        DepthTo = depthTo;
        UpdateFlag = updateFlag;
        DepthSine = sine;
        RelativeX = relativeX;
        RelativeY = relativeY;
    }

	public override void Update()
    {
		if(UpdateFlag == "" || SceneAs<Level>().Session.GetFlag(UpdateFlag))
		{
			Decal decal = (Decal)Entity;

			if(DepthSine != null)
			{
				DepthSine.Update();
				decal.Depth = (int)((DepthSine.Value > 0f) ? DepthFrom : DepthTo);
			}
			else
			{
				Player player;
				if((player = decal.Scene.Tracker.GetEntity<Player>()) != null)
				{
					if(RelativeX)
						decal.Depth = (int)((decal.Position.X - player.Position.X > 0f) ? DepthFrom : DepthTo);
					else
						decal.Depth = (int)((decal.Position.Y - player.Position.Y > 0f) ? DepthFrom : DepthTo);
				}
			}
		}

        base.Update();
    }
}
