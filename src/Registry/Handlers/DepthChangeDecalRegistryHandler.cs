/*
 * Sets up decals whose depth changes between depthFrom and depthTo through MakeDepthChange. The
 * change is driven by a SineWave built from speed and offset, unless relativeX or relativeY is
 * set, in which case no wave is passed at all.
 */
using System;
using System.Xml;
using Celeste.Mod.Registry.DecalRegistryHandlers;
using Monocle;
using Celeste.Mod.TorsaNix.ExtensionMethods;

namespace Celeste.Mod.TorsaNix.Registry.Handlers;

class DepthChangeDecalRegistryHandler : DecalRegistryHandler
{
    public override string Name => "torsanix.depthChange";
    
    private float _depthFrom;
    private float _depthTo;
    private float _speed;
    private float _offset;
    private bool _randomize;
    private bool _relativeX;
    private bool _relativeY;
    private string _updateFlag;

    public override void Parse(XmlAttributeCollection xml)
    {
        _depthFrom = Get(xml, "depthFrom", 1f);
        _depthTo = Get(xml, "depthTo", -1f);
        _relativeX = GetBool(xml, "relativeX");
        _relativeY = GetBool(xml, "relativeY");
        _speed = Get(xml, "speed", 1f);
        // The offset becomes a phase in radians, computed as (offset + 1) · π/2. An offset of 0
        // gives π/2 and an offset of 1 gives π.
        _offset = (float)((Get(xml, "offset", 0f) + 1f) * Math.PI / 2d);
        _randomize = GetBool(xml, "randomize");
        _updateFlag = GetString(xml, "updateFlag", "");
    }

    public override void ApplyTo(Decal decal)
    {
        // When either relative axis is enabled, null is passed instead of a SineWave, so speed and
        // offset have no effect on that path.
        if (_relativeX || _relativeY)
            decal.MakeDepthChange(_depthFrom, _depthTo, null, _randomize, _updateFlag, _relativeX, _relativeY);
        else
            decal.MakeDepthChange(_depthFrom, _depthTo, new SineWave(_speed, _offset), _randomize, _updateFlag, _relativeX, _relativeY);
    }
}
