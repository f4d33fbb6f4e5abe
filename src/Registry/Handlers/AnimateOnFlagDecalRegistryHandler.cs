/*
 * Reads a flag name and a singleFrame switch from registry attributes and passes both to
 * MakeAnimateOnFlag for each decal. The flag defaults to empty when the attribute is missing.
 */
using System.Xml;
using Celeste.Mod.Registry.DecalRegistryHandlers;
using Monocle;
using Celeste.Mod.TorsaNix.ExtensionMethods;

namespace Celeste.Mod.TorsaNix.Registry.Handlers;

class AnimateOnFlagDecalRegistryHandler : DecalRegistryHandler
{
    public override string Name => "torsanix.animateOnFlag";

    private bool _singleFrame;
    private string _flag;

    public override void Parse(XmlAttributeCollection xml)
    {
        _singleFrame = GetBool(xml, "singleFrame");
        _flag = GetString(xml, "flag", "");
    }

    public override void ApplyTo(Decal decal)
    {
        decal.MakeAnimateOnFlag(_singleFrame, _flag);
    }
}
