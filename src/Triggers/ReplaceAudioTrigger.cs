/*
 * Redirects Audio.Play calls from one event path to another while the session holds a replacement
 * for that path. Entering the trigger records or removes a pair in the module session's
 * AudioEventReplacements. Five hooks on Audio.Play overloads look up each requested path in that
 * dictionary. Replacements take effect only after Load has installed the hooks, and Unload removes
 * the same five.
 */
using Celeste;
using Celeste.Mod.Entities;
using Celeste.Mod.TorsaNix.Module;
using FMOD.Studio;
using Microsoft.Xna.Framework;
using Monocle;
using System.Collections.Generic;

namespace Celeste.Mod.TorsaNix.Triggers;

[CustomEntity("TorsaNix/ReplaceAudioTrigger")]
class ReplaceAudioTrigger : Trigger
{
    private string eventFrom;
    private string eventTo;

    /// <summary>
    /// All five hooks apply the same rule, so a replacement works through whichever of these
    /// overloads plays the sound.
    /// </summary>
    public static void Load()
    {
        On.Celeste.Audio.Play_string += modPlayString;
        On.Celeste.Audio.Play_string_string_float += modPlayStringStringFloat;
        On.Celeste.Audio.Play_string_Vector2 += modPlayStringVector2;
        On.Celeste.Audio.Play_string_Vector2_string_float += modPlayStringVector2StringFloat;
        On.Celeste.Audio.Play_string_Vector2_string_float_string_float += modPlayStringVector2StringFloatStringFloat;
    }

    public static void Unload()
    {
        On.Celeste.Audio.Play_string -= modPlayString;
        On.Celeste.Audio.Play_string_string_float -= modPlayStringStringFloat;
        On.Celeste.Audio.Play_string_Vector2 -= modPlayStringVector2;
        On.Celeste.Audio.Play_string_Vector2_string_float -= modPlayStringVector2StringFloat;
        On.Celeste.Audio.Play_string_Vector2_string_float_string_float -= modPlayStringVector2StringFloatStringFloat;
    }

    public ReplaceAudioTrigger(EntityData data, Vector2 offset) : base(data, offset)
    {
        eventFrom = data.Attr("eventFrom", "");
        eventTo = data.Attr("eventTo", "");
    }

    public override void OnEnter(Player player)
    {
        // Any existing entry for eventFrom is removed first, because Dictionary.Add throws on a
        // duplicate key. An empty eventTo only removes the entry, which restores the original
        // event.
        if (eventTo == "" || TorsaNixModule.Session.AudioEventReplacements.ContainsKey(eventFrom))
        {
            TorsaNixModule.Session.AudioEventReplacements.Remove(eventFrom);
        }
        // Example: a trigger with eventFrom A and eventTo B maps A to B. A later trigger with A
        // and C replaces that mapping, and one with A and an empty eventTo clears it.
        if (eventTo != "")
        {
            TorsaNixModule.Session.AudioEventReplacements.Add(eventFrom, eventTo);
        }
    }

    private static EventInstance modPlayString(On.Celeste.Audio.orig_Play_string orig, string path)
    {
        // The path is replaced only while the scene is a Level and the session dictionary is
        // non-null and contains the path. In every other case the call passes through unchanged.
        if (Engine.Scene is Level level &&
            TorsaNixModule.Session.AudioEventReplacements is Dictionary<string, string> replacements &&
            replacements.ContainsKey(path))
        {
            // The replacement goes straight to orig and is not looked up again. With A mapped to B
            // and B mapped to C, playing A plays B.
            return orig(replacements[path]);
        }
        return orig(path);
    }

    /// <summary>
    /// Same rule as modPlayString, passing the parameter name and value through unchanged.
    /// </summary>
    private static EventInstance modPlayStringStringFloat(On.Celeste.Audio.orig_Play_string_string_float orig, string path, string param, float value)
    {
        if (Engine.Scene is Level level &&
            TorsaNixModule.Session.AudioEventReplacements is Dictionary<string, string> replacements &&
            replacements.ContainsKey(path))
        {
            return orig(replacements[path], param, value);
        }
        return orig(path, param, value);
    }

    /// <summary>
    /// Same rule as modPlayString, passing the position through unchanged.
    /// </summary>
    private static EventInstance modPlayStringVector2(On.Celeste.Audio.orig_Play_string_Vector2 orig, string path, Vector2 position)
    {
        if (Engine.Scene is Level level &&
            TorsaNixModule.Session.AudioEventReplacements is Dictionary<string, string> replacements &&
            replacements.ContainsKey(path))
        {
            return orig(replacements[path], position);
        }
        return orig(path, position);
    }

    /// <summary>
    /// Same rule as modPlayString, passing the position, parameter name and value through
    /// unchanged.
    /// </summary>
    private static EventInstance modPlayStringVector2StringFloat(On.Celeste.Audio.orig_Play_string_Vector2_string_float orig, string path, Vector2 position, string param, float value)
    {
        if (Engine.Scene is Level level &&
            TorsaNixModule.Session.AudioEventReplacements is Dictionary<string, string> replacements &&
            replacements.ContainsKey(path))
        {
            return orig(replacements[path], position, param, value);
        }
        return orig(path, position, param, value);
    }

    /// <summary>
    /// Same rule as modPlayString, passing the position and both parameter pairs through unchanged.
    /// </summary>
    private static EventInstance modPlayStringVector2StringFloatStringFloat(On.Celeste.Audio.orig_Play_string_Vector2_string_float_string_float orig,
        string path, Vector2 position, string param, float value, string param2, float value2)
    {
        if (Engine.Scene is Level level &&
            TorsaNixModule.Session.AudioEventReplacements is Dictionary<string, string> replacements &&
            replacements.ContainsKey(path))
        {
            return orig(replacements[path], position, param, value, param2, value2);
        }
        return orig(path, position, param, value, param2, value2);
    }
}
