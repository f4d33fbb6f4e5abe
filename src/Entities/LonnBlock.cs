using Celeste.Mod.Entities;
using Celeste.Mod.TorsaNix.Module;
using Microsoft.Xna.Framework;
using Monocle;
using System.Collections.Generic;

namespace Celeste.Mod.TorsaNix.Entities
{
    /// <summary>
    /// A solid that a LonnShrine's cursor slides one tile at a time. [Tracked] lets the shrine
    /// find every block through the scene tracker.
    /// </summary>
    [CustomEntity("TorsaNix/LonnBlock")]
    [Tracked]
    public class LonnBlock : Solid
    {
        /// <summary>
        /// Subtracted from the camera position while the block is the shrine's target; offsetX and
        /// offsetY shift the camera by whole steps of 48 x 32 px.
        /// </summary>
        public Vector2 Anchor;

        public int offsetX;

        public int offsetY;

        /// <summary>
        /// Which axis a diagonal slide keeps when only the diagonal is blocked: vertical if set,
        /// horizontal otherwise.
        /// </summary>
        public bool verticalPriority;

        /// <summary>
        /// A global block keeps its position in the session, so it stays where it was slid when
        /// its room loads again.
        /// </summary>
        public bool global;

        /// <summary>
        /// Filled by the extensions themselves when they find this block in their Awake.
        /// </summary>
        public List<LonnBlockExtension> BlockExtensions = new List<LonnBlockExtension>();

        public EntityID id;

        /// <summary>
        /// How far the stored position lies from the map position. The block and each extension
        /// move by it in their own Awake, after their riders have attached, so the riders come
        /// along.
        /// </summary>
        public Vector2 restoreOffset;

        private MTexture[,] nineSlice;

        public LonnBlock(EntityData data, Vector2 offset) : base(data.Position + offset, data.Width, data.Height, false)
        {
            Depth = -9000;
            id = new EntityID(data.Level.Name, data.ID);
            Anchor = new Vector2(data.Float("anchorX", 0f), data.Float("anchorY", 0f));
            offsetX = data.Int("offsetX", 0);
            offsetY = data.Int("offsetY", 0);
            verticalPriority = data.Bool("verticalPriority", false);
            global = data.Bool("global", false);
            if (global && TorsaNixModule.Session.LonnBlockPositions.TryGetValue(id, out Vector2 stored))
                restoreOffset = stored - Position;
            nineSlice = NineSlice();
        }

        public override void Awake(Scene scene)
        {
            base.Awake(scene);
            if (restoreOffset != Vector2.Zero)
            {
                MoveTo(Position + restoreOffset);
                // The restore is a jump to the stored place, not a motion riders should inherit.
                LiftSpeed = Vector2.Zero;
            }
        }

        /// <summary>
        /// Called by the shrine after each slide of a global block.
        /// </summary>
        public void UpdatePosition()
        {
            TorsaNixModule.Session.LonnBlockPositions[id] = Position;
        }

        public override void Render()
        {
            DrawNineSlice(nineSlice, Position, Width, Height);
            base.Render();
        }

        /// <summary>
        /// The block sheet cut into its 3x3 pieces of 8x8, which blocks and extensions draw.
        /// </summary>
        public static MTexture[,] NineSlice()
        {
            MTexture tiles = GFX.Game["objects/lonnBlock/block"];
            MTexture[,] slices = new MTexture[3, 3];
            for (int i = 0; i < 3; i++)
                for (int j = 0; j < 3; j++)
                    slices[i, j] = tiles.GetSubtexture(i * 8, j * 8, 8, 8);
            return slices;
        }

        /// <summary>
        /// Draws a 3x3 sheet of 8x8 pieces over the area: corners, edges and the middle piece
        /// repeated. A one-tile wide or high area uses the first column or row.
        /// </summary>
        public static void DrawNineSlice(MTexture[,] slices, Vector2 position, float width, float height)
        {
            int w = (int)(width / 8), h = (int)(height / 8);
            for (int i = 0; i < w; i++)
                for (int j = 0; j < h; j++)
                    slices[i == 0 ? 0 : (i == w - 1 ? 2 : 1), j == 0 ? 0 : (j == h - 1 ? 2 : 1)].Draw(position + new Vector2(i * 8, j * 8));
        }
    }
}
