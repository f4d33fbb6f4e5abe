/*
 * Watches a comma-separated list of session flags each frame and sets setFlag once they have been
 * turned on in list order. flagCount is the index of the next expected flag. A frame in which that
 * flag is set advances it by one, a frame in which any later flag is set resets it to zero, and
 * reaching the list length sets setFlag and stops all checking through success. Without
 * allowDisable, clearing an earlier flag also resets progress.
 */
using System;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.TorsaNix.Entities.Controllers;

//Sets a flag when the associated flags are set in sequence.
[CustomEntity("TorsaNix/FlagOnFlagSequenceController")]
class FlagOnFlagSequenceController : Entity
{
    string setFlag;
    string[] flagSequence;
    bool allowDisable;
    bool resetFlags;
    int flagCount=0;
    bool success=false;

    public FlagOnFlagSequenceController(EntityData data, Vector2 offset)
        : base(data.Position + offset)
    {
        setFlag = data.Attr("setFlag");
        allowDisable = data.Bool("allowDisable", false);
        resetFlags = data.Bool("resetFlags", false);
        // An empty attribute still yields one entry, the empty string.
        flagSequence = data.Attr("flagSequence", "").Split(',');
    }

    public override void Update()
    {
        base.Update();
        Level level = base.SceneAs<Level>();
        if(level!=null && !success)
        {
            bool disabled = false;
            bool progressed = true;
            if (allowDisable)
            {
                // In this branch earlier flags are not checked, so they may be turned off again
                // without losing progress.
                for (int i = 0; i < flagSequence.Length; i++)
                {
                    if (i <= flagCount)
                    {
                        if (i == flagCount && !level.Session.GetFlag(flagSequence[i]))
                        {
                            progressed = false;
                        }
                    }
                    else
                    {
                        if (level.Session.GetFlag(flagSequence[i]))
                        {
                            disabled = true;
                        }
                    }
                }

                // A reset beats progress in the same frame. For example, with A,B both set at once
                // while flagCount is 0, B counts as out of order and progress returns to 0.
                if (disabled)
                {
                    flagCount = 0;
                }
                else if (progressed)
                {
                    flagCount++;
                    if (flagCount == flagSequence.Length)
                    {
                        success = true;
                        level.Session.SetFlag(setFlag);
                    }
                }
            }
            else
            {
                for(int i = 0; i < flagSequence.Length; i++)
                {
                    if(i <= flagCount)
                    {
                        if (i == flagCount)
                        {
                            if (!level.Session.GetFlag(flagSequence[i]))
                            {
                                progressed = false;
                            }
                        }
                        else
                        {
                            // Without allowDisable, any earlier flag that has been cleared breaks
                            // the sequence.
                            if (!level.Session.GetFlag(flagSequence[i]))
                            {
                                disabled = true;
                            }
                        }
                    }
                    else
                    {
                        if (level.Session.GetFlag(flagSequence[i]))
                        {
                            disabled = true;
                        }
                    }
                }

                if (disabled)
                {
                    flagCount = 0;
                }
                else if (progressed)
                {
                    flagCount++;
                    if (flagCount == flagSequence.Length)
                    {
                        success = true;
                        level.Session.SetFlag(setFlag);
                    }
                }
            }
        }
    }

    public override void Added(Scene scene)
    {
        // With resetFlags, every sequence flag and setFlag are cleared on entry, before base.Added
        // runs.
        if (resetFlags && scene as Level is Level level)
        {
            foreach(string flag in flagSequence)
            {
                level.Session.SetFlag(flag, false);
            }
            level.Session.SetFlag(setFlag, false);
        }
        base.Added(scene);
    }
}
