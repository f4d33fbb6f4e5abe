/*
 * Extension methods that turn a Celeste Decal into a moving, reacting or randomized decal. Each
 * Make method takes its default settings as parameters. When the decal is a RegistryDecal, it
 * overrides those defaults from the attribute entries whose registry name matches its own, such as
 * torsanix.rotate. It then attaches a component or a PostUpdateHook closure, and several methods
 * also apply a first-frame state so the decal looks right before that component first runs. Most
 * methods read decal.Scene or SceneAs<Level>(), so they must run after the decal has been added to
 * a Level.
 */
using Microsoft.Xna.Framework.Graphics;
using Celeste;
using MonoMod.RuntimeDetour;
using System;
using System.Collections.Generic;
using System.Linq;
using MonoMod.Utils;
using Celeste.Mod.TorsaNix.Entities;
using Celeste.Mod.TorsaNix.Entities.Utils;
using Microsoft.Xna.Framework;
using Monocle;
using MonoMod;
using Microsoft.Xna.Framework.Input;
using System.Xml.Linq;
using Celeste.Mod.TorsaNix.Registry.Components;

namespace Celeste.Mod.TorsaNix.ExtensionMethods
{
    /// <summary>
    /// Holds only static extension methods on Decal. None keeps state between calls; each call's
    /// settings live in the component or closure it attaches.
    /// </summary>
    public static class ExtensionMethods
    {
        


        /// <summary>
        /// Rotation settings come from the parameters, overridden by torsanix.rotate attributes.
        /// The Rotate component gets the settings plus the decal's current rotation and position as
        /// its starting point.
        /// </summary>
        public static void MakeRotate(this Decal decal, float speed, float addX, float addY, float addWind, float delay, bool canFlip, string flag)
        {

            // Plain Decals skip this pass and keep the caller's defaults. Entries are read in list
            // order, so a variable listed twice keeps its last value. Variable names that match no
            // case are ignored. float.Parse and bool.Parse throw on text they cannot read.
            if (decal is RegistryDecal newDecal)
            {
                foreach (var attribute in newDecal.attributeList)
                {
                    // Only this method's registry is read, so one decal can carry attributes for
                    // several effects side by side.
                    if (attribute.registry == "torsanix.rotate")
                    {
                        switch (attribute.variable)
                        {

                            case "speed":
                                // A trailing degree sign turns the value into radians, so "90°"
                                // becomes about 1.5708. Without the sign the number is used as
                                // radians directly.
                                if (attribute.value.EndsWith("°")) speed = Calc.ToRad(float.Parse(attribute.value.Remove(attribute.value.Length - 1)));
                                else speed = float.Parse(attribute.value);
                                break;

                            case "addX":
                                addX = float.Parse(attribute.value);
                                break;

                            case "addY":
                                addY = float.Parse(attribute.value);
                                break;

                            case "addWind":
                                addWind = float.Parse(attribute.value);
                                break;

                            case "delay":
                                delay = float.Parse(attribute.value);
                                break;

                            case "canFlip":
                                canFlip = bool.Parse(attribute.value);
                                break;

                            case "flag":
                                flag = attribute.value;
                                break;
                        };

                    }
                };
            };


            // A product below zero means the decal is mirrored on exactly one axis, for example
            // scale (-1, 1) gives -1. On such a decal the spin is reversed so it still looks the
            // same way round. Mirroring on both axes gives a positive product and leaves the speed
            // alone.
            if (canFlip && decal.Scale.X * decal.Scale.Y < 0) speed *= -1;
            // The current Rotation and Position are snapshot here, so later changes to the decal
            // do not move the component's start values.
            decal.Add(new Registry.Components.Rotate(speed, addX, addY, addWind, delay, flag, decal.Rotation, decal.Position));
        }


        /// <summary>
        /// Horizontal squash by a SineWave. The sine's frequency and phase can be set by
        /// attributes, and the decal's current X scale is passed on as the component's base width.
        /// </summary>
        public static void MakeOscillate(this Decal decal, SineWave sine, bool randomize, string updateFlag, string backPath, bool noFlip, float minWidth)
        {

            if (decal is RegistryDecal newDecal)
            {
                foreach (var attribute in newDecal.attributeList)
                {
                    if (attribute.registry == "torsanix.oscillate")
                    {
                        switch (attribute.variable)
                        {

                            case "speed":
                                sine.Frequency = float.Parse(attribute.value);
                                break;

                            case "offset":
                                // Phase is stored as (offset + 1) * π / 2. Offset 0 gives a
                                // counter of π/2, offset 1 gives π, and offset -1 gives 0. The
                                // same mapping is used by the pendulum, fade, wobble and depth
                                // change methods.
                                sine.Counter = (float.Parse(attribute.value) + 1) * (float)Math.PI / 2;
                                break;

                            case "randomize":
                                randomize = bool.Parse(attribute.value);
                                break;

                            case "updateFlag":
                                updateFlag = attribute.value;
                                break;

                            case "backPath":
                                backPath = attribute.value;
                                break;

                            case "noFlip":
                                noFlip = bool.Parse(attribute.value);
                                break;

                            case "minWidth":
                                minWidth = float.Parse(attribute.value);
                                break;
                        };

                    }
                };
            };


            // With randomize on, the component gets the result of sine.Randomize() instead of the
            // configured sine. The textures list and the unscaled X scale are handed over before
            // the scale is changed below.
            decal.Add(new Registry.Components.Oscillate(randomize ? sine.Randomize() : sine, updateFlag, backPath, noFlip, decal.scale.X, decal.textures, minWidth));

            // The first frame's width is applied at once from the sine's current value, which the
            // offset above may have moved. This happens after the original X scale has been read
            // for the component.
            decal.scale.X *= sine.Value;
            // Since | binds tighter than &&, this reads as (backPath set or noFlip on) and a
            // negative sine value. In that case the already scaled X is negated.
            if (backPath != "" | noFlip && sine.Value < 0) decal.scale.X *= -1;
        }



