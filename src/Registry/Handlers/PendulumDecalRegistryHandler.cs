/*
 * Builds a SineWave from speed and offset for each decal and passes it to MakePendulum, together
 * with the randomize switch, update flag and angle.
 */
using System;
using System.Xml;
using Celeste.Mod.Registry.DecalRegistryHandlers;
using Monocle;
using Celeste.Mod.TorsaNix.ExtensionMethods;

namespace Celeste.Mod.TorsaNix.Registry.Handlers;

class PendulumDecalRegistryHandler : DecalRegistryHandler
{
    public override string Name => "torsanix.pendulum";

    private float _speed;
    private float _angle;
    private float _offset;
    private bool _randomize;
    private string _updateFlag;

    public override void Parse(XmlAttributeCollection xml)
    {
        // The angle is read in degrees, converted to radians and then halved, so the default 90
        // becomes π/4.
        _angle = Calc.ToRad(Get(xml, "angle", 90f)) / 2f;
        _speed = Get(xml, "speed", 1f);
        _offset = (float)((Get(xml, "offset", 0f) + 1f) * Math.PI / 2d);
        _randomize = GetBool(xml, "randomize");
        _updateFlag = GetString(xml, "updateFlag", "");
    }

    public override void ApplyTo(Decal decal)
    {
        decal.MakePendulum(new SineWave(_speed, _offset), _randomize, _updateFlag, _angle);
    }
}
