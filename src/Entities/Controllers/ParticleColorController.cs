/*
 * Recolours one of the game's shared particle types, chosen by the particleType attribute, using
 * the color and color2 attributes. On Added the controller saves the type's current two colours.
 * With no flag it applies its own colours at once; with a flag it applies them only while that
 * session flag is on, and Update switches between its colours and the saved ones whenever the flag
 * changes. Controllers on the same type coordinate through the tracker, so removal and scene end
 * put back the colours that were in place before the first of them arrived.
 */
using System.Collections.Generic;
using Monocle;
using Microsoft.Xna.Framework;
using Celeste.Mod.Entities;

namespace Celeste.Mod.TorsaNix.Entities.Controllers;

[CustomEntity("TorsaNix/ParticleColorController")]
[Tracked(false)]
public class ParticleColorController : Entity
{
  private ParticleType targetType;
  private Color color;
  private Color color2;
  private Color prevColor;
  private Color prevColor2;
  private string flag;
  private bool prevFlag;
  public ParticleColorController(EntityData data, Vector2 offset) : base(data.Position + offset)
  {
    Dictionary<string, ParticleType> dict = MakeDict();
    // The key must match an entry built by MakeDict; an unknown or missing key makes the indexer
    // throw KeyNotFoundException in the constructor.
    this.targetType = dict[data.Attr("particleType", "")];
    // An empty colour attribute gives Color.Transparent; it does not keep the type's original
    // colour.
    this.color =
      data.Attr("color", "") == "" ?
      Color.Transparent :
      Calc.HexToColorWithAlpha(data.Attr("color", ""));
    this.color2 =
      data.Attr("color2", "") == "" ?
      Color.Transparent :
      Calc.HexToColorWithAlpha(data.Attr("color2", ""));
    this.flag = data.Attr("flag", "");
  }

  public override void Added(Scene scene)
  {
    // Saved before recolouring. If another controller has already recoloured this type, these are
    // that controller's colours, which is why Removed hands its originals on to later controllers.
    this.prevColor = this.targetType.Color;
    this.prevColor2 = this.targetType.Color2;
    // Outside a Level the flag reads as off.
    this.prevFlag = scene is Level && (scene as Level).Session.GetFlag(this.flag);
    // With no flag the recolour lasts for the controller's whole life; Update never reverts it.
    if (this.flag == "" || this.prevFlag)
    {
      this.targetType.Color2 = this.color2;
      this.targetType.Color = this.color;
    } 
    base.Added(scene);
  }

  public override void Update()
  {
    if (this.flag != "")
    {
      bool newFlag = this.SceneAs<Level>().Session.GetFlag(this.flag);
      // Only flag changes write to the type, so colours set elsewhere between changes are left
      // alone.
      if (newFlag != this.prevFlag)
      {
        if (newFlag)
        {
          this.targetType.Color = this.color;
          this.targetType.Color2 = this.color2;
        }
        else
        {
          // Flag turned off: restore the colours saved in Added, or the ones handed down by an
          // earlier controller's Removed.
          this.targetType.Color = this.prevColor;
          this.targetType.Color2 = this.prevColor2;
        }
        this.prevFlag = newFlag;
      }
    }
    base.Update();
  }

  /// <summary>
  /// If another controller still targets the same type, this one does not restore, and those added
  /// after it inherit its saved originals (an earlier one keeps its own). That way the last
  /// controller to leave puts back the colours from before the first one arrived.
  /// </summary>
  public override void Removed(Scene scene)
  {
    bool noPrev = false;
    bool after = false;
    foreach (ParticleColorController controller in scene.Tracker.GetEntities<ParticleColorController>())
    {
      // after becomes true once this controller is reached, so only the controllers listed after
      // it in the tracker receive its saved originals.
      if (controller == this)
        after = true;
      else if (controller.targetType == this.targetType)
      {
        noPrev = true;
        if (after)
        {
          controller.prevColor = this.prevColor;
          controller.prevColor2 = this.prevColor2;
        }
      }
    }
    // Restore only when no other controller still targets the type; otherwise the remaining
    // controller's recolour stays active.
    if (!noPrev)
    {
      this.targetType.Color = this.prevColor;
      this.targetType.Color2 = this.prevColor2;
    }
    base.Removed(scene);
  }

  /// <summary>
  /// On scene end the earliest controller on the type restores the originals it saved, so the
  /// shared type is not left recoloured in the next scene; later ones saved an earlier recolour.
  /// </summary>
  public override void SceneEnd(Scene scene)
  {
    foreach (ParticleColorController controller in scene.Tracker.GetEntities<ParticleColorController>())
    {
      // Only the first tracked controller on this type matters; the loop stops there whether or
      // not that controller is this one.
      if (controller.targetType == this.targetType)
      {
        if (controller == this)
        {
          this.targetType.Color = this.prevColor;
          this.targetType.Color2 = this.prevColor2;
        }
        break;
      }
    }
    base.SceneEnd(scene);
  }

