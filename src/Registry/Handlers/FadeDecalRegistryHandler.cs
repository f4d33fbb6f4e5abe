/*
 * Makes decals fade between alphaFrom and an optional alphaTo, driven by a SineWave, a session
 * flag, or the appear and disappear distances. If none of these is given, ApplyTo applies
 * alphaFrom once and sets up no fade.
 */
using System;
using System.Xml;
using Celeste.Mod.Registry.DecalRegistryHandlers;
using Monocle;
using Celeste.Mod.TorsaNix.ExtensionMethods;

namespace Celeste.Mod.TorsaNix.Registry.Handlers;

class FadeDecalRegistryHandler : DecalRegistryHandler
{
    public override string Name => "torsanix.fade";

    private float _alphaFrom;
    private float _speed;
    private float _offset;
    private float _appearDistance;
    private float _disappearDistance;
    private float? _alphaTo;
    private bool _randomize;
    private bool _instant;
    private string _fadeFlag;
    private string _updateFlag;

    public override void Parse(XmlAttributeCollection xml)
    {
        _alphaFrom = Get(xml, "alphaFrom", 1f);
        _alphaTo = GetNullable<float>(xml, "alphaTo");
        _fadeFlag = GetString(xml, "fadeFlag", "");
        _appearDistance = Get(xml, "appearDistance", 0f);
        _disappearDistance = Get(xml, "disappearDistance", 0f);
        _instant = Get(xml, "instant", false);
        _speed = Get(xml, "speed", 1f);
        _offset = (Get(xml, "offset", 0f) + 1f) * (float)Math.PI / 2f;
        _randomize = GetBool(xml, "randomize");
        _updateFlag = GetString(xml, "updateFlag", "");
    }

    public override void ApplyTo(Decal decal)
    {
        // In the static case the color is simply scaled. For example, alphaFrom 0.5 multiplies all
        // four color channels of the decal by 0.5.
        if (_alphaTo == null && _appearDistance + _disappearDistance == 0f && _fadeFlag == "") decal.Color *= _alphaFrom;
        else
        {
            // With a fade flag, the phase is chosen from the flag's current value, replacing the
            // parsed offset: -π/2 when the flag is set and π/2 when it is not. This requires the
            // decal to already be in a Level.
            if (_fadeFlag != "")
                _offset = decal.SceneAs<Level>().Session.GetFlag(_fadeFlag) == true ? -(float)Math.PI / 2f : (float)Math.PI / 2f;

            // A missing alphaTo is passed as 0 through GetValueOrDefault.
            decal.MakeFade(_alphaFrom, _alphaTo.GetValueOrDefault(), _fadeFlag, new SineWave(_speed, _offset), _randomize, _updateFlag, _appearDistance, _disappearDistance, _instant);
        }
    }
}
