/*
 * Reads motion multipliers and a stop switch from registry attributes and passes them unchanged to
 * MakeAnimateOnMotion for each decal.
 */
using System.Xml;
using Celeste.Mod.Registry.DecalRegistryHandlers;
using Monocle;
using Celeste.Mod.TorsaNix.ExtensionMethods;

namespace Celeste.Mod.TorsaNix.Registry.Handlers;

/// <summary>
/// Animates the decal with its motion. Values are read as ints, so fractions like 0.5 can't be
/// given.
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
        _multiplierX = Get<int>(xml, "multiplierX", 1);
        _multiplierY = Get<int>(xml, "multiplierY", 1);
        // distanceMultiplier defaults to 0, while both axis multipliers default to 1.
        _distanceMultiplier = Get<int>(xml, "distanceMultiplier", 0);
        // stopAnimation is the one boolean here that defaults to true, so it has to be set to
        // false explicitly to turn it off.
        _stopAnimation = GetBool(xml, "stopAnimation", true);
    }

    public override void ApplyTo(Decal decal)
    {
        decal.MakeAnimateOnMotion(_multiplierX, _multiplierY, _distanceMultiplier, _stopAnimation);
    }
}
