/*
 * Lets a map override the colour of trails for each entity type. Load hooks three TrailManager.Add
 * overloads, and Unload must remove the same hooks. Each hook passes the incoming colour through
 * ReplaceColor and calls the original with every other argument unchanged.
 */
using Monocle;
using Microsoft.Xna.Framework;
using Celeste.Mod.Entities;

namespace Celeste.Mod.TorsaNix.Entities.Controllers;

[CustomEntity("TorsaNix/TrailColorController")]
[Tracked(false)]
public class TrailColorController : Entity
{
  private string entityType;
  private Color color;

  internal static void Load()
  {
    On.Celeste.TrailManager.Add_Entity_Color_float += modAdd;
    On.Celeste.TrailManager.Add_Entity_Color_float_bool_bool += modAdd;
    On.Celeste.TrailManager.Add_Entity_Vector2_Color_float += modAdd;
  }

  internal static void Unload()
  {
    On.Celeste.TrailManager.Add_Entity_Color_float -= modAdd;
    On.Celeste.TrailManager.Add_Entity_Color_float_bool_bool -= modAdd;
    On.Celeste.TrailManager.Add_Entity_Vector2_Color_float -= modAdd;
  }

  public TrailColorController(EntityData data, Vector2 offset) : base(data.Position + offset)
  {
    this.entityType = data.Attr("entityType", "");
    // An empty colour attribute becomes Color.Transparent.
    this.color =
      data.Attr("color", "") == "" ?
      Color.Transparent :
      Calc.HexToColorWithAlpha(data.Attr("color", ""));
  }

  public static Color ReplaceColor(Entity entity, Color origColor)
  {
    // Entities outside a Level keep their original colour.
    if (entity.Scene is Level level)
    {
      foreach (TrailColorController adder in level.Tracker.GetEntities<TrailColorController>())
      {
        // The match is against the full type name, such as "Celeste.Player", and the first
        // matching controller in the tracker wins. entityType must name the exact runtime type; a
        // base type does not match.
        if (adder.entityType == entity.GetType().ToString())
        {
          return adder.color;
        }
      }
    }
    return origColor;
  }

  private static void modAdd(On.Celeste.TrailManager.orig_Add_Entity_Color_float orig, Entity entity, Color color, float duration)
  {
    orig(entity, ReplaceColor(entity, color), duration);
  }
  
  private static void modAdd(On.Celeste.TrailManager.orig_Add_Entity_Color_float_bool_bool orig, Entity entity, Color color, float duration, bool frozenUpdate, bool useRawDeltaTime)
  {
    orig(entity, ReplaceColor(entity, color), duration, frozenUpdate, useRawDeltaTime);
  }

  private static void modAdd(On.Celeste.TrailManager.orig_Add_Entity_Vector2_Color_float orig, Entity entity, Vector2 scale, Color color, float duration)
  {
    orig(entity, scale, ReplaceColor(entity, color), duration);
  }
}
