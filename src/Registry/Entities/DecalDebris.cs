using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.TorsaNix.Registry.Entities;

/// <summary>
/// A piece of a broken decal, drawn with the decal's texture, rotation, scale, colour and depth.
/// It flies away from the blast point, falls, plays ImpactAudio where it first lands, then fades
/// out over a second and removes itself. Pooled, so Init resets every field.
/// </summary>
[Pooled]
class DecalDebris : Actor
{
	public string ImpactAudio;
	public Vector2 Speed;
	public float Spin;
	public bool Landed;
	public float Alpha;

	private Image image;
	private Color color;

	public DecalDebris() : base(Vector2.Zero)
	{
		Collider = new Hitbox(4f, 4f, -2f, -2f);
		Add(image = new Image(null));
	}

	public DecalDebris Init(Vector2 position, MTexture texture, string impactAudio, float rotation, Vector2 scale, Color color, int depth)
	{
		Position = position;
		image.Texture = texture;
		image.CenterOrigin();
		image.Rotation = rotation;
		image.Scale = scale;
		image.Color = this.color = color;
		Depth = depth;
		ImpactAudio = impactAudio;
		Speed = Vector2.Zero;
		Spin = 0f;
		Landed = false;
		Alpha = 1f;
		return this;
	}

	public DecalDebris BlastFrom(Vector2 from)
	{
		// Away from the blast point at 80 to 140 px/s, with an extra upward kick so pieces arc; a
		// blast from the debris' own position sends it straight up.
		Vector2 direction = Calc.SafeNormalize(Position - from);
		if(direction == Vector2.Zero)
			direction = -Vector2.UnitY;
		Speed = direction * Calc.Random.Range(80f, 140f) + new Vector2(0f, -60f);
		Spin = Calc.Random.Range(-6f, 6f);
		return this;
	}

	public override void Update()
	{
		base.Update();

		// Gravity up to a fall speed of 200 px/s, and the sideways speed dies down in the air.
		Speed.Y = Calc.Approach(Speed.Y, 200f, 400f * Engine.DeltaTime);
		if(!Landed)
			Speed.X = Calc.Approach(Speed.X, 0f, 20f * Engine.DeltaTime);
		else
			Speed.X = Calc.Approach(Speed.X, 0f, 120f * Engine.DeltaTime);
		image.Rotation += Spin * Engine.DeltaTime;

		MoveH(Speed.X * Engine.DeltaTime, OnCollideH);
		MoveV(Speed.Y * Engine.DeltaTime, OnCollideV);

		if(Landed)
		{
			Alpha -= Engine.DeltaTime;
			if(Alpha <= 0f)
			{
				RemoveSelf();
				return;
			}
		}
		image.Color = color * Alpha;

		// A piece that falls out of the room without landing is dropped.
		if(SceneAs<Level>() is Level level && Top > level.Bounds.Bottom + 32)
			RemoveSelf();
	}

	private void OnCollideH(CollisionData data)
	{
		Speed.X *= -0.5f;
	}

	private void OnCollideV(CollisionData data)
	{
		if(Speed.Y > 0f)
		{
			if(!Landed && !string.IsNullOrEmpty(ImpactAudio))
				Audio.Play(ImpactAudio, Position);
			Landed = true;
			// Small bounces, each losing most of the speed; spin slows with them.
			Speed.Y = Speed.Y > 40f ? -Speed.Y * 0.3f : 0f;
			Spin *= 0.5f;
		}
		else
			Speed.Y = 0f;
	}
}
