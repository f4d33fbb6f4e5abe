/*
 * Holds a decal's position, scale, colour, rotation and textures as passed in at construction,
 * plus a Name. It adds no update behaviour and only stores these values for other code to read.
 */
using Microsoft.Xna.Framework;
using Monocle;
using System.Collections.Generic;

namespace Celeste.Mod.TorsaNix.Registry.Components;

class Global : Component
{
    public Vector2 OrigPosition;
    public Vector2 OrigScale;
    public Color OrigColor;
    public float OrigRotation;
    public List<MTexture> OrigTextures;
    public string Name;

    public Global(Vector2 origPosition, Vector2 origScale, Color origColor, float origRotation, List<MTexture> origTextures, string name) : base(true, true)
    {
        OrigPosition = origPosition;
        OrigScale = origScale;
        OrigColor = origColor;
        OrigRotation = origRotation;
        OrigTextures = origTextures;
        Name = name;
    }
}
