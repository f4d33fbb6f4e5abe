/*
 * Implements a shrine the player talks to in order to take control of a cursor that selects and
 * slides LonnBlocks. Talking starts the Approach coroutine. It locks the player, walks them to the
 * shrine and gathers eligible blocks, then sets the Active state. From then on, Update steers the
 * cursor and camera each frame and MoveAction slides the selected block. A cancel press or the
 * player's death moves the shrine to Returning. The Approach coroutine then calls
 * ConcludeApproach, and Update eases the cursor home before going back to Inactive. All of this
 * runs through currentProcess, currentTarget and prevTarget, with canMove blocking state changes
 * during a slide.
 */
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;
using Celeste.Mod.TorsaNix.Components;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using System;

namespace Celeste.Mod.TorsaNix.Entities
{
    /// <summary>
    /// Tracked so that CollisionCheck and onDie can list every shrine in the scene through the
    /// Tracker.
    /// </summary>
    [CustomEntity("TorsaNix/LonnShrine")]
    [Tracked]
    public class LonnShrine : Entity
    {
        /// <summary>
        /// Optional texture-name prefixes for the shrine, outline, cursor and selector images, in
        /// that order. A null entry concatenates as an empty string, so the unprefixed default
        /// texture is used.
        /// </summary>
        private string[] sprites = new string[4];

        /// <summary>
        /// Load and Unload add and remove the same static handler, so they must be called in pairs
        /// to avoid a handler running twice or staying attached.
        /// </summary>
        public static void Load()
        {
            Everest.Events.Player.OnDie += onDie;
        }

        public static void Unload()
        {
            Everest.Events.Player.OnDie -= onDie;

        }

        private float overlayAlpha;

        private string flag;

        private TalkComponent talk;

        /// <summary>
        /// Separate entities drawn at depth -2000000, so the moving cursor and its selector
        /// brackets draw above the level while the shrine stays at depth 8000.
        /// </summary>
        private Entity cursor;

        private Entity selectorEntity;

        /// <summary>
        /// A 3x3 grid of corner and edge brackets around the selected block; the centre cell [1, 1]
        /// stays unused.
        /// </summary>
        private Selector[,] selectors = new Selector[3, 3];

        private Image outline;

        private Image shrine;

        /// <summary>
        /// The small cursor drawn on the shrine itself; only the orthogonal neighbours and the
        /// centre are filled, so the other cells are null and every loop checks for that.
        /// </summary>
        private Image[,] cursorImages = new Image[3, 3];

        private bool focused = false;

        public enum CursorProcesses
        {
            Inactive,
            Preparing,
            Returning,
            Active,
        }

        /// <summary>
        /// Inactive while idle, Preparing after the walk-up, Active while the player controls the
        /// cursor, and Returning while the cursor flies back home.
        /// </summary>
        private CursorProcesses currentProcess = CursorProcesses.Inactive;

        /// <summary>
        /// Drives the idle flip of the shrine's cursor through its horizontal scale; a phase of π/2
        /// starts its value at 1.
        /// </summary>
        private SineWave oscillateSine = new SineWave(0.5f, (float)(Math.PI / 2));

        private SineWave colorSine = new SineWave(0.5f, 0f);

        private float outlineAlpha;

        /// <summary>
        /// Seconds left before the first slide is allowed after a new block is selected; MoveAction
        /// counts it down.
        /// </summary>
        private float moveDelay;

        /// <summary>
        /// False while a MoveRoutine runs. Sliding, returning and deactivating all wait on it, so
        /// they cannot happen until the current slide has finished.
        /// </summary>
        private bool canMove = true;

        /// <summary>
        /// The point the cursor eases toward. relativePosition is the cursor's remaining offset
        /// from it, and it shrinks each frame while the cursor is Active or Returning.
        /// </summary>
        private Vector2 targetPosition;

        private Vector2 relativePosition;

        private List<LonnBlock> targets = new List<LonnBlock>();

        private LonnBlock currentTarget;

        /// <summary>
        /// The last frame's target; comparing it with currentTarget finds the frames where control
        /// starts, the selection changes or control ends.
        /// </summary>
        private LonnBlock prevTarget;

        /// <summary>
        /// Aim from the previous MoveAction call, so that switching targets happens only when the
        /// stick leaves neutral and not on every held frame.
        /// </summary>
        private Vector2 prevAim;

        /// <summary>
        /// Camera settings saved when control starts; they are restored when control ends or the
        /// shrine leaves the scene.
        /// </summary>
        private Vector2 prevCameraOffset;

