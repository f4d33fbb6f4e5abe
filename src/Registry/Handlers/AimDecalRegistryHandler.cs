/*
 * Reads aiming options from decal registry attributes and hands them to MakeAim on each decal. The
 * boolean options default to false and both string options default to empty.
 */
using System.Xml;
using Celeste.Mod.Registry.DecalRegistryHandlers;
using Monocle;
using Celeste.Mod.TorsaNix.ExtensionMethods;

namespace Celeste.Mod.TorsaNix.Registry.Handlers;

class AimDecalRegistryHandler : DecalRegistryHandler
{
    public override string Name => "torsanix.aim";
    
    private bool _theo;
    private bool _flipX;
    private bool _flipY;
    private bool _input;
    private string _flag;
    private string _targetTag;
    private string _diagonalSprite;
    private float _lerp;

    public override void Parse(XmlAttributeCollection xml)
    {
        _theo = GetBool(xml, "theo");
        _input = GetBool(xml, "input");
        _flag = GetString(xml, "flag", "");
        _lerp = Get<float>(xml, "lerp", 1f);
        _flipX = GetBool(xml, "flipX");
        _flipY = GetBool(xml, "flipY");
        _targetTag = GetString(xml, "targetTag", "");
    }

    public override void ApplyTo(Decal decal)
    {
        // The arguments follow MakeAim's order, not the parse order: flag comes right after theo,
        // and input comes after targetTag.
        decal.MakeAim(_theo, _flag, _flipX, _flipY, _targetTag, _input, _lerp);
    }
}
