using System;
using Monocle;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using static On.Celeste.Player;

namespace Celeste.Mod.TorsaNix.Entities.Controllers
{
    [CustomEntity("TorsaNix/CameraCorrectionController")]
    [Tracked(false)]
    // Corrects camera so player doesn't see it zooming all over the place.
    public class CameraCorrectionController : Entity
    {
        private Vector2 prevAnchor = Vector2.Zero;

        internal static void Load()
        {
            On.Celeste.Player.Update += modUpdate;
        }

        internal static void Unload()
        {
            On.Celeste.Player.Update -= modUpdate;
        }

        private static void modUpdate(On.Celeste.Player.orig_Update orig, Player self)
        {
            // Captured before orig but not used afterwards.
            Vector2 previousCameraAnchor = self.level.Camera.position;
            orig(self);
            // State 18 is excluded, and the correction only applies while a controller exists in
            // the room.
            if ((self.InControl || self.ForceCameraUpdate) && self.StateMachine.state != 18 &&
                self.SceneAs<Level>().Tracker.GetEntity<CameraCorrectionController>() is CameraCorrectionController controller)
            {
                // If we are in control, we can update our camera to not be a giant mess
                Vector2 cameraAnchor = self.level.Camera.Position;
                Vector2 moveVector = Vector2.Zero;

                // Cameras like moving towards a number really close to their target, instead of the target itself
                if (cameraAnchor.X < self.CameraTarget.X)
                    moveVector.X = 0.99f;
                if (cameraAnchor.Y < self.CameraTarget.Y)
                    moveVector.Y = 0.99f;

                // Time to actually adjust the level's camera on a fadeout basis, the faster you are going, the higher you need to go
                float dashState = self.StateMachine.State == 20 ? 8f : 1f;
                // Frame-rate independent easing: 1 - 0.01^dt is about 0.074 at 60 fps, and with
                // the divisor of 8 in state 20 it is about 0.11.
                self.level.Camera.Position += moveVector * (1 - (float)Math.Pow((double)(0.01f / dashState), (double)Engine.DeltaTime));
            }
        }
    }
}
