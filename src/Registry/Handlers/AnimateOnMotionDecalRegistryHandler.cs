using System.Xml;
using Celeste.Mod.Registry.DecalRegistryHandlers;
using Monocle;
using Celeste.Mod.TorsaNix.ExtensionMethods;

namespace Celeste.Mod.TorsaNix.Registry.Handlers;

/// <summary>
/// Animates the decal with its motion. The attribute names keep a leading underscore, and values
/// are read as ints, so fractions like 0.5 can't be given.
/// </summary>
class AnimateOnMotionDecalRegistryHandler : DecalRegistryHandler
{
    public override string Name => "torsanix.animateOnMotion";

    private float _multiplierX;
    private float _multiplierY;
    private float _distanceMultiplier;
    private bool _stopAnimation;

    public override void Parse(XmlAttributeCollection xml)
    {
        _multiplierX = Get<int>(xml, "_multiplierX", 1);
        _multiplierY = Get<int>(xml, "_multiplierY", 1);
        _distanceMultiplier = Get<int>(xml, "_distanceMultiplier", 0);
        _stopAnimation = GetBool(xml, "stopAnimation", true);
    }

    public override void ApplyTo(Decal decal)
    {
        decal.MakeAnimateOnMotion(_multiplierX, _multiplierY, _distanceMultiplier, _stopAnimation);
    }
}