        /// <summary>
        /// Points the decal at a target by rotating it, or by flipping it on X or Y. The component
        /// gets the settings plus the current rotation and scale as its base. The block after the
        /// Add aims once right away, so the first drawn frame already faces the target.
        /// </summary>
        public static void MakeAim(this Decal decal, bool theo, string flag, bool flipX, bool flipY, string targetTag, bool input, float lerp)
        {

            if (decal is RegistryDecal newDecal)
            {
                foreach (var attribute in newDecal.attributeList)
                {
                    if (attribute.registry == "torsanix.aim")
                    {
                        switch (attribute.variable)
                        {

                            case "theo":
                                theo = bool.Parse(attribute.value);
                                break;

                            case "input":
                                input = bool.Parse(attribute.value);
                                break;

                            case "flag":
                                flag = attribute.value;
                                break;

                            case "flipX":
                                flipX = bool.Parse(attribute.value);
                                break;

                            case "flipY":
                                flipY = bool.Parse(attribute.value);
                                break;

                            case "targetTag":
                                targetTag = attribute.value;
                                break;

                            case "lerp":
                                lerp = float.Parse(attribute.value);
                                break;
                        };

                    }
                };
            };


            // The rotation and scale are read before the first-frame aim below changes them.
            decal.Add(new Registry.Components.Aim(theo, flag, flipX, flipY, input, targetTag, lerp, decal.Rotation, decal.scale));



            


            // The one-time aim runs only when no flag is set or the flag is on, and only when
            // input mode is off.
            if ((flag == "" || decal.SceneAs<Level>().Session.GetFlag(flag)) && !input)
            {
                // If no target entity exists, the target stays at the zero vector, so the decal
                // aims toward the level origin.
                Vector2 target = new Vector2();
                if (theo)
                {
                    TheoCrystal theo2 = decal.SceneAs<Level>().Tracker.GetEntity<TheoCrystal>();
                    if (theo2 != null) target = theo2.Center;
                }

                else if (targetTag != "")
                {
                    // Starts from the first tracked AimTarget of any tag. Each later one whose tag
                    // matches replaces it, so the last match wins. If none match, the first
                    // tracked target is kept.
                    AimTarget target2 = decal.SceneAs<Level>().Tracker.GetEntity<AimTarget>();
                    foreach (AimTarget target3 in decal.SceneAs<Level>().Tracker.GetEntities<AimTarget>())
                    {
                        if (target3.targetTag == targetTag) target2 = target3;
                    }
                    if (target2 != null) target = target2.Center;
                }
                else
                {
                    Player player = decal.SceneAs<Level>().Tracker.GetEntity<Player>();
                    if (player != null) target = player.Center;
                }


                // Flip mode and rotate mode exclude each other. With either flip on, the decal is
                // mirrored when the target lies left of or above its position, and its rotation is
                // not touched. Otherwise the direction's angle is added to the existing rotation.
                // A target at the decal's own position gives a zero direction and adds an angle of
                // 0.
                if (flipX | flipY)
                {
                    if (flipX && target.X < decal.Position.X) decal.scale.X *= -1;
                    if (flipY && target.Y < decal.Position.Y) decal.scale.Y *= -1;
                }
                else decal.Rotation += Calc.Angle(Calc.SafeNormalize(target - decal.Position));
            }
        }




