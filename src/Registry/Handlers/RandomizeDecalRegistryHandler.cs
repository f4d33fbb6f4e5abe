/*
 * Registers torsanix.randomize: Parse reads the randomization options from XML, and ApplyTo passes
 * them to the decal in MakeRandom's parameter order.
 */
using System.Runtime.CompilerServices;
using Celeste.Mod.TorsaNix.ExtensionMethods;
using Celeste.Mod.Registry.DecalRegistryHandlers;

namespace Celeste.Mod.TorsaNix.Registry.Handlers;

internal class RandomizeDecalRegistryHandler : DecalRegistryHandler
{
    public override string Name => "torsanix.randomize";
    private bool _frame;
    private bool _flipX;
    private bool _flipY;
    private bool _seeded;
    private bool _animation;
    private string _colors;
    private int _rotations;
    private float _shrink;
    private float _chance;
	private float _animationSpeedFrom;
	private float _animationSpeedTo;

    public override void Parse(System.Xml.XmlAttributeCollection xml)
    {
        _frame = GetBool(xml, "frame");
        _flipX = GetBool(xml, "flipX");
        _flipY = GetBool(xml, "flipY");
        // Unlike the other booleans, seeded defaults to true.
        _seeded = GetBool(xml, "seeded", true);
        _animation = GetBool(xml, "animation");
        _colors = GetString(xml, "colors", "");
        // Rotations defaults to 1, shrink to 0 and chance to 1.
        _rotations = Get<int>(xml, "rotations", 1);
        _shrink = Get<float>(xml, "shrink", 0);
        _chance = Get<float>(xml, "chance", 1);
        // Both speed bounds default to 12, so the range is a single value unless one is given.
        _animationSpeedFrom = Get<float>(xml, "animationSpeedFrom", 12);
        _animationSpeedTo = Get<float>(xml, "animationSpeedTo", 12);
    }

    public override void ApplyTo(Decal decal)
    {
        decal.MakeRandom(_frame, _flipX, _flipY, _colors, _rotations, _shrink, _chance, _seeded, _animation, _animationSpeedFrom, _animationSpeedTo);
    }
}
