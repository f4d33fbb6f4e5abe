/*
 * Backdrop that draws a field of fading rhombus-shaped rays as raw coloured triangles. The
 * constructor reads sizes, colour, count and scroll factors from the map element and starts every
 * ray at a random point in its life. Update moves each ray, wraps its position around the camera
 * with parallax, fades it in and out over its life, dims it near the player and writes six
 * vertices per ray into a shared buffer. Render only submits that buffer.
 */
using Monocle;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using Celeste.Mod.Backdrops;

namespace Celeste.Mod.TorsaNix.Effects;

[CustomBackdrop("TorsaNix/RhombusGodrays")]
class RhombusGodrays : Backdrop
{
  private int rayCount;
  private VertexPositionColor[] vertices;
  private int vertexCount;
  private Color rayColor;
  private RomRay[] rays;
  private float fade;
  private float width;
  private float height;
  private int minSize, maxSize;
  private float scrollX, scrollY;
  public RhombusGodrays(BinaryPacker.Element data)
  {
    this.width = data.AttrInt("width_multiplier");
    this.height = data.AttrInt("height_multiplier");
    this.minSize = data.AttrInt("min_size");
    this.maxSize = data.AttrInt("max_size");
    this.rayColor = Calc.HexToColor(data.Attr("ray_color")) * data.AttrFloat("alpha");
    this.rayCount = data.AttrInt("ray_count");
    this.scrollX = data.AttrFloat("scroll_x");
    this.scrollY = data.AttrFloat("scroll_y");
    this.rays =  new RomRay[this.rayCount];
    // Each ray takes two triangles, six vertices in all, filled in by Update.
    this.vertices = new VertexPositionColor[6 * this.rayCount];
    this.UseSpritebatch = false;
    for (int index = 0; index < this.rays.Length; ++index)
    {
      this.rays[index].Reset(minSize, maxSize);
      // A random starting Percent staggers the rays so they do not all fade in together.
      this.rays[index].Percent = Calc.NextFloat(Calc.Random);
    }
  }

  public override void Update(Scene scene)
  {
    Level level = scene as Level;
    bool flag = this.IsVisible(level);
    // fade moves toward 1 while visible and toward 0 otherwise, at one unit per second, so a full
    // fade in or out takes one second.
    this.fade = Calc.Approach(this.fade, flag ? 1f : 0.0f, Engine.DeltaTime);
    this.Visible = (double) this.fade > 0.0;
    if (!this.Visible)
      return;
    Player entity = (Player)level.Tracker.GetEntity<Player>();
    Vector2 vector2_1 = new Vector2(this.width, 0.0f);
    Vector2 vector2_2 = new Vector2(0.0f, this.height);
    int num1 = 0;
    for (int index = 0; index < this.rays.Length; ++index)
    {
      if ((double) this.rays[index].Percent >= 1.0)
      {
        this.rays[index].Reset(minSize, maxSize);
      }
      this.rays[index].Percent += Engine.DeltaTime / this.rays[index].Duration;
      this.rays[index].Y += 8f * Engine.DeltaTime;
      float percent = this.rays[index].Percent;
      // Parallax wrap, for example with a 320-wide viewport the modulus is 384, and a ray at X 10
      // with camera X 500 and scrollX 0.5 gives 10 - 250 = -240, wrapped to 144, then 112 on
      // screen. Results span -32 to width + 32.
      float num2 = -32f + this.Mod(this.rays[index].X - level.Camera.X * this.scrollX, (float) ((double) level.Camera.Viewport.Width + 64.0));
      float num3 = -32f + this.Mod(this.rays[index].Y - level.Camera.Y * this.scrollY, (float) ((double) level.Camera.Viewport.Height + 64.0));
      float size = this.rays[index].Size;
      Vector2 vector2_3 = new Vector2((float) (int) num2, (float) (int) num3);
      // Brightness rises and falls over the ray's life: Percent 0.25 and 0.75 both give 0.5 before
      // easing, and Percent 0.5 gives full colour.
      Color color = this.rayColor * Ease.CubeInOut(Calc.Clamp(((double) percent < 0.5 ? percent : 1f - percent) * 2f, 0.0f, 1f)) * this.fade;
      if (entity != null)
      {
        float rhs = (vector2_3 + level.Camera.Position - entity.Position).Length();
        // Within 64 units of the player the ray dims linearly: distance 0 keeps 25% of the colour,
        // and distance 32 keeps 62.5%.
        if ((double) rhs < 64.0)
          color *= 0.25f + 0.75f * (rhs / 64f);
      }
      VertexPositionColor vertexPositionColor1 = new VertexPositionColor(new Vector3(vector2_3 + vector2_1 * size, 0.0f), color);
      VertexPositionColor vertexPositionColor2 = new VertexPositionColor(new Vector3(vector2_3 - vector2_2 * size, 0.0f), color);
      VertexPositionColor vertexPositionColor3 = new VertexPositionColor(new Vector3(vector2_3 + vector2_2 * size, 0.0f), color);
      VertexPositionColor vertexPositionColor4 = new VertexPositionColor(new Vector3(vector2_3 - vector2_1 * size, 0.0f), color);
      // Triangles (right, top, bottom) and (top, bottom, left) form the rhombus. The width and
      // height multipliers stretch its horizontal and vertical half-diagonals.
      this.vertices[num1++] = vertexPositionColor1;
      this.vertices[num1++] = vertexPositionColor2;
      this.vertices[num1++] = vertexPositionColor3;
      this.vertices[num1++] = vertexPositionColor2;
      this.vertices[num1++] = vertexPositionColor3;
      this.vertices[num1++] = vertexPositionColor4;
    }
    this.vertexCount = num1;
  }

  float Mod(float x, float m)
  {
    // C# % keeps the sign of x, so adding m and taking % again maps into [0, m): -240 mod 384
    // gives 144.
    return (x % m + m) % m;
  }

  public override void Render(Scene scene)
  {
    if (this.vertexCount <= 0 || (double) this.fade <= 0.0)
      return;
    GFX.DrawVertices<VertexPositionColor>(Matrix.Identity, this.vertices, this.vertexCount);
  }

  private struct RomRay
  {
    public float X;
    public float Y;
    public float Percent;
    public float Duration;
    public float Size;

    public void Reset(int minSize, int maxSize)
    {
      this.Percent = 0.0f;
      this.X = Calc.NextFloat(Calc.Random, 384f);
      this.Y = Calc.NextFloat(Calc.Random, 244f);
      // Each life lasts between 4 and 12 seconds.
      this.Duration = (float) (4.0 + (double) Calc.NextFloat(Calc.Random) * 8.0);
      // Next excludes maxSize, so sizes run from minSize to maxSize - 1.
      this.Size = Calc.Random.Next(minSize, maxSize);
    }
  }
}
