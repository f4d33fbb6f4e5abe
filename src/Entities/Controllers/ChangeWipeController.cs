/*
 * Swaps the level's wipe, which is stored on the session's map data, to a chosen wipe while this
 * entity is in the scene, optionally only while a session flag is set. Both wipes are resolved
 * once in the constructor through ConvertWipe. Added applies the target wipe, Update switches
 * between target and original when the flag changes, and Removed and SceneEnd write the original
 * back. Before restoring, Removed checks the other tracked controllers, so one controller leaving
 * does not undo another that still applies.
 */
using System;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.TorsaNix.Entities.Controllers
{
    /// <summary>
    /// Changes the death wipe of the Level upon area entry.
    /// </summary>
    [CustomEntity("TorsaNix/ChangeWipeController")]
    [Tracked(false)]
    public class ChangeWipeController : Entity
    {
        private Action<Scene, bool, Action> targetWipe;
        private Action<Scene, bool, Action> prevWipe;
        private string flag;
        /// <summary>
        /// This is the last flag value seen. Update writes the wipe only when the current flag
        /// differs from it, so an unchanged flag leaves the wipe alone.
        /// </summary>
        private bool prevFlag = false;

        public ChangeWipeController(EntityData data, Vector2 offset)
            : base(data.Position + offset)
        {
            prevWipe = ConvertWipe(data.Attr("orig_wipe", ""));

            targetWipe = ConvertWipe(data.Attr("wipe", ""));

            flag = data.Attr("flag", "");
        }

        /// <summary>
        /// Reuses the map-metadata parsing. A throwaway MapMeta carrying only the wipe name is
        /// applied to a blank AreaData, and whatever delegate that sets on Wipe is returned.
        /// </summary>
        public Action<Scene, bool, Action> ConvertWipe(string targetWipeData)
        {
            AreaData area = new AreaData();

            Mod.Meta.MapMeta meta = new Mod.Meta.MapMeta
            {
                Wipe = targetWipeData
            };

            meta.ApplyTo(area);

            return area.Wipe;
        }

        /// <summary>
        /// Resolves the name as a type through FakeAssembly. If that type has a (Scene, bool,
        /// Action) constructor, the wipe becomes a lambda that constructs it on each use; otherwise
        /// only an error is logged.
        /// </summary>
        public void ChangeWipe(string wipe)
        {
            Type customWipeType = Mod.Helpers.FakeAssembly.GetFakeEntryAssembly().GetType(wipe);
            System.Reflection.ConstructorInfo customWipe = customWipeType?.GetConstructor(new Type[] { typeof(Scene), typeof(bool), typeof(Action) });
            if (customWipeType != null && customWipe != null)
            {
                SceneAs<Level>().Session.MapData.Data.Wipe = (scene, wipeIn, onComplete) => customWipe.Invoke(new object[] { scene, wipeIn, onComplete });
            }
            else
            {
                Logger.Log(LogLevel.Error, "TorsaNix", $"Death wipe \"{wipe}\" not found, be sure to enable required helpers.");
            }
        }

        public override void Added(Scene scene)
        {
            base.Added(scene);
            if (!(scene is Level))
            {
                return;
            }
            // With no flag, the target wipe is applied at once. With a flag, it is applied only if
            // the flag is already set, and prevFlag records the value so Update does not react
            // until the flag changes.
            if (flag != "")
            {
                prevFlag = (scene as Level).Session.GetFlag(flag);
                if (prevFlag)
                {
                    SceneAs<Level>().Session.MapData.Data.Wipe = targetWipe;
                }
            }
            else
            {
                SceneAs<Level>().Session.MapData.Data.Wipe = targetWipe;
            }
        }

        public override void Removed(Scene scene)
        {
            var anyPrevFlag = false;
            // Another controller counts as still active if it has no flag or its flag is currently
            // set. Only when no other controller is active does this one restore its original
            // wipe; in a non-Level scene the method returns at the first other controller.
            foreach (ChangeWipeController entity in scene.Tracker.GetEntities<ChangeWipeController>())
            {
                if (!Equals(entity, this))
                {
                    if (!(scene is Level))
                    {
                        return;
                    }
                    if (entity.flag != "")
                    {
                        entity.prevFlag = (scene as Level).Session.GetFlag(entity.flag);
                        if (entity.prevFlag)
                        {
                            anyPrevFlag = true;
                        }
                    }
                    else
                    {
                        anyPrevFlag = true;
                    }
                }
            }
            if (!anyPrevFlag)
            {
                SceneAs<Level>().Session.MapData.Data.Wipe = prevWipe;
            }
            base.Removed(scene);
        }

        public override void SceneEnd(Scene scene)
        {
            base.SceneEnd(scene);
            SceneAs<Level>().Session.MapData.Data.Wipe = prevWipe;
        }

        public override void Update()
        {
            // With an empty flag nothing happens here, since Added already applied the target wipe
            // unconditionally.
            if (flag != "" && prevFlag != SceneAs<Level>().Session.GetFlag(flag))
            {
                prevFlag = SceneAs<Level>().Session.GetFlag(flag);
                if (prevFlag)
                {
                    SceneAs<Level>().Session.MapData.Data.Wipe = targetWipe;
                }
                else
                {
                    SceneAs<Level>().Session.MapData.Data.Wipe = prevWipe;
                }
                base.Update();
            }
        }
    }
}
