/*
 * Registers the mod with Everest and holds helpers its features share. The constructor stores the
 * instance that the static Settings, Session and SaveData accessors read. Load calls sixteen
 * feature classes' static Load methods and then registers the decal registry property handlers.
 * Unload calls the same sixteen Unload methods in the same order. The class also keeps a separate
 * grab button, a search that nudges a player out of solids, and two tables: one turns ease names
 * into Monocle easers and one mirrors an easer's direction.
 */
using Celeste.Mod.TorsaNix.Components;
using Celeste.Mod.TorsaNix.Entities;
using Celeste.Mod.TorsaNix.Entities.Controllers;
using Celeste.Mod.TorsaNix.Entities.Utils;
using Celeste.Mod.TorsaNix.Registry.Handlers;
using Celeste.Mod.TorsaNix.Triggers;
using Celeste.Mod.Helpers;
using Microsoft.Xna.Framework;
using Monocle;
using Mono.Cecil;
using MonoMod;
using MonoMod.Cil;
using Mono.Cecil.Cil;
using System;
using System.Collections.Generic;

namespace Celeste.Mod.TorsaNix.Module;

public class TorsaNixModule : EverestModule {
	/// <summary>
	/// Set in the constructor. The static Settings, Session and SaveData accessors cast fields read
	/// through it, so they depend on Everest having constructed the module first.
	/// </summary>
	public static TorsaNixModule Instance { get; private set; }

	public override Type SettingsType => typeof(TorsaNixModuleSettings);
	public static TorsaNixModuleSettings Settings => (TorsaNixModuleSettings)Instance._Settings;

	public override Type SessionType => typeof(TorsaNixModuleSession);
	public static TorsaNixModuleSession Session => (TorsaNixModuleSession)Instance._Session;

	public override Type SaveDataType => typeof(TorsaNixModuleSaveData);
	public static TorsaNixModuleSaveData SaveData => (TorsaNixModuleSaveData)Instance._SaveData;

	public static VirtualButton GrabButton;

	public TorsaNixModule() {
		Instance = this;
		// Log lines under the module's name tag are shown down to verbose level.
		Logger.SetLogLevel(nameof(TorsaNixModule), LogLevel.Verbose);
	}

	public override void OnInputInitialize() {
		base.OnInputInitialize();
		// A separate grab button built from the game's grab binding, with 0.1 s first-repeat and
		// 0.2 s repeat timings. The button from an earlier initialization is deregistered first.
		GrabButton?.Deregister();
		GrabButton = new VirtualButton(Input.Grab.Binding, Input.Gamepad, 0.1f, 0.2f);
	}

