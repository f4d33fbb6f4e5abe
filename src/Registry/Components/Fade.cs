/*
 * Scales a decal's colour from OrigColor while UpdateFlag is empty or set. If AppearDistance +
 * DisappearDistance is positive, alpha follows the player's distance. Otherwise FadeSine sets it:
 * running freely with no FadeFlag, jumping with Instant, or stepping one way while FadeFlag is set
 * and back while it is clear.
 */
using Celeste;
using Monocle;
using Microsoft.Xna.Framework;

namespace Celeste.Mod.TorsaNix.Registry.Components;

class Fade : Component
{
	public float AlphaFrom;
	public float AlphaTo;
	public float AppearDistance;
	public float DisappearDistance;
	public string FadeFlag;
	public string UpdateFlag;
	public bool Instant;
	public SineWave FadeSine;
	public Color OrigColor;
	public float OrigValue;
	/// <summary>
	/// Keeps the last measured distance when no player is tracked.
	/// </summary>
	public float Distance = 0;

    public Fade(float alphaFrom, float alphaTo, string fadeFlag, SineWave sine, string updateFlag, Color origColor, float appearDistance, float disappearDistance, bool instant) : base(true, true)
    {
		AlphaFrom = alphaFrom;
		AlphaTo = alphaTo;
		FadeFlag = fadeFlag;
		UpdateFlag = updateFlag;
		AppearDistance = appearDistance;
		DisappearDistance = disappearDistance;
		FadeSine = sine;
		OrigColor = origColor;
		Instant = instant;
    }

    public override void Update()
    {
        if(UpdateFlag == "" || SceneAs<Level>().Session.GetFlag(UpdateFlag))
		{
			Decal decal = (Decal)Entity;

			if(AppearDistance + DisappearDistance > 0)
			{
                Player player;
				if((player = base.Scene.Tracker.GetEntity<Player>()) != null)
                    Distance = Vector2.Distance(player.Position, decal.Position);

				// In this branch alpha rises with distance. For example, with Disappear 16 and
				// Appear 48, a distance of 32 gives half alpha. Beyond Appear the colour is
				// OrigColor.
				if(AppearDistance > DisappearDistance)
				{
					if(Distance < DisappearDistance)
						decal.Color *= 0;
					else if(Distance <= AppearDistance)
						decal.Color = OrigColor * ((Distance - DisappearDistance) / (AppearDistance - DisappearDistance));
					else
						decal.Color = OrigColor;
				}
				else
				{
					// Here alpha falls with distance: Appear 16 and Disappear 48 at distance 32
					// give 1 - 16 / 32, half alpha.
					if(Distance > DisappearDistance)
						decal.Color *= 0;
					else if(Distance >= AppearDistance)
						decal.Color = OrigColor * (1 - (Distance - AppearDistance) / (DisappearDistance - AppearDistance));
					else
						decal.Color = OrigColor;
				}
			}
			else
			{
				if(FadeFlag == "")
				{
					FadeSine.Update();
				}
				else
				{
					if(Instant)
					{
						FadeSine.Counter = (SceneAs<Level>().Session.GetFlag(FadeFlag)) ? -1.5707964f : 1.5707964f;
					}
					else
					{
						OrigValue = FadeSine.Value;

						if(SceneAs<Level>().Session.GetFlag(FadeFlag) && FadeSine.Value > -1.5707964f)
						{
							FadeSine.Update();

							if(FadeSine.Value > OrigValue)
								FadeSine.Counter = -1.5707964f;
						}
						else if(FadeSine.Value < 1.5707964f)
						{
							// Negating Frequency for one Update runs the wave backwards, then the
							// sign is restored.
							FadeSine.Frequency *= -1;

							FadeSine.Update();

							FadeSine.Frequency *= -1;

							// If the value moved the other way, Counter is pinned to a fixed value
							// so the wave stops there.
							if(FadeSine.Value < OrigValue)
								FadeSine.Counter = 1.5707964f;
						}
					}
				}

				// Value -1 gives AlphaFrom and 1 gives AlphaTo; with alphas 0 and 1, Value 0 gives
				// half alpha.
				decal.Color = OrigColor * ((AlphaFrom + AlphaTo + FadeSine.Value * (AlphaTo - AlphaFrom)) / 2);
			}
		}

        base.Update();
    }
}
