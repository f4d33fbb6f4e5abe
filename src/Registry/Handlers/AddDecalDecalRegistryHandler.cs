/*
 * Parses attributes describing an extra texture and attaches it to a decal through AddDecal. Parse
 * fills every field, using a default when an attribute is absent. ApplyTo later combines the
 * fields with the decal's own scale, rotation, offset, depth and color, except where the matching
 * absolute switch is set.
 */
using System.Xml;
using Celeste.Mod.Registry.DecalRegistryHandlers;
using Microsoft.Xna.Framework;
using Monocle;
using Celeste.Mod.TorsaNix.ExtensionMethods;

namespace Celeste.Mod.TorsaNix.Registry.Handlers;

class AddDecalDecalRegistryHandler : DecalRegistryHandler
{
    public override string Name => "torsanix.addDecal";
    
    private string _texture;
    private float _rotation;
    private float _scaleX;
    private float _scaleY;
    private float _offsetX;
    private float _offsetY;
    private Color _color;
    private int _depth;
    private bool _absoluteOffset;
    private bool _absoluteRotation;
    private bool _absoluteDepth;
    private bool _absoluteScale;

    public override void Parse(XmlAttributeCollection xml)
    {
        _absoluteOffset = GetBool(xml, "absoluteOffset");
        _absoluteRotation = Get(xml, "absoluteRotation", false);
        _absoluteDepth = Get(xml, "absoluteDepth", false);
        _absoluteScale = Get(xml, "absoluteScale", false);
        _texture = Get(xml, "texture", "generic/snow_l");
        _rotation = Get(xml, "rotation", 0f);
        _scaleX = Get(xml, "scaleX", 1f);
        _scaleY = Get(xml, "scaleY", 1f);
        _offsetX = Get(xml, "offsetX", 0f);
        _offsetY = Get(xml, "offsetY", 0f);
        _depth = Get(xml, "depth", 0);
        _color = GetHexColor(xml, "color", Color.Transparent);
    }

    public override void ApplyTo(Decal decal)
    {
        // The combined scale is a per-axis product. For example, scaleX 0.5 on a decal scaled (2,
        // 1) gives (1, 1). With absoluteScale set, the decal's own scale is ignored.
        Vector2 scale = new Vector2(_scaleX, _scaleY) * (_absoluteScale ? Vector2.One : decal.scale);
        Vector2 offset = new Vector2(_offsetX, _offsetY);
        // A relative rotation adds the decal's rotation, converted from radians to degrees, so the
        // rotation attribute is in degrees. A relative offset is multiplied by the combined scale
        // and then rotated: (4, 0) at scale (2, 1) with a quarter turn becomes about (0, 8). A
        // Transparent color means the decal's own color is used.
        decal.AddDecal(_texture,
            _absoluteRotation ? _rotation : _rotation + Calc.ToDeg(decal.Rotation),
            scale,
            _absoluteOffset ? offset : Calc.Rotate(offset * scale, decal.Rotation),
            _absoluteDepth ? _depth : decal.depth + _depth,
            _color == Color.Transparent ? decal.Color : _color);
    }
}
