/*
 * Carries a list of decals in a tracked entity that removes itself on its first update.
 */
using System.Collections.Generic;

namespace Celeste.Mod.TorsaNix.Entities.Utils;

[Monocle.Tracked(false)]
internal class DecalList(List<Decal> decalList) : Monocle.Entity
{
    public List<Decal> decalList = decalList;
    public override void Update()
    {
        RemoveSelf();
    }
}
