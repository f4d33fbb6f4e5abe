/*
 * Registers torsanix.rotate, parsing the XML options that ApplyTo hands to MakeRotate.
 */
using System;
using System.Xml;
using Celeste.Mod.TorsaNix.ExtensionMethods;
using Celeste.Mod.Registry.DecalRegistryHandlers;
using Monocle;

namespace Celeste.Mod.TorsaNix.Registry.Handlers;

internal class RotateDecalRegistryHandler : DecalRegistryHandler
{
    public override string Name => "torsanix.rotate";
    private string _flag;
    private float _speed;
    private float _addX;
    private float _addY;
    private float _addWind;
    private float _delay;
    private bool _canFlip;
    public override void Parse(XmlAttributeCollection xml)
    {
        string speed = GetString(xml, "speed", "0");

        // A trailing degree sign marks degrees, which are converted to radians, so "90°" becomes
        // about 1.5708. Without it the number is used as given, and a missing speed parses as "0".
        if(speed.EndsWith("°"))
            _speed = Calc.ToRad(float.Parse(speed.Remove(speed.Length - 1)));
        else
            _speed = float.Parse(speed);

        _addX = Get<float>(xml, "addX");
        _addY = Get<float>(xml, "addY");
        _addWind = Get<float>(xml, "addWind");
        _delay = Get<float>(xml, "delay");
        _canFlip = GetBool(xml, "canFlip");
        _flag = GetString(xml, "flag", "");
    }

    public override void ApplyTo(Decal decal)
    {
        decal.MakeRotate(_speed, _addX, _addY, _addWind, _delay, _canFlip, _flag);
    }
}