	/// <summary>
	/// Each feature class's static Load runs first, then the decal property handlers are added. A
	/// new feature class needs its Load here and its Unload in Unload.
	/// </summary>
	public override void Load() {

		ChangeDashCountTrigger.Load();
		Boostar.Load();
		PortalDashRefill.Load();
		CameraCorrectionController.Load();
		LedgeBlockerFixer.Load();
		DashDirectionFlagController.Load();
		PreserveComponent.Load();
		ReplaceAudioTrigger.Load();
		RegistryDecal.Load();
		LonnShrine.Load();
		SelfBooster.Load();
		UnstoppableSpinnerController.Load();
		ThreadDoll.Load();
		SlimeBlock.Load();
		TrailColorController.Load();
		FlagSeed.Load();

		//Register handlers for decal properties
		DecalRegistry.AddPropertyHandler<RotateDecalRegistryHandler>();
		DecalRegistry.AddPropertyHandler<OscillateDecalRegistryHandler>();
		DecalRegistry.AddPropertyHandler<AimDecalRegistryHandler>();
		DecalRegistry.AddPropertyHandler<PendulumDecalRegistryHandler>();
		DecalRegistry.AddPropertyHandler<MoveDecalRegistryHandler>();
		DecalRegistry.AddPropertyHandler<ShakeDecalRegistryHandler>();
		DecalRegistry.AddPropertyHandler<RandomizeDecalRegistryHandler>();
		DecalRegistry.AddPropertyHandler<FadeDecalRegistryHandler>();
		DecalRegistry.AddPropertyHandler<WobbleDecalRegistryHandler>();
		DecalRegistry.AddPropertyHandler<DepthChangeDecalRegistryHandler>();
		DecalRegistry.AddPropertyHandler<PlayerAttachDecalRegistryHandler>();
		DecalRegistry.AddPropertyHandler<CameraAttachDecalRegistryHandler>();
		DecalRegistry.AddPropertyHandler<DebrisDecalRegistryHandler>();
		DecalRegistry.AddPropertyHandler<GlobalDecalRegistryHandler>();
		DecalRegistry.AddPropertyHandler<AnimateOnFlagDecalRegistryHandler>();
		DecalRegistry.AddPropertyHandler<MouseAttachDecalRegistryHandler>();
		DecalRegistry.AddPropertyHandler<AddDecalDecalRegistryHandler>();
		DecalRegistry.AddPropertyHandler<AnimateOnMotionDecalRegistryHandler>();

	}
	/// <summary>
	/// Squish a player with some simple code
	/// </summary>
	public static bool TrySquishWiggle(Player player) {
		// Tries shifts of up to 8 px on each axis, with horizontal size outermost, so every
		// vertical shift up to 8 px is tried before a 1 px horizontal one. Within a size, right or
		// down comes before left or up. The first shift is (0, 0), so a player not inside a solid
		// gets true without moving. If the spot and all vertical shifts are blocked, (1, 0) is
		// tried next, then (-1, 0). Zero components make some shifts repeat.
		for (int i = 0; i <= 8; i++) {
			for (int j = 0; j <= 8; j++) {
				for (int k = 1; k >= -1; k -= 2) {
					for (int l = 1; l >= -1; l -= 2) {
						Vector2 shift = new Vector2(i * k, j * l);
						if (!player.CollideCheck<Solid>(player.Position + shift)) {
							player.Position += shift;
							return true;
						}
					}
				}
			}
		}
		// No free spot inside that square, so the position is left as it was.
		return false;
	}

	/// <summary>
	/// Same feature classes and same order as Load.
	/// </summary>
	public override void Unload() {
		ChangeDashCountTrigger.Unload();
		Boostar.Unload();
		PortalDashRefill.Unload();
		CameraCorrectionController.Unload();
		LedgeBlockerFixer.Unload();
		DashDirectionFlagController.Unload();
		PreserveComponent.Unload();
		ReplaceAudioTrigger.Unload();
		RegistryDecal.Unload();
		LonnShrine.Unload();
		SelfBooster.Unload();
		UnstoppableSpinnerController.Unload();
		ThreadDoll.Unload();
		SlimeBlock.Unload();
		TrailColorController.Unload();
		FlagSeed.Unload();
	}



	/// <summary>
	/// Finds a Monocle easer by its exact name. The indexer throws on an unknown name, but
	/// TryGetValue does not.
	/// </summary>
	public static Dictionary<string, Ease.Easer> EaseTypes = new Dictionary<string, Ease.Easer>() {
		{ "Linear", Ease.Linear },
		{ "SineIn", Ease.SineIn },
		{ "SineOut", Ease.SineOut },
		{ "SineInOut", Ease.SineInOut },
		{ "QuadIn", Ease.QuadIn },
		{ "QuadOut", Ease.QuadOut },
		{ "QuadInOut", Ease.QuadInOut },
		{ "CubeIn", Ease.CubeIn },
		{ "CubeOut", Ease.CubeOut },
		{ "CubeInOut", Ease.CubeInOut },
		{ "QuintIn", Ease.QuintIn },
		{ "QuintOut", Ease.QuintOut },
		{ "QuintInOut", Ease.QuintInOut },
		{ "BackIn", Ease.BackIn },
		{ "BackOut", Ease.BackOut },
		{ "BackInOut", Ease.BackInOut },
		{ "ExpoIn", Ease.ExpoIn },
		{ "ExpoOut", Ease.ExpoOut },
		{ "ExpoInOut", Ease.ExpoInOut },
		{ "BigBackIn", Ease.BigBackIn },
		{ "BigBackOut", Ease.BigBackOut },
		{ "BigBackInOut", Ease.BigBackInOut },
		{ "ElasticIn", Ease.ElasticIn },
		{ "ElasticOut", Ease.ElasticOut },
		{ "ElasticInOut", Ease.ElasticInOut },
		{ "BounceIn", Ease.BounceIn },
		{ "BounceOut", Ease.BounceOut },
		{ "BounceInOut", Ease.BounceInOut },
	};