        /// <summary>
        /// Swings the decal's rotation back and forth around its current rotation, driven by a
        /// SineWave.
        /// </summary>
        public static void MakePendulum(this Decal decal, SineWave sine, bool randomize, string updateFlag, float angle)
        {

            if (decal is RegistryDecal newDecal)
            {
                foreach (var attribute in newDecal.attributeList)
                {
                    if (attribute.registry == "torsanix.pendulum")
                    {
                        switch (attribute.variable)
                        {

                            case "speed":
                                sine.Frequency = float.Parse(attribute.value);
                                break;

                            case "offset":
                                sine.Counter = (float.Parse(attribute.value) + 1) * (float)Math.PI / 2;
                                break;

                            case "randomize":
                                randomize = bool.Parse(attribute.value);
                                break;

                            case "updateFlag":
                                updateFlag = attribute.value;
                                break;

                            case "angle":
                                // The attribute is the full swing in degrees, so it is halved to
                                // give the amplitude on each side. For example "90" becomes π/4,
                                // which is ±45 degrees.
                                angle = Calc.ToRad(float.Parse(attribute.value)) / 2;
                                break;
                        };

                    }
                };
            };


            // The current rotation is handed to the component as the centre of the swing before
            // the first-frame offset below is added.
            decal.Add(new Pendulum(randomize ? sine.Randomize() : sine, angle, updateFlag, decal.Rotation));


            // Applies the first frame's swing at once, so with sine value 1 and angle π/4 the
            // rotation grows by π/4.
            decal.Rotation += sine.Value * angle;
        }



        /// <summary>
        /// Replaces the decal's drawn image with a MoveImage built from the amount, lock state and
        /// the width and height values.
        /// </summary>
        public static void MakeMove(this Decal decal, float amount, bool locked, float width, float height)
        {

            if (decal is RegistryDecal newDecal)
            {
                foreach (var attribute in newDecal.attributeList)
                {
                    if (attribute.registry == "torsanix.move")
                    {
                        switch (attribute.variable)
                        {

                            case "amount":
                                amount = float.Parse(attribute.value);
                                break;

                            case "locked":
                                locked = bool.Parse(attribute.value);
                                break;

                            case "width":
                                width = float.Parse(attribute.value);
                                break;

                            case "height":
                                height = float.Parse(attribute.value);
                                break;
                        };

                    }
                };
            };


            // The new image is stored in decal.image and also added as a component, so the decal
            // draws through it.
            decal.Add(decal.image = new MoveImage(amount, locked, width, height));
        }


        /// <summary>
        /// Jitters the decal around its spawn position, with delay, area and optional flag taken
        /// from torsanix.shake attributes.
        /// </summary>
        public static void MakeShake(this Decal decal, float delay, float width, float height, string flag)
        {

            if (decal is RegistryDecal newDecal)
            {
                foreach (var attribute in newDecal.attributeList)
                {
                    if (attribute.registry == "torsanix.shake")
                    {
                        switch (attribute.variable)
                        {

                            case "delay":
                                delay = float.Parse(attribute.value);
                                break;

                            case "flag":
                                flag = attribute.value;
                                break;

                            case "width":
                                width = float.Parse(attribute.value);
                                break;

                            case "height":
                                height = float.Parse(attribute.value);
                                break;
                        };

                    }
                };
            };

            // Width and height are packed into one Vector2 for the component. The current position
            // is passed as the rest point.
            decal.Add(new Registry.Components.Shake(delay, new Vector2(width, height), flag, decal.Position));
        }