        private Vector2 prevCameraAnchor;

        private Vector2 prevCameraAnchorLerp;

        private Coroutine talkRoutine;

        private Coroutine moveRoutine;

        private Color color1;

        private Color color2;

        private bool attach;

        private bool centerCursor;

        /// <summary>
        /// Component added to the player during an approach; SceneEnd and Removed call it to cancel
        /// the shrine.
        /// </summary>
        private CancelShrineComponent canceller;

        public LonnShrine(EntityData data, Vector2 offset) : base(data.Position + offset)
        {
            Depth = 8000;
            Collider = new Hitbox(32, 32, -16, -16);
            overlayAlpha = data.Float("overlayAlpha", 0f);
            flag = data.Attr("flag", "");
            color1 = data.HexColor("color1", new(226, 72, 150));
            color2 = data.HexColor("color2", new(39, 169, 224));
            attach = data.Bool("attach", true);
            centerCursor = data.Bool("centerCursor", false);

            // With attach set, a StaticMover lets the shrine ride whatever solid is directly below
            // it. CollisionCheck uses this to move such shrines along with their block.
            if (attach)
            {
                Add(new StaticMover()
                {
                    SolidChecker = IsRiding
                });
            }

            // Each prefix is used only when its texture exists, so a partial custom set falls back
            // to the defaults for the missing pieces.
            string id = data.Attr("sprites", "");
            if (id != "")
            {
                if (Everest.Content.TryGet("Graphics/Atlases/Gameplay/objects/lonnShrine/" + id + "shrine", out ModAsset shrineAsset)) sprites[0] = id;
                if (Everest.Content.TryGet("Graphics/Atlases/Gameplay/objects/lonnShrine/" + id + "outline", out ModAsset outlineAsset)) sprites[1] = id;
                if (Everest.Content.TryGet("Graphics/Atlases/Gameplay/objects/lonnShrine/" + id + "cursor", out ModAsset cursorAsset)) sprites[2] = id;
                if (Everest.Content.TryGet("Graphics/Atlases/Gameplay/objects/lonnShrine/" + id + "selector", out ModAsset selectorAsset)) sprites[3] = id;
            }
            
            Add(shrine = new Image(GFX.Game["objects/lonnShrine/" + sprites[0] + "shrine"]));
            shrine.CenterOrigin();
            shrine.Position.Y = 4;
            
            Add(outline = new Image(GFX.Game["objects/lonnShrine/" + sprites[1] + "outline"]));
            outline.CenterOrigin();
            outline.Position.Y = -7;
            
            // i % 2 != j % 2 selects the four cells (0,1), (1,0), (1,2) and (2,1). These become
            // black copies offset by one pixel in each direction, which forms an outline around
            // the white cursor added next.
            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 3; j++)
                {
                    if (i % 2 != j % 2)
                    {
                        Add(cursorImages[i, j] = new Image(GFX.Game["objects/lonnShrine/" + sprites[2] + "cursor"]));
                        cursorImages[i, j].Color = Color.Black;
                        cursorImages[i, j].CenterOrigin();
                        cursorImages[i, j].Position = new Vector2(i - 1, -7 + j - 1);
                    }
                }
            }
            // Added after the outline copies, so it draws on top of them.
            Add(cursorImages[1, 1] = new Image(GFX.Game["objects/lonnShrine/" + sprites[2] + "cursor"]));
            cursorImages[1, 1].CenterOrigin();
            cursorImages[1, 1].Position.Y = -7;
        }

        /// <summary>
        /// Counts a solid as carrying the shrine when the shrine would touch it after moving one
        /// pixel down.
        /// </summary>
        private bool IsRiding(Solid solid)
        {
            return CollideCheckOutside(solid, Position + Vector2.UnitY);
        }

        /// <summary>
        /// Puts the player's camera back if the scene ends during control, then lets the canceller
        /// cancel the shrine.
        /// </summary>
        public override void SceneEnd(Scene scene)
        {
            if (currentProcess == CursorProcesses.Active && scene.Tracker.GetEntity<Player>() is Player player)
            {
                player.level.CameraOffset = prevCameraOffset;
                player.CameraAnchor = prevCameraAnchor;
                player.CameraAnchorLerp = prevCameraAnchorLerp;
            }
            canceller?.CancelShrine();
            base.SceneEnd(scene);
        }

        /// <summary>
        /// Same cleanup as SceneEnd; it also returns the player to the normal state, since the
        /// shrine's coroutine will no longer release them.
        /// </summary>
        public override void Removed(Scene scene)
        {
            if (currentProcess == CursorProcesses.Active && scene.Tracker.GetEntity<Player>() is Player player)
            {
                player.StateMachine.state = Player.StNormal;
                player.level.CameraOffset = prevCameraOffset;
                player.CameraAnchor = prevCameraAnchor;
                player.CameraAnchorLerp = prevCameraAnchorLerp;
            }
            canceller?.CancelShrine();
            base.Removed(scene);
        }

        public override void Added(Scene scene)
        {
            base.Added(scene);
            Add(talk = new TalkComponent(new Rectangle(-24, 8, 48, 8), new Vector2(0, -18), OnTalk));
            selectorEntity = new()
            {
                Depth = -2000000,
                Visible = false
            };
            // The selector texture is a 24x24 sheet cut into 8x8 cells, so cell (i, j) is the
            // bracket for that side or corner.
            MTexture sel = GFX.Game["objects/lonnShrine/" + sprites[3] + "selector"];
            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 3; j++)
                {
                    if (i != 1 || j != 1)
                    {
                        // The direction points from the centre toward the cell. For example, (2,
                        // 0) gives the vector (1, -1), an angle of -π/4, which is the top-right
                        // corner.
                        selectors[i, j] = new Selector
                        {
                            image = new Image(sel.GetSubtexture(i * 8, j * 8, 8, 8)),
                            direction = Calc.Angle(new Vector2(i - 1, j - 1)),
                            position = Vector2.Zero
                        };
                        selectors[i, j].image.CenterOrigin();
                        selectorEntity.Add(selectors[i, j].image);
                    }
                }
            }
            scene.Add(selectorEntity);
            cursor = new Entity()
            {
                Depth = -2000000,
                Visible = false
            };
            // Four black copies at angles 0, π/2, π and 3π/2, each one pixel out, outline the free
            // cursor the same way the shrine's own cursor is outlined.
            for (float angle = 0; angle < Math.PI * 2; angle += (float)(Math.PI / 2))
            {
                Image outline = new(GFX.Game["objects/lonnShrine/" + sprites[2] + "cursor"]);
                outline.CenterOrigin();
                outline.Color = Color.Black;
                outline.Position = Calc.AngleToVector(angle, 1f);
                cursor.Add(outline);
            }
            Image main = new(GFX.Game["objects/lonnShrine/" + sprites[2] + "cursor"]);
            main.CenterOrigin();
            cursor.Add(main);
            scene.Add(cursor);
        }

        /// <summary>
        /// Runs the two halves of the cursor state machine. With a target it handles selection,
        /// camera and input; without one it handles the return home and the idle animation. After
        /// that it applies the cursor easing and updates the selector brackets.
        /// </summary>
        public override void Update()
        {
            base.Update();
            Player player = SceneAs<Level>().Tracker.GetEntity<Player>();
            if (currentTarget != null)
            {
                bool prev = focused;
                // Holding Grab switches from choosing a block to sliding it; the sounds play only
                // on frames where this flips.
                focused = Input.Grab.Check && player != null;
                if (prev ^ focused)
                {
                    if (focused) Audio.Play("event:/game/05_mirror_temple/button_return");
                    else Audio.Play("event:/game/05_mirror_temple/button_depress");
                }
                // First frame of control: the cursor starts at the shrine and the camera is saved
                // before the code below overrides it.
                if (prevTarget == null)
                {
                    cursor.Position = Position + new Vector2(0, -7);
                    cursor.Depth = -2000000;
                    prevCameraOffset = player.level.CameraOffset;
                    prevCameraAnchor = player.CameraAnchor;
                    prevCameraAnchorLerp = player.CameraAnchorLerp;
                    for (int i = cursorImages.GetLowerBound(0); i <= cursorImages.GetUpperBound(0); i++)
                    {
                        for (int j = cursorImages.GetLowerBound(1); j <= cursorImages.GetUpperBound(1); j++)
                        {
                            if (cursorImages[i, j] != null) cursorImages[i, j].Visible = false;
                        }
                    }
                    cursor.Visible = true;
                }
                if (prevTarget != currentTarget)
                {
                    Audio.Play("event:/ui/main/whoosh_large_in");
                    // Without centerCursor the target is the block centre plus (8, 8). If the
                    // cursor sits 40 px left of that point, relativePosition starts at (-40, 0).
                    relativePosition = cursor.Position - (targetPosition = currentTarget.Center + (centerCursor ? Vector2.Zero : new Vector2(8, 8)));
                    moveDelay = 0.3f;
                }
                prevTarget = currentTarget;
                if (outlineAlpha < 1f) outlineAlpha += 0.05f;
                for (int i = 0; i < 3; i++)
                {
                    for (int j = 0; j < 3; j++)
                    {
                        if (i != 1 || j != 1)
                        {
                            // The minus 8 cancels the cursor's (8, 8) offset, so the brackets sit
                            // around the block itself. For a 32x24 block, cell (2, 2) targets (8,
                            // 4) from the cursor, which is the block's bottom-right corner.
                            selectors[i, j].target = new Vector2((currentTarget.Width / 2f) * (i - 1) - (centerCursor ? 0 : 8), (currentTarget.Height / 2f) * (j - 1) - (centerCursor ? 0 : 8));
                            // Each frame closes a third of the gap toward 0 px when focused and 4
                            // px when not, so the brackets pull in while Grab is held.
                            selectors[i, j].offset = Calc.Approach(selectors[i, j].offset, focused ? 0 : 4, Math.Abs(selectors[i, j].offset - (focused ? 0 : 4)) / 3f);
                        }
                    }
                }
                // Consuming Dash as well keeps the same press from also making the player dash.
                if (Input.MenuCancel.Pressed)
                {
                    Input.MenuCancel.ConsumePress();
                    Input.Dash.ConsumePress();
                    deactivating = true;
                }

                // A pending deactivation waits until no slide is running. Moving to Returning ends
                // the wait loop in Approach, whose ConcludeApproach clears currentTarget.
                if (deactivating && canMove)
                {
                    currentProcess = CursorProcesses.Returning;
                    deactivating = false;
                }

                else if (player != null)
                {
                    player.level.CameraOffset = Vector2.Zero;
                    // The anchor centres the 320x180 view on the block, adjusted by the block's
                    // Anchor and by offsetX and offsetY steps of 48 and 32 px. A lerp of one puts
                    // the camera fully on that anchor.
                    player.CameraAnchor = currentTarget.Center - new Vector2(320, 180) * 0.5f - currentTarget.Anchor + new Vector2(currentTarget.offsetX * 48, currentTarget.offsetY * 32);
                    player.CameraAnchorLerp = Vector2.One;
                    MoveAction(player);
                }
            }
            else
            {
                // Control has just ended: the cursor heads back to the shrine's cursor spot and
                // the saved camera values are restored.
                if (prevTarget != null)
                {
                    Audio.Play("event:/ui/main/whoosh_large_out");
                    relativePosition = cursor.Position - (targetPosition = Position + new Vector2(0, -7));
                    if (player != null)
                    {
                        player.level.CameraOffset = prevCameraOffset;
                        player.CameraAnchor = prevCameraAnchor;
                        player.CameraAnchorLerp = prevCameraAnchorLerp;
                    }
                }
                prevTarget = currentTarget;
                if (outlineAlpha > 0f) outlineAlpha -= 0.05f;
                // While Inactive the shrine cursor's width follows the sine. In other states it
                // closes a fifth of its gap to 1 each frame, so the flip settles out.
                if (currentProcess != CursorProcesses.Active)
                {
                    if (currentProcess == CursorProcesses.Inactive) oscillateSine.Update();
                    for (int i = cursorImages.GetLowerBound(0); i <= cursorImages.GetUpperBound(0); i++)
                    {
                        for (int j = cursorImages.GetLowerBound(1); j <= cursorImages.GetUpperBound(1); j++)
                        {
                            if (cursorImages[i, j] != null && cursorImages[i, j].Visible)
                            {
                                if (currentProcess == CursorProcesses.Inactive) cursorImages[i, j].Scale.X = oscillateSine.Value;
                                else cursorImages[i, j].Scale.X += (1 - cursorImages[i, j].Scale.X) / 5f;
                                // Keeps the width at least 0.1 either way, so the cursor never
                                // shrinks to an invisible line.
                                if (Math.Abs(cursorImages[i, j].Scale.X) < 0.1) cursorImages[i, j].Scale.X = cursorImages[i, j].Scale.X < 0 ? -0.1f : 0.1f;
                            }
                        }
                    }
                }
                for (int i = 0; i < 3; i++)
                {
                    for (int j = 0; j < 3; j++)
                    {
                        if (i != 1 || j != 1)
                        {
                            selectors[i, j].target = Vector2.Zero;
                            selectors[i, j].offset /= 3f;
                        }
                    }
                }
                // The return waits for any slide to end. Within 17 px (289 = 17²) the cursor drops
                // behind the shrine, and within 1 px the shrine goes back to idle.
                if (currentProcess == CursorProcesses.Returning && canMove)
                {
                    if (relativePosition.LengthSquared() < 289f) cursor.Depth = 8000;
                    if (relativePosition.LengthSquared() < 1)
                    {
                        currentProcess = CursorProcesses.Inactive;
                        // A new wave restarts the idle flip from full width, matching the scale
                        // the images were eased to.
                        oscillateSine = new SineWave(1f / 2f, (float)(Math.PI / 2));
                        for (int i = cursorImages.GetLowerBound(0); i <= cursorImages.GetUpperBound(0); i++)
                        {
                            for (int j = cursorImages.GetLowerBound(1); j <= cursorImages.GetUpperBound(1); j++)
                            {
                                if (cursorImages[i, j] != null) cursorImages[i, j].Visible = true;
                            }
                        }
                        cursor.Visible = false;
                        talk.Enabled = true;
                    }
                }
                else if (Input.MenuCancel.Pressed && currentProcess == CursorProcesses.Active)
                {
                    // Handles the case where control is Active with no target, which happens when
                    // GetTargets found no eligible block.
                    Input.MenuCancel.ConsumePress();
                    Input.Dash.ConsumePress();
                    currentProcess = CursorProcesses.Returning;
                }
            }
            // Each frame keeps 87.5% of the remaining offset, so a 64 px gap becomes 56, then 49,
            // and so on; it snaps to zero once its squared length falls below 0.1.
            if (currentProcess == CursorProcesses.Active || currentProcess == CursorProcesses.Returning)
            {
                if (relativePosition.LengthSquared() < 0.1f) relativePosition = Vector2.Zero;
                if (relativePosition == Vector2.Zero) cursor.Position = targetPosition;
                else cursor.Position = targetPosition + (relativePosition *= 0.875f);
            }
            // Talking is disabled while the formation backdrop is shown, so a second shrine cannot
            // start while one is in use.
            if (currentProcess == CursorProcesses.Inactive && player != null)
            {
                talk.Enabled = !player.level.FormationBackdrop.Display;
            }
            outline.Color = Color.White * outlineAlpha;
            // The brackets show only while the outline has some alpha, so they fade along with it
            // after control ends.
            if (selectorEntity.Visible = outlineAlpha > 0f)
            {
                selectorEntity.Position = cursor.Position;
                colorSine.Update();
                for (int i = 0; i < 3; i++)
                {
                    for (int j = 0; j < 3; j++)
                    {
                        if (i != 1 || j != 1)
                        {
                            // Each bracket closes an eighth of its distance to its target per
                            // frame, then is pushed outward along its direction by its offset.
                            selectors[i, j].position = Calc.Approach(selectors[i, j].position, selectors[i, j].target, Vector2.Distance(selectors[i, j].position, selectors[i, j].target) / 8f);
                            selectors[i, j].image.Position = selectors[i, j].position + Calc.AngleToVector(selectors[i, j].direction, selectors[i, j].offset);
                            ColorSelector(selectors[i, j]);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// With Grab held, a direction slides the current block one 8 px step if nothing blocks it.
        /// Without Grab, a fresh direction switches to another block.
        /// </summary>
        private void MoveAction(Player player)
        {
            if (Input.Aim.value.LengthSquared() > 0f && currentProcess == CursorProcesses.Active)
            {
                if (focused)
                {
                    if (moveDelay <= 0f && canMove)
                    {
                        Vector2 move = Input.GetAimVector(Facings.Right);
                        // Brings an eight-way diagonal such as (0.707, 0.707) up to about (1, 1),
                        // so each axis moves a whole 8 px cell.
                        if (move.X != 0f && move.Y != 0f) move *= (float)Math.Sqrt(2f);
                        bool found = CollisionCheck(currentTarget, move);
                        // For a diagonal, both axes are tested separately. If both are blocked,
                        // there is no move. If the diagonal or one axis is blocked, the move drops
                        // to a single axis, chosen by the block's verticalPriority and by which
                        // axis is free. If nothing is blocked, the move stays diagonal.
                        if (move.LengthSquared() > 1f)
                        {
                            bool checken = CollisionCheck(currentTarget, Calc.XComp(move));
                            bool checky = CollisionCheck(currentTarget, Calc.YComp(move));
                            if (checken && checky)
                            {
                                found = true;
                            }
                            else if (found || checken || checky)
                            {
                                found = false;
                                // With verticalPriority, the vertical step is used unless Y is
                                // blocked; without it, the horizontal step is used unless X is
                                // blocked.
                                if (currentTarget.verticalPriority) move = checky ? Calc.XComp(move) : Calc.YComp(move);
                                else move = checken ? Calc.YComp(move) : Calc.XComp(move);
                            }
                        }

                        // Diagonal slides take 0.065 s and straight ones take 0.05 s.
                        if (!found) Add(moveRoutine = new Coroutine(MoveRoutine(move, move.LengthSquared() > 1f ? 0.065f : 0.05f)));
                    }
                }
                else if (targets.Count > 1 && prevAim == Vector2.Zero) SwitchTargets();
            }
            // Stored after the check above, so SwitchTargets runs only on the frame the aim leaves
            // neutral.
            prevAim = Input.Aim.value;
            if (moveDelay > 0f) moveDelay -= Engine.DeltaTime;
        }

        /// <summary>
        /// Returns true when shifting the block by move times 8 px would collide with something or
        /// leave the level. The block's extensions and any shrines riding the block or its
        /// extensions are tested too, since MoveRoutine moves them together.
        /// </summary>
        private bool CollisionCheck(LonnBlock block, Vector2 move)
        {
            List<LonnShrine> isRiding = [];
            Rectangle bounds = block.Collider.Bounds;
            // Tiles, LonnBarriers and JumpThrus block the step whether or not they are tracked
            // solids.
            if (block.CollideCheck<SolidTiles>(block.Position + (move * 8)) || block.CollideCheck<LonnBarrier>(block.Position + (move * 8)) || block.CollideCheck<JumpThru>(block.Position + (move * 8))) return true;
            else
            {
                // Shrines carried by the block are collected rather than tested, because they move
                // with it; any other shrine in the way blocks.
                foreach (LonnShrine checkShrine in SceneAs<Level>().Tracker.GetEntities<LonnShrine>())
                {
                    if (block.staticMovers.Contains(checkShrine.Get<StaticMover>()))
                    {
                        isRiding.Add(checkShrine);
                    }
                    else if (block.CollideCheck(checkShrine, block.Position + (move * 8))) return true;
                }

                // The block's own extensions are skipped for the same reason, and the shrines they
                // carry join the riders.
                foreach (Solid checkSolid in SceneAs<Level>().Tracker.GetEntities<Solid>())
                {
                    if (checkSolid is LonnBlockExtension extension)
                    {
                        if (block.BlockExtensions.Contains(extension))
                        {
                            foreach (LonnShrine checkShrine in SceneAs<Level>().Tracker.GetEntities<LonnShrine>())
                            {
                                if (extension.staticMovers.Contains(checkShrine.Get<StaticMover>()))
                                {
                                    isRiding.Add(checkShrine);
                                }
                            }
                        }
                        else if (block.CollideCheck(extension, block.Position + (move * 8))) return true;
                    }
                    else if (block.CollideCheck(checkSolid, block.Position + (move * 8))) return true;
                }

                // Each extension is tested like the block. Solids in the same group, the
                // extension's Base and riding shrines are excluded, and the extension's bounds are
                // added to the group's rectangle.
                foreach (LonnBlockExtension extension in block.BlockExtensions)
                {
                    bounds = Rectangle.Union(bounds, extension.Collider.Bounds);
                    if (extension.CollideCheck<SolidTiles>(extension.Position + (move * 8)) || extension.CollideCheck<LonnBarrier>(extension.Position + (move * 8)) || extension.CollideCheck<JumpThru>(extension.Position + (move * 8))) return true;

                    foreach (Solid checkSolid in SceneAs<Level>().Tracker.GetEntities<Solid>())
                    {
                        if (!block.BlockExtensions.Contains(checkSolid) && extension.Base != checkSolid && extension.CollideCheck(checkSolid, extension.Position + (move * 8))) return true;
                    }

                    foreach (LonnShrine checkShrine in SceneAs<Level>().Tracker.GetEntities<LonnShrine>())
                    {
                        if (!isRiding.Contains(checkShrine) && extension.CollideCheck(checkShrine, extension.Position + (move * 8))) return true;
                    }
                }
                
                // Riding shrines are tested against everything except what they ride, the group's
                // extensions and the other riders.
                foreach (LonnShrine checkShrine in isRiding)
                {
                    bounds = Rectangle.Union(bounds, checkShrine.Collider.Bounds);
                    if (checkShrine.CollideCheck<SolidTiles>(checkShrine.Position + (move * 8)) || checkShrine.CollideCheck<LonnBarrier>(checkShrine.Position + (move * 8)) || checkShrine.CollideCheck<JumpThru>(checkShrine.Position + (move * 8))) return true;
                    
                    foreach (Solid checkSolid in SceneAs<Level>().Tracker.GetEntities<Solid>())
                    {
                        if (!checkSolid.staticMovers.Contains(checkShrine.Get<StaticMover>()) && !block.BlockExtensions.Contains(checkSolid) && checkShrine.CollideCheck(checkSolid, checkShrine.Position + (move * 8))) return true;
                    }
                    
                    foreach (LonnShrine otherShrine in SceneAs<Level>().Tracker.GetEntities<LonnShrine>())
                    {
                        if (!isRiding.Contains(otherShrine) && checkShrine.CollideCheck(otherShrine, checkShrine.Position + (move * 8))) return true;
                    }
                }

                // The combined rectangle, shifted by the rounded step, must lie wholly inside the
                // level. For example, a 16 px shift right of a group 8 px from the right edge
                // fails.
                bounds.Location += new Point((int)Math.Round(move.X * 8), (int)Math.Round(move.Y * 8));
                return bounds != Rectangle.Intersect(bounds, block.SceneAs<Level>().Bounds);
            }
        }

        /// <summary>
        /// Slides the block, its extensions and the cursor target by move times 8 px over duration
        /// seconds, with canMove false throughout.
        /// </summary>
        private IEnumerator MoveRoutine(Vector2 move, float duration)
        {
            canMove = false;
            float lerp = 0f;
            Vector2 LerpVector = Vector2.Zero;
            Vector2 origBlockPosition = currentTarget.Position;
            Vector2 origTargetPosition = targetPosition;

            while (lerp < 1f)
            {
                // Extensions are moved back by last frame's offset and then forward by the new
                // one, so each frame they sit at their start position plus LerpVector.
                foreach (LonnBlockExtension extension in currentTarget.BlockExtensions)
                {
                    extension.MoveTo(extension.Position - LerpVector);
                }
                // At 60 fps with a 0.05 s duration, lerp reaches 1 in three frames.
                lerp = Calc.Approach(lerp, 1f, Engine.DeltaTime / duration);
                LerpVector = lerp * move * 8f;
                currentTarget.MoveTo(origBlockPosition + LerpVector);
                targetPosition = origTargetPosition + LerpVector;
                foreach (LonnBlockExtension extension in currentTarget.BlockExtensions)
                {
                    extension.MoveTo(extension.Position + LerpVector);
                }
                yield return null;
            }
            if (currentTarget.global) currentTarget.UpdatePosition();
            canMove = true;
        }

        /// <summary>
        /// Chooses the block in the aimed direction with the lowest cost: squared distance plus e
        /// raised to 9 times the angle difference. Blocks more than 90° off the aim are ignored.
        /// </summary>
        private void SwitchTargets()
        {
            float angle = Calc.Angle(Input.Feather.value);
            float closest = 0; LonnBlock closestBlock = null;
            foreach (LonnBlock block in targets)
            {
                if (currentTarget != block)
                {
                    float score = Math.Abs(Calc.Angle(block.Center - currentTarget.Center) - angle);
                    // Wraps the difference into 0 to π. For example, angles of 3 and -3 differ by
                    // about 0.28, not 6.
                    if (score > Math.PI) score = (float)(Math.PI * 2) - score;
                    // A block 40 px straight ahead costs 1600 + 1. One 30 px away but 45° off
                    // costs about 900 + 1176, so the straight one wins.
                    if (score < Math.PI / 2 && (closestBlock == null || Vector2.DistanceSquared(currentTarget.Center, block.Center)
                        + Math.Exp(score * 9) < Vector2.DistanceSquared(currentTarget.Center, closestBlock.Center) + Math.Exp(closest * 9)))
                    { closest = score; closestBlock = block; }
                }
            }
            // The selection stays the same when no block lies within 90° of the aim.
            currentTarget = closestBlock ?? currentTarget;
        }

        /// <summary>
        /// The sine is offset by each bracket's angle, so the colour moves around the ring.
        /// Positive values blend toward color1 and negative ones toward color2, all scaled by
        /// outlineAlpha.
        /// </summary>
        private void ColorSelector(Selector selector)
        {
            float value = colorSine.ValueOffset(selector.direction);
            if (value > 0f) selector.image.Color = Color.Lerp(Color.White, color1, value) * outlineAlpha;
            else selector.image.Color = Color.Lerp(Color.White, color2, -value) * outlineAlpha;
        }

        /// <summary>
        /// Collects blocks that are active, carry no player and lie fully inside the level,
        /// together with all their extensions, and selects the one closest to the shrine.
        /// </summary>
        private void GetTargets(Player player)
        {
            foreach (LonnBlock block in SceneAs<Level>().Tracker.GetEntities<LonnBlock>())
            {
                if (!block.HasPlayerOnTop() && block.Active && Rectangle.Intersect(block.Collider.Bounds, player.level.Bounds) == block.Collider.Bounds)
                {
                    bool onScreen = true;
                    foreach (LonnBlockExtension extension in block.BlockExtensions)
                    {
                        if (extension.HasPlayerOnTop() || Rectangle.Intersect(extension.Collider.Bounds, player.level.Bounds) != extension.Collider.Bounds) onScreen = false;
                    }
                    if (onScreen)
                    {
                        targets.Add(block);
                        if (currentTarget == null) currentTarget = block;
                        else if (Vector2.DistanceSquared(Position, block.Center) < Vector2.DistanceSquared(Position, currentTarget.Center))
                            currentTarget = block;
                    }
                }
            }
        }

        /// <summary>
        /// Freezes the player at once; the coroutine does the rest of the approach.
        /// </summary>
        private void OnTalk(Player player)
        {
            player.StateMachine.State = Player.StDummy;
            Add(talkRoutine = new Coroutine(Approach(player)));
        }

        /// <summary>
        /// Locks the player, walks them under the shrine, sets the flag and shows the backdrop. It
        /// then hands control to Update by setting Active and waits until that state is left before
        /// releasing everything.
        /// </summary>
        private IEnumerator Approach(Player player)
        {
            player.StateMachine.State = Player.StDummy;
            player.StateMachine.Locked = true;
            player.ForceCameraUpdate = true;
            player.Add(canceller = new CancelShrineComponent(this));
            // Checked after each wait, so a player who died along the way is not put into control.
            yield return player.DummyWalkToExact((int)X, false);
            if (player.Dead) yield break;
            currentProcess = CursorProcesses.Preparing;

            if (flag != "")
                SceneAs<Level>().Session.SetFlag(flag);
            player.DummyAutoAnimate = false;
            player.Sprite.Play("lookUp");
            yield return 0.3f;
            if (player.Dead) yield break;
            Level level = player.level;
            if (level != null)
            {
                level.FormationBackdrop.Alpha = overlayAlpha;
                level.FormationBackdrop.Display = true;
            }
            GetTargets(player);
            // The loop exits when Update or a cancel moves the state on. ConcludeApproach then
            // clears the target, and Update treats that as the end of control.
            currentProcess = CursorProcesses.Active;
            while (currentProcess == CursorProcesses.Active) yield return null;
            ConcludeApproach(player);
        }

        /// <summary>
        /// Releases the player and the backdrop and clears the selection. Talking stays off until
        /// Update finishes the cursor's return.
        /// </summary>
        public void ConcludeApproach(Player player)
        {
            currentTarget = null;
            targets.Clear();
            SceneAs<Level>().Session.SetFlag(flag, false);
            talk.Enabled = false;
            SceneAs<Level>().FormationBackdrop.Display = false;
            if (player != null)
            {
                player.ForceCameraUpdate = false;
                player.StateMachine.Locked = false;
                player.StateMachine.State = Player.StNormal;
                player.Remove(player.Get<CancelShrineComponent>());
            }
        }

        /// <summary>
        /// A struct stored in an array: assigning through selectors[i, j] changes the array
        /// element, and a copy still shares the same Image.
        /// </summary>
        public struct Selector
        {
            public Image image;

            public Vector2 position;

            public Vector2 target;

            public float offset;

            public float direction;
        }

        /// <summary>
        /// A cancel or death request; Update applies it only once canMove is true.
        /// </summary>
        private bool deactivating = false;

        /// <summary>
        /// Marks the first Active shrine found for deactivation when the player dies.
        /// </summary>
        public static void onDie(Player self)
        {
            foreach (LonnShrine shrine in self.Scene.Tracker.GetEntities<LonnShrine>())
                if (shrine.currentProcess == CursorProcesses.Active)
                {
                    shrine.deactivating = true;
                    break;

                }
            return;
        }
    }
}
