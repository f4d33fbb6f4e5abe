// Stand-in for the game's input and Monocle's virtual input (written for this project from the mod's callers).
// The host feeds the keys held this frame (letters L R U D J X G T C) with MInput.SetKeys, then
// calls MInput.Update() once before Engine.Step(); a key is pressed when held now and not last frame.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Monocle;

namespace Monocle {
    public static class MInput {
        private static string next = "", held = "", last = "";
        public static void SetKeys(string heldKeys) => next = (heldKeys ?? "").ToUpperInvariant();
        public static bool Check(char key) => held.IndexOf(char.ToUpperInvariant(key)) >= 0;
        public static bool Pressed(char key) => Check(key) && last.IndexOf(char.ToUpperInvariant(key)) < 0;

        // Advances one frame: the keys set by SetKeys become the held keys, then every virtual input updates.
        public static void Update() {
            last = held; held = next;
            foreach (var input in VirtualInput.All.ToArray()) input.Update();
        }

        public static class Mouse {
            public static Vector2 Position;
        }
    }

    // The keys (letters) a virtual button follows; shared by reference, so a button built from
    // another's Binding follows the same keys.
    public class Binding {
        public string Keys;
        public Binding(string keys = "") { Keys = keys; }
        public bool Check() { foreach (char k in Keys) if (MInput.Check(k)) return true; return false; }
        public bool Pressed() { foreach (char k in Keys) if (MInput.Pressed(k)) return true; return false; }
    }

    public abstract class VirtualInput {
        internal static readonly List<VirtualInput> All = new();
        protected VirtualInput() { All.Add(this); }
        public void Deregister() => All.Remove(this);
        public abstract void Update();
    }

    public class VirtualButton : VirtualInput {
        public Binding Binding;
        public float BufferTime;
        private float bufferCounter;
        private bool pressedNow, consumed;

        public VirtualButton(Binding binding, int gamepadIndex, float bufferTime, float axisThreshold) {
            Binding = binding; BufferTime = bufferTime;
        }

        public override void Update() {
            consumed = false;
            bufferCounter -= Engine.DeltaTime;
            pressedNow = Binding.Pressed();
            if (pressedNow) bufferCounter = BufferTime;
        }
        public bool Check => Binding.Check();
        public bool Pressed => !consumed && (pressedNow || bufferCounter > 0f);
        public void ConsumePress() { bufferCounter = 0f; consumed = true; }
    }

    public class VirtualIntegerAxis : VirtualInput {
        public Binding Negative, Positive;
        public int Value;
        public VirtualIntegerAxis(Binding negative, Binding positive) { Negative = negative; Positive = positive; }
        public override void Update() {
            Value = (Positive.Check() ? 1 : 0) - (Negative.Check() ? 1 : 0);
        }
    }

    public class VirtualJoystick : VirtualInput {
        public Binding Up, Down, Left, Right;
        public Vector2 value;
        public VirtualJoystick(Binding up, Binding down, Binding left, Binding right) { Up = up; Down = down; Left = left; Right = right; }
        public override void Update() {
            value = new Vector2((Right.Check() ? 1 : 0) - (Left.Check() ? 1 : 0), (Down.Check() ? 1 : 0) - (Up.Check() ? 1 : 0)).SafeNormalize();
        }
    }
}

namespace Celeste {
    public enum RumbleStrength { Light, Medium, Strong, Climb }
    public enum RumbleLength { Short, Medium, Long, FullSecond }

    public static class Input {
        public static int Gamepad = 0;
        private static readonly Binding left = new("L"), right = new("R"), up = new("U"), down = new("D");
        public static readonly VirtualIntegerAxis MoveX = new(left, right);
        public static readonly VirtualIntegerAxis MoveY = new(up, down);
        public static readonly VirtualJoystick Aim = new(up, down, left, right);
        public static readonly VirtualJoystick Feather = new(up, down, left, right);
        public static readonly VirtualButton Jump = new(new Binding("J"), Gamepad, 0.08f, 0.2f);
        public static readonly VirtualButton Dash = new(new Binding("X"), Gamepad, 0.08f, 0.2f);
        public static readonly VirtualButton Grab = new(new Binding("G"), Gamepad, 0f, 0.2f);
        public static readonly VirtualButton Talk = new(new Binding("T"), Gamepad, 0.1f, 0.2f);
        public static readonly VirtualButton MenuCancel = new(new Binding("C"), Gamepad, 0f, 0.2f);

        // Eight-way aim from the held directions; the facing when none is held.
        public static Vector2 GetAimVector(Facings defaultFacing = Facings.Right) {
            Vector2 aim = Aim.value;
            if (aim == Vector2.Zero) return new Vector2((int)defaultFacing, 0f);
            return new Vector2(Math.Sign(aim.X), Math.Sign(aim.Y)).SafeNormalize();
        }

        public static void Rumble(RumbleStrength strength, RumbleLength length) { }
    }
}