        /// <summary>
        /// Makes the decal follow the player each frame through a PostUpdateHook closure. The
        /// multipliers scale how far it moves from its placed spot, and the flags add hair offset,
        /// facing flips, copied sprite scale and placement before spawn.
        /// </summary>
        public static void MakePlayerAttach(this Decal decal, float offsetX, float offsetY, float multiplierX, float multiplierY, bool facing, bool hairOffset, bool copyScale, bool preSpawn, string flag)
        {

            if (decal is RegistryDecal newDecal)
            {
                foreach (var attribute in newDecal.attributeList)
                {
                    if (attribute.registry == "torsanix.playerAttach")
                    {
                        switch (attribute.variable)
                        {

                            case "offsetX":
                                offsetX = float.Parse(attribute.value);
                                break;

                            case "offsetY":
                                offsetY = float.Parse(attribute.value);
                                break;

                            case "multiplierX":
                                multiplierX = float.Parse(attribute.value);
                                break;

                            case "multiplierY":
                                multiplierY = float.Parse(attribute.value);
                                break;

                            case "flag":
                                flag = attribute.value;
                                break;

                            case "facing":
                                facing = bool.Parse(attribute.value);
                                break;

                            case "copyScale":
                                copyScale = bool.Parse(attribute.value);
                                break;

                            case "hairOffset":
                                hairOffset = bool.Parse(attribute.value);
                                break;

                            case "preSpawn":
                                preSpawn = bool.Parse(attribute.value);
                                break;
                        };

                    }
                };
            };



            // Placed scale and position are captured once. The closure measures from them every
            // frame, so its own writes never compound.
            Vector2 origScale = decal.Scale;
            Vector2 origPosition = decal.Position;
            decal.Add(new PostUpdateHook(delegate ()
            {

                // While the flag is off, the decal stays wherever it last was and is not returned
                // to its placed spot.
                if (flag == "" || decal.SceneAs<Level>().Session.GetFlag(flag))
                {
                    Player player = decal.SceneAs<Level>().Tracker.GetEntity<Player>();
                    // Without a player, the spawn point nearest the room's bottom-left corner is
                    // used.
                    Vector2 position = player != null ? player.Position : decal.SceneAs<Level>().Session.GetSpawnPoint(new Vector2(decal.SceneAs<Level>().Bounds.Left, decal.SceneAs<Level>().Bounds.Bottom));
                    position += new Vector2(offsetX, offsetY);
                    // With a player present, the decal is only moved when the player's state is
                    // not 14, or when preSpawn is on. Without a player it always moves, using the
                    // spawn point found above.
                    if (player == null || (player.StateMachine.state != 14 | preSpawn))
                    {
                        // Each axis is placed the multiplier's share of the way from the placed
                        // spot to the target. For example origin X 100, target X 140 and
                        // multiplier 0.5 give 100 + 40 * 0.5 = 120. A multiplier of 1 tracks the
                        // target exactly, and 0 pins the decal in place.
                        decal.Position.X = origPosition.X + (position.X - origPosition.X) * multiplierX;
                        decal.Position.Y = origPosition.Y + (position.Y - origPosition.Y) * multiplierY;

                        if (player != null && hairOffset)
                        {
                            // The sprite's hair offset is mirrored on X when the player faces
                            // left, so the decal follows the head from either side.
                            decal.Position.X += player.Facing == Facings.Right ? player.Sprite.HairOffset.X : player.Sprite.HairOffset.X * -1;
                            decal.Position.Y += player.Sprite.HairOffset.Y;
                        }

                        // Scale is reset to the placed value before the copy and flip steps.
                        // Without this, the facing flip would toggle every frame and copyScale
                        // would multiply up.
                        decal.scale = origScale;
                        if (player != null)
                        {
                            if (copyScale) decal.scale *= player.Sprite.Scale;
                            if (facing && player.Facing == Facings.Left) decal.scale = new Vector2(decal.scale.X * -1, decal.scale.Y);
                        }
                    }
                }

            }));




            // The TransitionUpdate tag keeps the hook running during room transitions, so the
            // decal keeps following then.
            decal.AddTag(Tags.TransitionUpdate);
        }


        /// <summary>
        /// Pins the decal to the camera each frame through a PostUpdateHook, with optional offsets
        /// and flag.
        /// </summary>
        public static void MakeCameraAttach(this Decal decal, float offsetX, float offsetY, string flag)
        {

            if (decal is RegistryDecal newDecal)
            {
                foreach (var attribute in newDecal.attributeList)
                {
                    if (attribute.registry == "torsanix.cameraAttach")
                    {
                        switch (attribute.variable)
                        {

                            case "offsetX":
                                offsetX = float.Parse(attribute.value);
                                break;

                            case "offsetY":
                                offsetY = float.Parse(attribute.value);
                                break;

                            case "flag":
                                flag = attribute.value;
                                break;
                        };

                    }
                };
            };


            decal.Add(new PostUpdateHook(delegate ()
            {
                if (flag == "" || decal.SceneAs<Level>().Session.GetFlag(flag))
                {
                    // The camera position is floored to whole pixels and shifted by 160 and 90,
                    // half of the 320 by 180 size the mouse mapping below scales against. With
                    // zero offsets and camera (400.7, 200.2), the decal sits at (560, 290).
                    decal.Position.X = (float)Math.Floor((decal.SceneAs<Level>().Camera.position.X)) + 160 + offsetX;
                    decal.Position.Y = (float)Math.Floor((decal.SceneAs<Level>().Camera.position.Y)) + 90 + offsetY;
                }
            }));




            decal.AddTag(Tags.TransitionUpdate);
        }




