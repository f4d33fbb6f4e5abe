/*
 * Reads three update switches and a name from registry attributes and passes them to MakeGlobal
 * for each decal. Each switch defaults to false and the name defaults to empty.
 */
using System.Xml;
using Celeste.Mod.Registry.DecalRegistryHandlers;
using Celeste.Mod.TorsaNix.ExtensionMethods;

namespace Celeste.Mod.TorsaNix.Registry.Handlers;

class GlobalDecalRegistryHandler : DecalRegistryHandler
{
    public override string Name => "torsanix.global";

    private bool _transitionUpdate;
    private bool _pauseUpdate;
    private bool _frozenUpdate;
    private string _name;

    public override void Parse(XmlAttributeCollection xml)
    {
        _transitionUpdate = GetBool(xml, "transitionUpdate");
        _pauseUpdate = GetBool(xml, "pauseUpdate");
        _frozenUpdate = GetBool(xml, "frozenUpdate");
        _name = GetString(xml, "name", "");
    }

    public override void ApplyTo(Decal decal)
    {
        // MakeGlobal takes frozenUpdate before pauseUpdate, which is the reverse of the order they
        // are parsed in.
        decal.MakeGlobal(_transitionUpdate, _frozenUpdate, _pauseUpdate, _name);
    }
}
