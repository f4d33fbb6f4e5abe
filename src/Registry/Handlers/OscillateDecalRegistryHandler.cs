/*
 * Builds a SineWave from speed and offset for each decal and passes it to MakeOscillate, together
 * with the back texture path, update flag, flip switch and minimum width.
 */
using System;
using System.Xml;
using Celeste.Mod.Registry.DecalRegistryHandlers;
using Monocle;
using Celeste.Mod.TorsaNix.ExtensionMethods;

namespace Celeste.Mod.TorsaNix.Registry.Handlers;

class OscillateDecalRegistryHandler : DecalRegistryHandler
{
    public override string Name => "torsanix.oscillate";

    private string _backPath;
    private string _updateFlag;
    private float _speed;
    private float _offset;
    private float _minWidth;
    private bool _randomize;
    private bool _noFlip;

    public override void Parse(XmlAttributeCollection xml)
    {
        _backPath = GetString(xml, "backPath", "");
        _speed = Get(xml, "speed", 1f);
        // The offset becomes a phase of (offset + 1) · π/2 radians, so the default 0 gives π/2.
        // ApplyTo creates a new SineWave for every decal, so decals never share one wave instance.
        _offset = (Get(xml, "offset", 0f) + 1f) * (float)Math.PI / 2f;
        _randomize = GetBool(xml, "randomize");
        _noFlip = GetBool(xml, "noFlip");
        _minWidth = Get(xml, "minWidth", 0f);
        _updateFlag = GetString(xml, "updateFlag", "");
    }

    public override void ApplyTo(Decal decal)
    {
        decal.MakeOscillate(new SineWave(_speed, _offset), _randomize, _updateFlag, _backPath, _noFlip, _minWidth);
    }
}
