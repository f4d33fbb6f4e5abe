/*
 * Registers torsanix.wobble, turning speed and offset into a SineWave that ApplyTo hands to
 * MakeWobble with the other options.
 */
using System;
using Celeste.Mod.TorsaNix.ExtensionMethods;
using Celeste.Mod.Registry.DecalRegistryHandlers;
using Monocle;

namespace Celeste.Mod.TorsaNix.Registry.Handlers;

internal class WobbleDecalRegistryHandler : DecalRegistryHandler
{
    public override string Name => "torsanix.wobble";
    private float _width;
    private float _height;
    private float _speed;
    private float _offset;
    private bool _randomize;
    private string _updateFlag;

    public override void Parse(System.Xml.XmlAttributeCollection xml)
    {
        _width = Get<float>(xml, "width");
        _height = Get<float>(xml, "height");
        _speed = Get<float>(xml, "speed", 1);
        // The offset attribute is mapped to (offset + 1) * π / 2 before it reaches the SineWave: 0
        // gives π / 2 and 1 gives π.
        _offset = (float)((Get<float>(xml, "offset", 0) + 1) * Math.PI / 2);
        _randomize = GetBool(xml, "randomize");
		_updateFlag = GetString(xml, "updateFlag", "");
    }

    public override void ApplyTo(Decal decal)
    {
        decal.MakeWobble(new SineWave(_speed, _offset), _randomize, _updateFlag, _width, _height);
    }
}