        /// <summary>
        /// Changes the decal's alpha, either over time with a SineWave between alphaFrom and
        /// alphaTo, or by the player's distance when either distance is above zero. The component
        /// gets the decal's current colour as its base.
        /// </summary>
        public static void MakeFade(this Decal decal, float alphaFrom, float alphaTo, string fadeFlag, SineWave sine, bool randomize, string updateFlag, float appearDistance, float disappearDistance, bool instant)
        {

            if (decal is RegistryDecal newDecal)
            {
                foreach (var attribute in newDecal.attributeList)
                {
                    if (attribute.registry == "torsanix.fade")
                    {
                        switch (attribute.variable)
                        {

                            case "speed":
                                sine.Frequency = float.Parse(attribute.value);
                                break;

                            case "offset":
                                sine.Counter = (float.Parse(attribute.value) + 1) * (float)Math.PI / 2;
                                break;

                            case "randomize":
                                randomize = bool.Parse(attribute.value);
                                break;

                            case "updateFlag":
                                updateFlag = attribute.value;
                                break;

                            case "alphaFrom":
                                alphaFrom = float.Parse(attribute.value);
                                break;

                            case "alphaTo":
                                alphaTo = float.Parse(attribute.value);
                                break;

                            case "fadeFlag":
                                fadeFlag = attribute.value;
                                break;

                            case "appearDistance":
                                appearDistance = float.Parse(attribute.value);
                                break;

                            case "disappearDistance":
                                disappearDistance = float.Parse(attribute.value);
                                break;

                            case "instant":
                                instant = bool.Parse(attribute.value);
                                break;
                        };

                    }
                };
            };

            // The colour is passed on before the first-frame scaling below, so the component keeps
            // the full, unfaded colour.
            decal.Add(new Registry.Components.Fade(alphaFrom, alphaTo, fadeFlag, randomize ? sine.Randomize() : sine, updateFlag, decal.Color, appearDistance, disappearDistance, instant));



            // Distance mode is used when the two distances sum above zero; otherwise the else
            // branch sets alpha from the sine as (from + to + v * (to - from)) / 2. That gives
            // alphaTo at v = 1, alphaFrom at v = -1 and the midpoint at v = 0, so from 0 to 1 with
            // v = 0 gives 0.5.
            if (appearDistance + disappearDistance > 0)
            {
                float distance = 0;
                // Without a player the distance stays 0, which counts as being right on top of the
                // decal.
                if (decal.Scene.Tracker.GetEntity<Player>() is Player player) distance = Vector2.Distance(player.Position, decal.Position);

                // Fade in on approach when appearDistance is the larger value. With appear 64 and
                // disappear 32: at distance 20 the decal is invisible, at 48 it is (48 - 32) / 32
                // = 0.5, and beyond 64 it keeps full colour.
                if (appearDistance > disappearDistance)
                {
                    if (distance < disappearDistance) decal.Color *= 0;
                    else if (distance <= appearDistance) decal.Color *= (distance - disappearDistance) / (appearDistance - disappearDistance);
                }
                else
                {
                    // The opposite case fades out on approach. With appear 32 and disappear 64: at
                    // 70 the decal is invisible, at 48 it is 1 - 16 / 32 = 0.5, and below 32 it
                    // keeps full colour.
                    if (distance > disappearDistance) decal.Color *= 0;
                    else if (distance >= appearDistance) decal.Color *= 1 - (distance - appearDistance) / (disappearDistance - appearDistance);
                }


            }
            else decal.Color *= (alphaFrom + alphaTo + sine.Value * (alphaTo - alphaFrom)) / 2;

            
        }




        /// <summary>
        /// Breathes the decal's scale by a SineWave, adding sine value times width to X and times
        /// height to Y around the current scale.
        /// </summary>
        public static void MakeWobble(this Decal decal, SineWave sine, bool randomize, string updateFlag, float width, float height)
        {

            if (decal is RegistryDecal newDecal)
            {
                foreach (var attribute in newDecal.attributeList)
                {
                    if (attribute.registry == "torsanix.wobble")
                    {
                        switch (attribute.variable)
                        {

                            case "speed":
                                sine.Frequency = float.Parse(attribute.value);
                                break;

                            case "offset":
                                sine.Counter = (float.Parse(attribute.value) + 1) * (float)Math.PI / 2;
                                break;

                            case "randomize":
                                randomize = bool.Parse(attribute.value);
                                break;

                            case "updateFlag":
                                updateFlag = attribute.value;
                                break;

                            case "width":
                                width = float.Parse(attribute.value);
                                break;

                            case "height":
                                height = float.Parse(attribute.value);
                                break;
                        };

                    }
                };
            };

            // The unchanged scale goes to the component as its base before the first-frame offset
            // is added below.
            decal.Add(new Registry.Components.Wobble(randomize ? sine.Randomize() : sine, new Vector2(width, height), updateFlag, decal.Scale));
            // With width 0.2, height 0 and sine value 1, a scale of (1, 1) becomes (1.2, 1) on the
            // first frame.
            decal.Scale += new Vector2(sine.Value * width, sine.Value * height);
        }