	/// <summary>
	/// Maps each easer to its mirror: In and Out swap, while InOut and Linear map to themselves.
	/// Keys are compared by delegate equality, so EaseSwap[EaseTypes["QuadIn"]] gives Ease.QuadOut.
	/// </summary>
	public static Dictionary<Ease.Easer, Ease.Easer> EaseSwap = new Dictionary<Ease.Easer, Ease.Easer>() {
		{ Ease.Linear, Ease.Linear },
		{ Ease.SineOut, Ease.SineIn },
		{ Ease.SineIn, Ease.SineOut },
		{ Ease.SineInOut, Ease.SineInOut },
		{ Ease.QuadOut, Ease.QuadIn },
		{ Ease.QuadIn, Ease.QuadOut },
		{ Ease.QuadInOut, Ease.QuadInOut },
		{ Ease.CubeOut, Ease.CubeIn },
		{ Ease.CubeIn, Ease.CubeOut },
		{ Ease.CubeInOut, Ease.CubeInOut },
		{ Ease.QuintOut, Ease.QuintIn },
		{ Ease.QuintIn, Ease.QuintOut },
		{ Ease.QuintInOut, Ease.QuintInOut },
		{ Ease.BackOut, Ease.BackIn },
		{ Ease.BackIn, Ease.BackOut },
		{ Ease.BackInOut, Ease.BackInOut },
		{ Ease.ExpoOut, Ease.ExpoIn },
		{ Ease.ExpoIn, Ease.ExpoOut },
		{ Ease.ExpoInOut, Ease.ExpoInOut },
		{ Ease.BigBackOut, Ease.BigBackIn },
		{ Ease.BigBackIn, Ease.BigBackOut },
		{ Ease.BigBackInOut, Ease.BigBackInOut },
		{ Ease.ElasticOut, Ease.ElasticIn },
		{ Ease.ElasticIn, Ease.ElasticOut },
		{ Ease.ElasticInOut, Ease.ElasticInOut },
		{ Ease.BounceOut, Ease.BounceIn },
		{ Ease.BounceIn, Ease.BounceOut },
		{ Ease.BounceInOut, Ease.BounceInOut }
	};
}

/// <summary>
/// Empty, but gives Everest the type named by SaveDataType.
/// </summary>
public class TorsaNixModuleSaveData : EverestModuleSaveData {
}

/// <summary>
/// Empty, but gives Everest the type named by SettingsType.
/// </summary>
public class TorsaNixModuleSettings : EverestModuleSettings {
}

/// <summary>
/// State kept for the current session. Each dictionary starts empty.
/// </summary>
public class TorsaNixModuleSession : EverestModuleSession {
	public Dictionary<EntityID, Vector2> LonnBlockPositions { get; set; } = new Dictionary<EntityID, Vector2>();
	public Dictionary<string, string> AudioEventReplacements { get; set; } = new Dictionary<string, string>();
	public Dictionary<string, int> ZoneFlagCounts { get; set; } = new Dictionary<string, int>();
}
