using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.TorsaNix.Entities
{
    /// <summary>
    /// A solid that belongs to one LonnBlock and slides with it; the shrine counts it as part of
    /// the block. The map names the block by its entity id in the "blockId" attribute (a
    /// LonnBlock in the same room).
    /// </summary>
    [CustomEntity("TorsaNix/LonnBlockExtension")]
    public class LonnBlockExtension : Solid
    {
        public LonnBlock Base;

        private EntityID baseId;

        private MTexture[,] nineSlice;

        public LonnBlockExtension(EntityData data, Vector2 offset) : base(data.Position + offset, data.Width, data.Height, false)
        {
            Depth = -9000;
            baseId = new EntityID(data.Level.Name, data.Int("blockId", -1));
            nineSlice = LonnBlock.NineSlice();
        }

        public override void Awake(Scene scene)
        {
            // Riders attach first, then the extension follows its block to the block's stored
            // position, carrying them.
            base.Awake(scene);
            foreach (LonnBlock block in scene.Tracker.GetEntities<LonnBlock>())
            {
                if (block.id.Equals(baseId))
                {
                    Base = block;
                    block.BlockExtensions.Add(this);
                    if (block.restoreOffset != Vector2.Zero)
                    {
                        MoveTo(Position + block.restoreOffset);
                        LiftSpeed = Vector2.Zero;
                    }
                    break;
                }
            }
        }

        public override void Render()
        {
            LonnBlock.DrawNineSlice(nineSlice, Position, Width, Height);
            base.Render();
        }
    }
}