        /// <summary>
        /// Switches the decal's depth between depthFrom and depthTo, either over time by a SineWave
        /// or by which side of the player the decal is on.
        /// </summary>
        public static void MakeDepthChange(this Decal decal, float depthFrom, float depthTo, SineWave sine, bool randomize, string updateFlag, bool relativeX, bool relativeY)
        {

            if (decal is RegistryDecal newDecal)
            {
                foreach (var attribute in newDecal.attributeList)
                {
                    if (attribute.registry == "torsanix.depthChange")
                    {
                        switch (attribute.variable)
                        {

                            case "speed":
                                sine.Frequency = float.Parse(attribute.value);
                                break;

                            case "offset":
                                sine.Counter = (float.Parse(attribute.value) + 1) * (float)Math.PI / 2;
                                break;

                            case "randomize":
                                randomize = bool.Parse(attribute.value);
                                break;

                            case "updateFlag":
                                updateFlag = attribute.value;
                                break;

                            case "depthFrom":
                                depthFrom = float.Parse(attribute.value);
                                break;

                            case "depthTo":
                                depthTo = float.Parse(attribute.value);
                                break;

                            case "relativeX":
                                relativeX = bool.Parse(attribute.value);
                                break;

                            case "relativeY":
                                relativeY = bool.Parse(attribute.value);
                                break;
                        };

                    }
                };
            };

            // Relative modes use position instead of time, as from the registry handler.
            if (relativeX || relativeY) sine = null;

            decal.Add(new DepthChange(depthFrom, depthTo, randomize ? sine.Randomize() : sine, updateFlag, relativeX, relativeY));



            // In relative mode the first-frame depth is depthFrom when the decal lies right of the
            // player (relativeX) or below the player (relativeY only). Otherwise it is depthTo.
            // Without a player the depth is left unchanged. In timed mode a positive sine value
            // picks depthFrom.
            if (sine == null)
            {
                if (decal.Scene.Tracker.GetEntity<Player>() is Player player)
                {
                    if (relativeX) decal.Depth = (int)(decal.Position.X - player.Position.X > 0 ? depthFrom : depthTo);
                    else decal.Depth = (int)(decal.Position.Y - player.Position.Y > 0 ? depthFrom : depthTo);
                }
            }
            else decal.Depth = (int)(sine.Value > 0 ? depthFrom : depthTo);

        }


        /// <summary>
        /// Randomizes one decal when it is set up: whether it is shown, its frame, flips, shrink,
        /// tint and rotation, whether it gets a Randomize animation component, and its animation
        /// speed.
        /// </summary>
        public static void MakeRandom(this Decal decal, bool frame, bool flipX, bool flipY, string colors, int rotations, float shrink, float chance, bool seeded, bool animation, float animationSpeedFrom, float animationSpeedTo)
        {

            if (decal is RegistryDecal newDecal)
            {
                foreach (var attribute in newDecal.attributeList)
                {
                    if (attribute.registry == "torsanix.randomize")
                    {
                        switch (attribute.variable)
                        {
                            case "frame":
                                frame = bool.Parse(attribute.value);
                                break;

                            case "flipX":
                                flipX = bool.Parse(attribute.value);
                                break;

                            case "flipY":
                                flipY = bool.Parse(attribute.value);
                                break;

                            case "colors":
                                colors = attribute.value;
                                break;

                            case "rotations":
                                rotations = int.Parse(attribute.value);
                                break;

                            case "shrink":
                                shrink = float.Parse(attribute.value);
                                break;

                            case "chance":
                                chance = float.Parse(attribute.value);
                                break;

                            case "seeded":
                                seeded = bool.Parse(attribute.value);
                                break;

                            case "animation":
                                animation = bool.Parse(attribute.value);
                                break;

                            case "animationSpeedFrom":
                                animationSpeedFrom = float.Parse(attribute.value);
                                break;

                            case "animationSpeedTo":
                                animationSpeedTo = float.Parse(attribute.value);
                                break;
                        };
                    }
                };
            };



            // Seeded mode draws from the shared Calc.Random. Otherwise a fresh Random is used, so
            // results differ on each load.
            Random random = Calc.Random;
            if (!seeded) random = new Random();


            // The decal is hidden with probability 1 - chance, so chance 0.75 hides about a
            // quarter of decals. A hidden decal skips every other step.
            if (Calc.Chance(random, 1 - chance)) decal.Visible = false;

            else
            {

                if (frame)
                {
                    decal.animated = false;
                    // Stopping the animation keeps the chosen frame fixed. The pick is a float in
                    // [0, texture count), which the decal then uses as its frame index.
                    decal.frame = Calc.NextFloat(random, decal.textures.Count);
                }

                // Each axis flips on its own coin toss, so flipX and flipY together give four
                // equally likely orientations.
                if (flipX && Calc.Chance(random, 0.5f)) decal.scale.X *= -1;
                if (flipY && Calc.Chance(random, 0.5f)) decal.scale.Y *= -1;

                if (shrink > 0)
                {
                    // A shrink of 0.3 gives a uniform size factor between 0.7 and 1, applied to
                    // both axes so the decal keeps its proportions.
                    float size = 1 - Calc.NextFloat(random, shrink);

                    decal.scale.X *= size;
                    decal.scale.Y *= size;
                }

                // Colours are a comma list of hex values. Spaces are removed before splitting, and
                // one entry is chosen at random.
                if (colors != "") decal.Color = Calc.HexToColor(Calc.Choose(random, colors.Replace(" ", "").Split(',')));

                // Picks one of `rotations` evenly spaced angles.
                decal.Rotation += Calc.ToRad(random.Next(0, rotations) * (360f / rotations));

                // The Randomize component is only added when there is more than one texture to
                // switch between.
                if (animation && decal.textures.Count > 1) decal.Add(new Registry.Components.Randomize());

                // 12 on both ends means the speed is left as authored. Otherwise it falls between
                // the two, so from 6 and to 10 gives 6 up to 10. This draw uses Calc.Random
                // whatever `seeded` says.
                if (animationSpeedFrom != 12 || animationSpeedTo != 12) decal.AnimationSpeed = Math.Min(animationSpeedFrom, animationSpeedTo) + Calc.NextFloat(Calc.Random, Math.Abs(animationSpeedTo - animationSpeedFrom));



            }
        }




