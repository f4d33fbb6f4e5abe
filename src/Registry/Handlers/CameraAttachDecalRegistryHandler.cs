/*
 * Reads a camera offset and an optional flag from registry attributes and passes them to
 * MakeCameraAttach for each decal. The offsets default to zero and the flag defaults to empty.
 */
using System.Xml;
using Celeste.Mod.Registry.DecalRegistryHandlers;
using Monocle;
using Celeste.Mod.TorsaNix.ExtensionMethods;

namespace Celeste.Mod.TorsaNix.Registry.Handlers;

class CameraAttachDecalRegistryHandler : DecalRegistryHandler
{
    public override string Name => "torsanix.cameraAttach";

    private float _offsetX;
    private float _offsetY;
    private string _flag;

    public override void Parse(XmlAttributeCollection xml)
    {
        _offsetX = Get(xml, "offsetX", 0f);
        _offsetY = Get(xml, "offsetY", 0f);
        _flag = GetString(xml, "flag", "");
    }

    public override void ApplyTo(Decal decal)
    {
        decal.MakeCameraAttach(_offsetX, _offsetY, _flag);
    }
}
