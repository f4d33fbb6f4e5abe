// Stand-in for the Monocle engine core (written for this project from the mod's callers): maths
// helpers, easers, coroutines, sine waves, shakers, wigglers, state machines and the camera.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Monocle {
    public static class Calc {
        public static Random Random = new Random();
        private static readonly Stack<Random> randomStack = new();
        public static void PushRandom(int seed) { randomStack.Push(Random); Random = new Random(seed); }
        public static void PopRandom() => Random = randomStack.Pop();

        public static float NextFloat(this Random r) => (float)r.NextDouble();
        public static float NextFloat(this Random r, float max) => r.NextFloat() * max;
        public static float NextAngle(this Random r) => r.NextFloat() * MathHelper.TwoPi;
        public static bool Chance(this Random r, float chance) => r.NextFloat() < chance;
        public static T Choose<T>(this Random r, params T[] choices) => choices[r.Next(choices.Length)];
        public static float Range(this Random r, float min, float max) => min + r.NextFloat(max - min);

        public static float Approach(float val, float target, float maxMove) => val > target ? Math.Max(val - maxMove, target) : Math.Min(val + maxMove, target);
        public static Vector2 Approach(Vector2 val, Vector2 target, float maxMove) {
            if (maxMove == 0 || val == target) return val;
            var diff = target - val;
            return diff.Length() < maxMove ? target : val + Vector2.Normalize(diff) * maxMove;
        }
        public static float Clamp(float v, float min, float max) => Math.Min(Math.Max(v, min), max);
        public static float LerpClamp(float a, float b, float t) => MathHelper.Lerp(a, b, MathHelper.Clamp(t, 0, 1));
        public static float ToRad(this float deg) => deg * MathF.PI / 180f;
        public static float ToDeg(this float rad) => rad * 180f / MathF.PI;
        public static float Angle(this Vector2 v) => MathF.Atan2(v.Y, v.X);
        public static float Angle(Vector2 from, Vector2 to) => MathF.Atan2(to.Y - from.Y, to.X - from.X);
        public static Vector2 AngleToVector(float angle, float length) => new(MathF.Cos(angle) * length, MathF.Sin(angle) * length);
        public static float AngleDiff(float from, float to) {
            float d = to - from;
            while (d > MathF.PI) d -= MathHelper.TwoPi;
            while (d <= -MathF.PI) d += MathHelper.TwoPi;
            return d;
        }
        public static float AngleLerp(float from, float to, float t) => from + AngleDiff(from, to) * t;
        public static Vector2 SafeNormalize(this Vector2 v) => v == Vector2.Zero ? Vector2.Zero : Vector2.Normalize(v);
        public static Vector2 Rotate(this Vector2 v, float angle) => AngleToVector(v.Angle() + angle, v.Length());
        public static Vector2 XComp(this Vector2 v) => new(v.X, 0);
        public static Vector2 YComp(this Vector2 v) => new(0, v.Y);
        public static Vector2 Round(this Vector2 v) => new(MathF.Round(v.X), MathF.Round(v.Y));
        public static Vector2 FourWayNormal(this Vector2 v) {
            if (v == Vector2.Zero) return v;
            var a = AngleToVector(MathF.Round(v.Angle() / MathHelper.PiOver2) * MathHelper.PiOver2, 1f);
            return new Vector2(MathF.Round(a.X), MathF.Round(a.Y));
        }
        public static Vector2 EightWayNormal(this Vector2 v) {
            if (v == Vector2.Zero) return v;
            var a = AngleToVector(MathF.Round(v.Angle() / MathHelper.PiOver4) * MathHelper.PiOver4, 1f);
            return new Vector2(MathF.Abs(a.X) < 0.01f ? 0 : a.X, MathF.Abs(a.Y) < 0.01f ? 0 : a.Y);
        }
        public static Color HexToColor(string hex) {
            hex = hex.TrimStart('#');
            if (hex.Length < 6) return Color.White;
            return new Color(int.Parse(hex.Substring(0, 2), NumberStyles.HexNumber), int.Parse(hex.Substring(2, 2), NumberStyles.HexNumber), int.Parse(hex.Substring(4, 2), NumberStyles.HexNumber));
        }
        public static Color HexToColorWithAlpha(string hex) {
            var c = HexToColor(hex);
            hex = hex.TrimStart('#');
            if (hex.Length >= 8) c.A = (byte)int.Parse(hex.Substring(6, 2), NumberStyles.HexNumber);
            return c;
        }
        // "1,3-5,7" -> 1,3,4,5,7; "2*3" -> 2,2,2.
        public static int[] ReadCSVIntWithTricks(string csv) {
            var list = new List<int>();
            if (string.IsNullOrWhiteSpace(csv)) return list.ToArray();
            foreach (var raw in csv.Split(',')) {
                var p = raw.Trim();
                if (p.Contains('-') && !p.StartsWith("-")) {
                    var ab = p.Split('-');
                    int a = int.Parse(ab[0]), b = int.Parse(ab[1]);
                    for (int i = a; a <= b ? i <= b : i >= b; i += a <= b ? 1 : -1) list.Add(i);
                } else if (p.Contains('*')) {
                    var ab = p.Split('*');
                    for (int i = 0; i < int.Parse(ab[1]); i++) list.Add(int.Parse(ab[0]));
                } else list.Add(int.Parse(p));
            }
            return list.ToArray();
        }
    }

    public static class Ease {
        public delegate float Easer(float t);
        public static readonly Easer Linear = t => t;
        public static readonly Easer SineIn = t => -MathF.Cos(MathHelper.PiOver2 * t) + 1f;
        public static readonly Easer SineOut = t => MathF.Sin(MathHelper.PiOver2 * t);
        public static readonly Easer SineInOut = t => -MathF.Cos(MathF.PI * t) / 2f + 0.5f;
        public static readonly Easer QuadIn = t => t * t;
        public static readonly Easer QuadOut = Invert(QuadIn);
        public static readonly Easer QuadInOut = Follow(QuadIn, QuadOut);
        public static readonly Easer CubeIn = t => t * t * t;
        public static readonly Easer CubeOut = Invert(CubeIn);
        public static readonly Easer CubeInOut = Follow(CubeIn, CubeOut);
        public static readonly Easer QuintIn = t => t * t * t * t * t;
        public static readonly Easer QuintOut = Invert(QuintIn);
        public static readonly Easer QuintInOut = Follow(QuintIn, QuintOut);
        public static readonly Easer ExpoIn = t => MathF.Pow(2, 10 * (t - 1));
        public static readonly Easer ExpoOut = Invert(ExpoIn);
        public static readonly Easer ExpoInOut = Follow(ExpoIn, ExpoOut);
        public static readonly Easer BackIn = t => t * t * (2.70158f * t - 1.70158f);
        public static readonly Easer BackOut = Invert(BackIn);
        public static readonly Easer BackInOut = Follow(BackIn, BackOut);
        public static readonly Easer BigBackIn = t => t * t * (4f * t - 3f);
        public static readonly Easer BigBackOut = Invert(BigBackIn);
        public static readonly Easer BigBackInOut = Follow(BigBackIn, BigBackOut);
        public static readonly Easer ElasticIn = t => t == 0 || t == 1 ? t : -MathF.Pow(2, 10 * (t - 1)) * MathF.Sin((t - 1.075f) * MathHelper.TwoPi / 0.3f);
        public static readonly Easer ElasticOut = Invert(ElasticIn);
        public static readonly Easer ElasticInOut = Follow(ElasticIn, ElasticOut);
        public static readonly Easer BounceOut = t => {
            const float n = 7.5625f, d = 2.75f;
            if (t < 1 / d) return n * t * t;
            if (t < 2 / d) return n * (t -= 1.5f / d) * t + 0.75f;
            if (t < 2.5f / d) return n * (t -= 2.25f / d) * t + 0.9375f;
            return n * (t -= 2.625f / d) * t + 0.984375f;
        };
        public static readonly Easer BounceIn = Invert(BounceOut);
        public static readonly Easer BounceInOut = Follow(BounceIn, BounceOut);
        public static Easer Invert(Easer e) => t => 1f - e(1f - t);
        public static Easer Follow(Easer first, Easer second) => t => t <= 0.5f ? first(t * 2f) / 2f : second(t * 2f - 1f) / 2f + 0.5f;
    }

    public class SwapImmediately {
        public IEnumerator Inner;
        public SwapImmediately(IEnumerator inner) { Inner = inner; }
    }

    public class Coroutine : Component {
        public bool RemoveOnComplete = true;
        public bool UseRawDeltaTime;
        private readonly Stack<IEnumerator> stack = new();
        private float waitTimer;
        private bool ended;

        public Coroutine(IEnumerator functionCall, bool removeOnComplete = true) : base(true, false) { stack.Push(functionCall); RemoveOnComplete = removeOnComplete; }
        public Coroutine(bool removeOnComplete = true) : base(false, false) { RemoveOnComplete = removeOnComplete; }

        public override void Update() {
            ended = false;
            if (waitTimer > 0) { waitTimer -= UseRawDeltaTime ? Engine.RawDeltaTime : Engine.DeltaTime; return; }
            while (stack.Count > 0) {
                var now = stack.Peek();
                if (now.MoveNext() && !ended) {
                    switch (now.Current) {
                        case int i: waitTimer = i; return;
                        case float f: waitTimer = f; return;
                        case IEnumerator e: stack.Push(e); return;
                        case SwapImmediately s: stack.Push(s.Inner); continue;
                        default: return;
                    }
                }
                if (ended) return;
                stack.Pop();
                if (stack.Count == 0) {
                    Active = false;
                    if (RemoveOnComplete) RemoveSelf();
                }
            }
        }
        public void Cancel() { Active = false; waitTimer = 0; stack.Clear(); ended = true; }
        public void Replace(IEnumerator functionCall) { Active = true; waitTimer = 0; stack.Clear(); stack.Push(functionCall); ended = true; }
    }

    public class SineWave : Component {
        public float Frequency = 1f, Rate = 1f;
        public float Value { get; set; }
        public Action<float> OnUpdate;
        public bool UseRawDeltaTime;
        private float counter;
        public SineWave(float frequency = 1f, float offset = 0f) : base(true, false) { Frequency = frequency; Counter = offset; }
        public float Counter {
            get => counter;
            set { counter = (value + MathHelper.TwoPi * 1000f) % (MathHelper.TwoPi * 1000f); Value = MathF.Sin(counter); }
        }
        public override void Update() {
            Counter += MathHelper.TwoPi * Frequency * Rate * (UseRawDeltaTime ? Engine.RawDeltaTime : Engine.DeltaTime);
            OnUpdate?.Invoke(Value);
        }
        public float ValueOffset(float offset) => MathF.Sin(counter + offset);
        public SineWave Randomize() { Counter = Calc.Random.NextFloat() * MathHelper.TwoPi * 2f; return this; }
    }

    public class Shaker : Component {
        public Vector2 Value;
        public float Interval = 0.05f, Timer;
        public bool RemoveOnFinish, On;
        public Action<Vector2> OnShake;
        public Shaker(bool on = true, Action<Vector2> onShake = null) : base(true, false) { On = on; OnShake = onShake; }
        public void ShakeFor(float seconds, bool removeOnFinish) { On = true; Timer = seconds; RemoveOnFinish = removeOnFinish; }
        public override void Update() {
            if (On && Timer > 0) { Timer -= Engine.DeltaTime; if (Timer <= 0) { On = false; Value = Vector2.Zero; OnShake?.Invoke(Value); if (RemoveOnFinish) RemoveSelf(); return; } }
            if (On && Scene != null && Scene.OnInterval(Interval)) { Value = new Vector2(Calc.Random.Next(-1, 2), Calc.Random.Next(-1, 2)); OnShake?.Invoke(Value); }
        }
    }

    public class Wiggler : Component {
        public float Value { get; private set; }
        public bool StartZero, UseRawDeltaTime;
        private readonly float duration, frequency;
        private readonly Action<float> onChange;
        private float timer;
        /// <summary>
        /// The removeSelfOnFinish argument is ignored in this stub, so a finished wiggler only
        /// turns inactive, unlike Monocle, which removes a wiggler created with it from its entity
        /// once it stops.
        /// </summary>
        public Wiggler(float duration, float frequency, Action<float> onChange = null, bool start = false, bool removeSelfOnFinish = false) : base(false, false) {
            this.duration = duration; this.frequency = frequency; this.onChange = onChange;
            if (start) Start();
        }
        public static Wiggler Create(float duration, float frequency, Action<float> onChange = null, bool start = false, bool removeSelfOnFinish = false) => new(duration, frequency, onChange, start, removeSelfOnFinish);
        public void Start() { timer = 0; Active = true; }
        public void Stop() { Active = false; Value = 0; }
        public override void Update() {
            timer += Engine.DeltaTime;
            float t = MathHelper.Clamp(timer / duration, 0, 1);
            Value = MathF.Sin(timer * frequency * MathHelper.TwoPi) * (1 - t);
            onChange?.Invoke(Value);
            if (t >= 1) { Value = 0; Active = false; }
        }
    }

    public class StateMachine : Component {
        public bool ChangedStates, Log, Locked;
        public int PreviousState { get; private set; }
        public int state;
        private readonly Action[] begins, ends; private readonly Func<int>[] updates; private readonly Func<IEnumerator>[] coroutines;
        private readonly Coroutine currentCoroutine = new Coroutine(false);
        public StateMachine(int maxStates = 10) : base(true, false) {
            begins = new Action[maxStates]; ends = new Action[maxStates]; updates = new Func<int>[maxStates]; coroutines = new Func<IEnumerator>[maxStates];
            state = -1;
        }
        public int State {
            get => state;
            set {
                if (Locked || state == value) return;
                ChangedStates = true; PreviousState = state; state = value;
                if (PreviousState != -1) ends[PreviousState]?.Invoke();
                begins[state]?.Invoke();
                if (coroutines[state] != null) currentCoroutine.Replace(coroutines[state]()); else currentCoroutine.Cancel();
            }
        }
        public void ForceState(int toState) { if (state != toState) State = toState; else { ChangedStates = true; PreviousState = state; ends[state]?.Invoke(); begins[state]?.Invoke(); if (coroutines[state] != null) currentCoroutine.Replace(coroutines[state]()); else currentCoroutine.Cancel(); } }
        public void SetCallbacks(int state, Func<int> onUpdate, Func<IEnumerator> coroutine = null, Action begin = null, Action end = null) { updates[state] = onUpdate; coroutines[state] = coroutine; begins[state] = begin; ends[state] = end; }
        public override void Update() {
            ChangedStates = false;
            if (updates[state] != null) State = updates[state]();
            if (currentCoroutine.Active) currentCoroutine.Update();
        }
    }

    public class Camera {
        public Viewport Viewport;
        public Vector2 position;
        public Camera(int width, int height) { Viewport = new Viewport(0, 0, width, height); }
        public Vector2 Position { get => position; set => position = value; }
        public float X => position.X;
        public float Y => position.Y;
    }
}