        /// <summary>
        /// Makes the decal persist across rooms with the Global tag, and removes it if a matching
        /// global decal already exists. Optional tags also let it update during transitions, while
        /// the level is frozen, or while paused.
        /// </summary>
        public static void MakeGlobal(this Decal decal, bool transitionUpdate, bool frozenUpdate, bool pauseUpdate, string name)
        {

            if (decal is RegistryDecal newDecal)
            {
                foreach (var attribute in newDecal.attributeList)
                {
                    if (attribute.registry == "torsanix.global")
                    {
                        switch (attribute.variable)
                        {
                            case "transitionUpdate":
                                transitionUpdate = bool.Parse(attribute.value);
                                break;

                            case "frozenUpdate":
                                frozenUpdate = bool.Parse(attribute.value);
                                break;

                            case "pauseUpdate":
                                pauseUpdate = bool.Parse(attribute.value);
                                break;

                            case "name":
                                name = attribute.value;
                                break;
                        };
                    }
                };
            };


            // One DecalList is shared by the scene. The first call creates it from every Decal
            // present at that moment, and later calls reuse the tracked one.
            DecalList decalList = decal.Scene.Tracker.GetEntity<DecalList>();
            if (decalList == null) decal.Scene.Add(decalList = new DecalList(decal.Scene.Entities.FindAll<Decal>()));
            // The Global component records the decal's original position, scale, colour, rotation,
            // textures and name. Later calls compare against these values instead of the live
            // ones, which other effects may have changed.
            decal.Add(new Registry.Components.Global(decal.Position, decal.Scale, decal.Color, decal.Rotation, decal.textures, name));



            Registry.Components.Global component;
            // Every other listed decal that already carries a Global component is checked. A
            // shared non-empty name counts as a duplicate. Without a name, all five original
            // values must match, and textures are compared by reference. On a match this decal
            // removes itself, so only the copy carried over from an earlier room stays.
            foreach (Decal decal2 in decalList.decalList)
            {
                if (decal2 != decal && (component = decal2.Get<Registry.Components.Global>()) != null)
                {
                    if (name != "" && component.Name == name) decal.RemoveSelf();
                    else if (decal.Position == component.OrigPosition && decal.Scale == component.OrigScale && decal.textures == component.OrigTextures && decal.Color == component.OrigColor && decal.Rotation == component.OrigRotation) decal.RemoveSelf();
                }
            }


            // The tags are added even when the decal removed itself above; the optional tags are
            // independent, so any mix of the three is possible.
            decal.AddTag(Tags.Global);
            if (transitionUpdate) decal.AddTag(Tags.TransitionUpdate);
            if (pauseUpdate) decal.AddTag(Tags.PauseUpdate);
            if (frozenUpdate) decal.AddTag(Tags.FrozenUpdate);

        }




        /// <summary>
        /// Animates the decal only under a flag. It can also be set to step a single frame, and the
        /// work is handed to the AnimateOnFlag component.
        /// </summary>
        public static void MakeAnimateOnFlag(this Decal decal, bool singleFrame, string flag)
        {

            if (decal is RegistryDecal newDecal)
            {
                foreach (var attribute in newDecal.attributeList)
                {
                    if (attribute.registry == "torsanix.animateOnFlag")
                    {
                        switch (attribute.variable)
                        {
                            case "singleFrame":
                                singleFrame = bool.Parse(attribute.value);
                                break;

                            case "flag":
                                flag = attribute.value;
                                break;
                        };
                    }
                };
            };

            decal.Add(new AnimateOnFlag(singleFrame, flag));
            // The decal's own animation is turned off after the component is attached, so the
            // decal does not advance frames on its own.
            decal.animated = false;
        }


