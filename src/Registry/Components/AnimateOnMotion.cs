/*
 * Advances a decal's frame by how far it moved since the previous update, wrapped into the texture
 * count. OrigPosition is overwritten every update, so it holds last frame's position.
 */
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.TorsaNix.Registry.Components;

class AnimateOnMotion : Component
{
    public float MultiplierX;
    public float MultiplierY;
    public float DistanceMultiplier;
    public Vector2 OrigPosition;

    public AnimateOnMotion(float multiplierX, float multiplierY, float distanceMultiplier, Vector2 origPosition) : base(true, true)
    {
        MultiplierX = multiplierX;
        MultiplierY = multiplierY;
        DistanceMultiplier = distanceMultiplier;
        OrigPosition = origPosition;
    }

	public override void Update()
    {
		Decal decal = (Decal)Entity;

        if(Entity.Position != OrigPosition)
        {
            decal.frame += (Entity.Position.X - OrigPosition.X) * MultiplierX
                + (Entity.Position.Y - OrigPosition.Y) * MultiplierY;

            // Moving 2 px right with MultiplierX 0.5 and DistanceMultiplier 1 adds 1 + 2 * 0.125 =
            // 1.25 frames.
            decal.frame += Vector2.Distance(Entity.Position, OrigPosition) * DistanceMultiplier * 0.125f;

            decal.frame = decal.frame % decal.textures.Count;

            // With 4 textures, a frame of -0.5 becomes 3.5.
            if(decal.frame < 0)
                decal.frame += decal.textures.Count;
        }

        OrigPosition = Entity.Position;
        base.Update();
    }
}