  /// <summary>
  /// Builds the key-to-type table anew for each controller. The values are the game's static
  /// ParticleType objects themselves, so writing Color on targetType changes the particles of every
  /// entity that emits that type. Adding a duplicate key would throw ArgumentException.
  /// </summary>
  public Dictionary<string, ParticleType> MakeDict()
  {
    Dictionary<string, ParticleType> dictionary = new Dictionary<string, ParticleType>();
    dictionary.Add("SwitchGate.P_Behind", SwitchGate.P_Behind);
    dictionary.Add("Dust", ParticleTypes.Dust);
    dictionary.Add("SparkyDust", ParticleTypes.SparkyDust);
    dictionary.Add("Booster.P_Burst", Booster.P_Burst);
    dictionary.Add("Booster.P_Appear", Booster.P_Appear);
    dictionary.Add("Booster.P_BurstRed", Booster.P_BurstRed);
    dictionary.Add("Booster.P_RedAppear", Booster.P_RedAppear);
    dictionary.Add("Strawberry.P_WingsBurst", Strawberry.P_WingsBurst);
    dictionary.Add("Strawberry.P_Glow", Strawberry.P_Glow);
    dictionary.Add("Strawberry.P_GhostGlow", Strawberry.P_GhostGlow);
    dictionary.Add("Strawberry.P_GoldGlow", Strawberry.P_GoldGlow);
    dictionary.Add("Strawberry.P_MoonGlow", Strawberry.P_MoonGlow);
    dictionary.Add("Cloud.P_Cloud", Cloud.P_Cloud);
    dictionary.Add("Cloud.P_FragileCloud", Cloud.P_FragileCloud);
    dictionary.Add("Refill.P_Shatter", Refill.P_Shatter);
    dictionary.Add("Refill.P_Glow", Refill.P_Glow);
    dictionary.Add("Refill.P_Regen", Refill.P_Regen);
    dictionary.Add("Refill.P_ShatterTwo", Refill.P_ShatterTwo);
    dictionary.Add("Refill.P_GlowTwo", Refill.P_GlowTwo);
    dictionary.Add("Refill.P_RegenTwo", Refill.P_RegenTwo);
    dictionary.Add("Key.P_Shimmer", Key.P_Shimmer);
    dictionary.Add("Key.P_Insert", Key.P_Insert);
    dictionary.Add("Key.P_Collect", Key.P_Collect);
    dictionary.Add("CrystalDebris.P_Dust", CrystalDebris.P_Dust);
    dictionary.Add("Bumper.P_Ambience", Bumper.P_Ambience);
    dictionary.Add("Bumper.P_Launch", Bumper.P_Launch);
    dictionary.Add("Bumper.P_FireAmbience", Bumper.P_FireAmbience);
    dictionary.Add("Bumper.P_FireHit", Bumper.P_FireHit);
    dictionary.Add("FallingBlock.P_FallDustB", FallingBlock.P_FallDustB);
    dictionary.Add("FallingBlock.P_LandDust", FallingBlock.P_LandDust);
    dictionary.Add("BirdNPC.P_Feather", BirdNPC.P_Feather);
    dictionary.Add("FlingBird.P_Feather", FlingBird.P_Feather);
    dictionary.Add("Chimney", ParticleTypes.Chimney);
    dictionary.Add("TouchSwitch.P_Fire", TouchSwitch.P_Fire);
    dictionary.Add("TouchSwitch.P_FireWhite", TouchSwitch.P_FireWhite);
    dictionary.Add("FireBall.P_FireTrail", FireBall.P_FireTrail);
    dictionary.Add("FireBall.P_IceTrail", FireBall.P_IceTrail);
    dictionary.Add("FireBall.P_IceBreak", FireBall.P_IceBreak);
    dictionary.Add("BladeTrackSpinner.P_Trail", BladeTrackSpinner.P_Trail);
    dictionary.Add("CrushBlock.P_Activate", CrushBlock.P_Activate);
    dictionary.Add("CrushBlock.P_Crushing", CrushBlock.P_Crushing);
    dictionary.Add("CrushBlock.P_Impact", CrushBlock.P_Impact);
    dictionary.Add("SwapBlock.P_Move", SwapBlock.P_Move);
    dictionary.Add("Water.P_Splash", Water.P_Splash);
    dictionary.Add("WaterInteraction.P_Drip", WaterInteraction.P_Drip);
    dictionary.Add("Glider.P_Glide", Glider.P_Glide);
    dictionary.Add("Glider.P_Glow", Glider.P_Glow);
    dictionary.Add("Glider.P_GlideUp", Glider.P_GlideUp);
    dictionary.Add("Glider.P_Platform", Glider.P_Platform);
    dictionary.Add("Glider.P_Expand", Glider.P_Expand);
    dictionary.Add("ZipMover.P_Sparks", ZipMover.P_Sparks);
    dictionary.Add("ZipMover.P_Scrape", ZipMover.P_Scrape);
    dictionary.Add("CrumblePlatform.P_Crumble", CrumblePlatform.P_Crumble);
    dictionary.Add("MoveBlock.P_Activate", MoveBlock.P_Activate);
    dictionary.Add("MoveBlock.P_Break", MoveBlock.P_Break);
    dictionary.Add("MoveBlock.P_Move", MoveBlock.P_Move);
    dictionary.Add("HeartGem.P_BlueShine", HeartGem.P_BlueShine);
    dictionary.Add("HeartGem.P_RedShine", HeartGem.P_RedShine);
    dictionary.Add("HeartGem.P_GoldShine", HeartGem.P_GoldShine);
    dictionary.Add("HeartGem.P_FakeShine", HeartGem.P_FakeShine);
    return dictionary;
  }
}