        /// <summary>
        /// Pins the decal to the mouse cursor each frame through a PostUpdateHook, with optional
        /// offsets and flag, in level coordinates.
        /// </summary>
        public static void MakeMouseAttach(this Decal decal, float offsetX, float offsetY, string flag)
        {

            if (decal is RegistryDecal newDecal)
            {
                foreach (var attribute in newDecal.attributeList)
                {
                    if (attribute.registry == "torsanix.mouseAttach")
                    {
                        switch (attribute.variable)
                        {

                            case "offsetX":
                                offsetX = float.Parse(attribute.value);
                                break;

                            case "offsetY":
                                offsetY = float.Parse(attribute.value);
                                break;

                            case "flag":
                                flag = attribute.value;
                                break;
                        };

                    }
                };
            };


            decal.Add(new PostUpdateHook(delegate ()
            {
                if (flag == "" || decal.SceneAs<Level>().Session.GetFlag(flag))
                {

                    Camera camera = decal.SceneAs<Level>().Camera;

                    // The window-space mouse position is divided by 6 and scaled by viewport size
                    // over 320 (or 180 on Y), then floored and shifted by the camera. With mouse X
                    // 960 and a viewport width of 320, the result is 160 pixels right of the
                    // camera's left edge, plus offsetX.
                    decal.Position.X = (float)Math.Floor((double)(MInput.Mouse.Position.X / 6 * (camera.Viewport.Width / 320f))) + camera.position.X + offsetX;
                    decal.Position.Y = (float)Math.Floor((double)(MInput.Mouse.Position.Y / 6 * (camera.Viewport.Height / 180f))) + camera.position.Y + offsetY;
                }
            }));




            decal.AddTag(Tags.TransitionUpdate);
        }


        /// <summary>
        /// Spawns a separate plain Decal into the same scene at this decal's position plus offset,
        /// with its own texture, rotation, scale, depth and colour. The new decal is independent of
        /// this one afterward.
        /// </summary>
        public static void AddDecal(this Decal decal, string texture, float rotation, Vector2 scale, Vector2 offset, int depth, Color color)
        {
            decal.Scene.Add(new Decal(texture, decal.Position + offset, scale, depth, rotation, color));
        }



        /// <summary>
        /// Advances the decal's animation from its movement. The component gets the axis
        /// multipliers, a distance multiplier and the current position, which it uses as its
        /// starting point.
        /// </summary>
        public static void MakeAnimateOnMotion(this Decal decal, float multiplierX, float multiplierY, float distanceMultiplier, bool stopAnimation)
        {
            if (decal is RegistryDecal newDecal)
            {
                foreach (var attribute in newDecal.attributeList)
                {
                    if (attribute.registry == "torsanix.animateOnMotion")
                    {
                        switch (attribute.variable)
                        {

                            case "multiplierX":
                                multiplierX = float.Parse(attribute.value);
                                break;

                            case "multiplierY":
                                multiplierY = float.Parse(attribute.value);
                                break;

                            case "distanceMultiplier":
                                distanceMultiplier = float.Parse(attribute.value);
                                break;

                            case "stopAnimation":
                                stopAnimation = bool.Parse(attribute.value);
                                break;
                        };

                    }
                };
            };

            // With stopAnimation on, the decal's normal playback is stopped, so frames change only
            // through the component.
            if (stopAnimation) decal.AnimationSpeed = 0;
            // The frame is moved half a step before the component is added.
            decal.frame += 0.5f;
            decal.Add(new AnimateOnMotion(multiplierX, multiplierY, distanceMultiplier, decal.Position));
        }




        /// <summary>
        /// Turns the decal into something that can break into debris, using a debris texture,
        /// impact sound, source options (player or Badeline), a break flag and a disable option.
        /// </summary>
        public static void MakeDebrisSpawner(this Decal decal, MTexture path, string impactAudio, bool fromPlayer, bool fromBadeline, bool onlyDebris, string breakFlag, bool onDisable)
        {
            if (decal is RegistryDecal newDecal)
            {
                foreach (var attribute in newDecal.attributeList)
                {
                    if (attribute.registry == "torsanix.debris")
                    {
                        switch (attribute.variable)
                        {
                            case "texture":
                                // The texture attribute is looked up in the GFX.Game atlas by path
                                // and replaces the passed MTexture.
                                path = GFX.Game[attribute.value];
                                break;

                            case "impactAudio":
                                impactAudio = attribute.value;
                                break;

                            case "fromBadeline":
                                fromBadeline = bool.Parse(attribute.value);
                                break;

                            case "fromPlayer":
                                fromPlayer = bool.Parse(attribute.value);
                                break;

                            case "onlyDebris":
                                onlyDebris = bool.Parse(attribute.value);
                                break;

                            case "breakFlag":
                                breakFlag = attribute.value;
                                break;

                            case "onDisable":
                                onDisable = bool.Parse(attribute.value);
                                break;
                        };

                    }
                };
            };


            // In debris-only mode the decal itself is never drawn, and only its debris appears.
            if (onlyDebris) decal.Visible = false;
            // If the break flag is already set when the decal loads, it is removed and no spawner
            // is attached, so a broken decal stays gone when the room is entered again. Otherwise
            // the DebrisSpawner component is added with all settings.
            if (breakFlag != "" && decal.SceneAs<Level>().Session.GetFlag(breakFlag)) decal.RemoveSelf();
            else decal.Add(new DebrisSpawner(path, impactAudio, fromPlayer, fromBadeline, onlyDebris, breakFlag, onDisable));
        }


    }
}
