/*
 * Builds the game's scenes on demand: StartGame resets Host, sets the persistent data path, fills
 * the billing price list and registers one builder for each scene name, so that loading a scene by
 * name runs its builder, and then loads the first scene and runs a frame. Each builder creates
 * objects with Make and wires their serialized fields through Host.Set, in an order that lets
 * later objects reference earlier ones. The menu, level and endless base builders all begin with
 * the persistent managers, and the two play scenes also share the level manager, fail menu and
 * advert builders. WriteSave and ReadSave keep a GameData as JSON under one file name in the save
 * folder.
 */
using System.IO;
using System.Text.Json;
using AppStore;
using I2.Loc;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using static Make;

/// <summary>
/// The game's scenes, built as Unity would load them from the build, and the start of the game.
/// </summary>
public static class Scenes
{
	public const string Menu = "MainMenu";
	public const string Level = "L01_Foothills";
	public const string EndlessBase = "EB_EndlessBase";
	public static readonly string[] EasySubScenes = { "ES_Easy_01", "ES_Easy_02", "ES_Easy_03" };
	public static readonly string[] HardSubScenes = { "ES_Hard_01", "ES_Hard_02", "ES_Hard_03" };
	public static readonly int[] ZoneUnlockCosts = { 100, 300, 600 };
	private const string SaveFileName = "GameData.json";
	/// <summary>
	/// The save's members are public fields, which System.Text.Json skips unless IncludeFields is
	/// set; WriteSave and ReadSave share these options so the same fields round-trip.
	/// </summary>
	private static readonly JsonSerializerOptions SaveFileOptions = new JsonSerializerOptions { IncludeFields = true };

	/// <summary>Starts the player afresh, saving into the given folder, and runs the first frame: the first scene loads, wakes and starts.</summary>
	public static void StartGame(string firstScene, string saveFolder)
	{
		// Host is reset first so that anything a previous start left behind is cleared before the
		// new path, prices and scenes are set.
		Host.Reset();
		// The path is set before the first scene loads, so managers that wake in it use this
		// folder for the save.
		Application.persistentDataPath = saveFolder;

		// The store console's price list
		BillingStore.s_Prices["coins_small"] = "$0.99";
		BillingStore.s_Prices["coins_medium"] = "$4.99";
		BillingStore.s_Prices["coins_large"] = "$9.99";

		Host.RegisterScene(Menu, BuildMenu);
		Host.RegisterScene(Level, BuildLevel);
		Host.RegisterScene(EndlessBase, BuildEndlessBase);
		for (int i = 0; i < EasySubScenes.Length; i++)
		{
			// height is declared inside the loop, so each lambda keeps its own value: i = 0
			// registers easy at 30 and hard at 50, and i = 2 registers easy at 50 and hard at 70.
			// Capturing i itself would make every builder see its final value of 3.
			float height = 30f + 10f * i;
			Host.RegisterScene(EasySubScenes[i], () => BuildSubScene(height));
			Host.RegisterScene(HardSubScenes[i], () => BuildSubScene(height + 20f));
		}

		SceneManager.LoadScene(firstScene);
		// The load happens during this frame, when the scene is built, woken and started.
		Host.RunFrame();
	}

	/// <summary>Writes the save that an earlier session of the player left: the coins held and the level list's data.</summary>
	public static void WriteSave(string saveFolder, int numCredits)
	{
		GameData gameData = new GameData { m_NumCredits = numCredits };
		// Three flags, one for each of the three pickups BuildLevel places in this level.
		gameData.m_LevelDataDict[Level] = new LevelData { m_LevelName = Level, m_PickupsCollected = new bool[3] };
		Directory.CreateDirectory(saveFolder);
		File.WriteAllText(Path.Combine(saveFolder, SaveFileName), JsonSerializer.Serialize(gameData, SaveFileOptions));
	}

	/// <summary>Reads the save the game wrote into the folder.</summary>
	public static GameData ReadSave(string saveFolder)
	{
		return JsonSerializer.Deserialize<GameData>(File.ReadAllText(Path.Combine(saveFolder, SaveFileName)), SaveFileOptions);
	}

	/// <summary>The managers kept across scene loads; every scene holds them, and a second copy destroys itself.</summary>
	private static void BuildPersistentManagers()
	{
		GameObject managers = Obj("P_Managers", null);
		// The economy wakes first: new game data takes the number of pickups a level holds from it.
		managers.AddComponent<P_EconomyManager>();
		// Only the foothills level is listed, and the menu is named as the scene to return to.
		Add<P_GameManager>(managers, "m_LevelNames", new[] { Level }, "m_MenuSceneName", Menu);
		managers.AddComponent<P_AdManager>();
		// Packs of 100, 550 and 1200 coins with 0, 10 and 20 percent free, in shop order.
		Add<P_PurchaseManager>(managers, "m_CoinPacks", new[] { CoinPack("coins_small", 100, 0), CoinPack("coins_medium", 550, 10), CoinPack("coins_large", 1200, 20) });
		managers.AddComponent<P_AnalyticsManager>();
	}

	private static P_PurchaseManager.CoinPack CoinPack(string productID, int numCoins, int percentageFree)
	{
		return new P_PurchaseManager.CoinPack { m_ProductID = productID, m_NumCoins = numCoins, m_PercentageFree = percentageFree };
	}

	private static void BuildLevelManager(IntroSequence introSequence, Transform spawn)
	{
		GameObject levelManager = Obj("LevelManager", null);
		ParticleSystem rubble = Host.BuildPrefab(() => Obj("RubbleParticles", null)).AddComponent<ParticleSystem>();
		// The spawn point serves as both the player's spawn position and the camera's first focus,
		// and the rubble particles are a prefab built outside the scene.
		Add<LevelManager>(levelManager, "m_GameTimer", levelManager.AddComponent<GameTimer>(), "m_IntroSequence", introSequence,
			"m_PlayerSpawnPosition", spawn, "m_CameraInitialPlayerFocusPos", spawn, "m_Prefab_CollapserRubbleParticles", rubble);
		// The player starts at the spawn's position; in the level that is y = 2, so a climb there
		// rises from 2 m.
		Obj("Player", null, spawn.position.x, spawn.position.y).AddComponent<PlayerController>();
	}

	private static void BuildLevel()
	{
		BuildPersistentManagers();
		// The intro lasts 2 s, which Program waits out with 2.1 s of frames.
		IntroSequence intro = Add<IntroSequence>(Obj("IntroSequence", null), "m_SequenceLength", 2f);
		BuildLevelManager(intro, Obj("PlayerSpawn", null, 0f, 2f).transform);
		// The level's end sits at 100 m above the three pickups at 25, 50 and 75 m, each 1 m to
		// the right.
		Obj("LevelEnd", null, 0f, 100f).AddComponent<LevelEnd>();
		for (int i = 1; i <= 3; i++)
		{
			BuildPickup("Pickup" + i, null, 1f, 25f * i);
		}
		Obj("PickupManager", null).AddComponent<PickupManager>();
		Obj("ChallengeManager", null).AddComponent<ChallengeManager>();

		Transform canvas = Obj("Canvas", null).transform;
		BuildFailMenu(canvas);
		BuildFakeAdvert(canvas);
	}

	private static void BuildPickup(string name, Transform parent, float x, float y)
	{
		GameObject pickup = Obj(name, parent, x, y);
		Add<Pickup>(pickup, "m_Renderer", pickup.AddComponent<Renderer>());
	}

	private static void BuildEndlessBase()
	{
		BuildPersistentManagers();
		// The endless base passes no intro sequence, only a spawn at the origin.
		BuildLevelManager(null, Obj("PlayerSpawn", null).transform);
		GameObject bottom = Obj("BottomOfMountain", null, 0f, -10f);
		Obj("OutOfBoundsCheck", null, 0f, -20f).AddComponent<OutOfBoundsCheck>();
		// The anchor is a child 10 above the mountain's bottom at −10, so it sits at world y 0,
		// while the out-of-bounds check lies lower at −20.
		Add<EndlessModeManager>(Obj("EndlessModeManager", null),
			"m_BottomOfMountain", bottom,
			"m_BottomOfMountainAnchor", Obj("BottomOfMountainAnchor", bottom.transform, 0f, 10f).transform,
			"m_EndlessLevelDifficultySets", new[] { new EndlessLevelSet { m_LevelNames = (string[])EasySubScenes.Clone() }, new EndlessLevelSet { m_LevelNames = (string[])HardSubScenes.Clone() } },
			"m_EndlessLevelStages", new[] { Stage(2, 0), Stage(2, 1) });
		Obj("PickupManager", null).AddComponent<PickupManager>();
		Obj("LeaderboardManager", null).AddComponent<LeaderboardManager>();

		Transform canvas = Obj("Canvas", null).transform;
		BuildFailMenu(canvas);
		BuildFakeAdvert(canvas);
	}

	private static EndlessStage Stage(int numLevelsToSpawn, int setToSpawnFromIndex)
	{
		return new EndlessStage { m_EndlessLevelConfigs = new[] { new EndlessLevelConfig { m_NumLevelsToSpawn = numLevelsToSpawn, m_SetToSpawnFromIndex = setToSpawnFromIndex } } };
	}

	/// <summary>An endless sub-scene: a few objects and, at its top, the end marker with its teleporter.</summary>
	private static void BuildSubScene(float height)
	{
		// Everything hangs under one root, with positions scaled to the scene's height: at 30 the
		// rock is at 10, the pickup at 15, the ledge at 20 and the end marker at the top, 30.
		Transform root = Obj("SubSceneRoot", null).transform;
		Obj("Rock", root, -3f, height / 3f);
		Obj("Ledge", root, 4f, height * 2f / 3f);
		BuildPickup("Pickup", root, 2f, height / 2f);
		GameObject marker = Obj("EndMarker", root, 2f, height);
		marker.AddComponent<EndlessEndMarker>();
		// The teleporter is a child of the end marker, so it moves with it.
		Obj("Teleporter", marker.transform).AddComponent<ActionTrigger>();
	}

	private static void BuildFailMenu(Transform canvas)
	{
		FailMenu failMenu = Group<FailMenu>("FailMenu", canvas, false);
		Transform menu = failMenu.transform;
		UIGroup resurrect = Group("Resurrect", menu, false);
		UIGroup countdown = Group("RecoveryCountdown", resurrect.transform, false);
		// The countdown starts at 1.5 times its size.
		countdown.transform.localScale = new Vector3(1.5f, 1.5f, 1f);
		UIGroup recoveryButton = Group<UIGroup>("RecoveryButton", resurrect.transform, false, "m_FadeTimeScaleTransition", 1f);
		Button("ResurrectButton", recoveryButton.transform, failMenu.Resurrect);
		Button("SkipButton", resurrect.transform, failMenu.Button_SkipCountdown);
		UIGroup normalOnly = Group("NormalModeOnly", menu, false);
		Button("RestartButton", normalOnly.transform, failMenu.Button_RestartLevel);
		Button("MenuButton", normalOnly.transform, failMenu.Button_ReturnToMenu);
		UIGroup endlessOnly = Group("EndlessOnly", menu, false);
		Button("LeaderboardButton", endlessOnly.transform, failMenu.Button_ShowExternalLeaderboard);
		UIGroup challengeOnly = Group("ChallengeOnly", menu, false);
		// The fields are set last because their values are the child groups and texts created
		// above; the buttons needed only the FailMenu instance for their listeners.
		Host.Set(failMenu,
			"m_UIGroup_Resurrect", resurrect,
			"m_UIGroupRecoveryCountdown", countdown,
			"m_TextRecoveryCountdown", Text("RecoveryCountdownText", countdown.transform),
			"m_UIGroupRecoveryButton", recoveryButton,
			"m_TextAlmostReachedTop", Text("AlmostReachedTopText", menu, "So close to the top!"),
			"m_Text_HeightClimbed", Text("HeightClimbedText", endlessOnly.transform),
			"m_Text_HeightClimbedBest", Text("HeightClimbedBestText", endlessOnly.transform),
			"m_TextChallengeFailReason", Text("ChallengeFailReasonText", challengeOnly.transform),
			"m_UIGroup_EndlessOnly", endlessOnly,
			"m_UIGroup_ChallengeOnly", challengeOnly,
			"m_UIGroup_NormalModeOnly", normalOnly);
	}

	private static void BuildFakeAdvert(Transform canvas)
	{
		FakeAdvert advert = Group<FakeAdvert>("FakeAdvert", canvas, false);
		Host.Set(advert, "m_Text_Countdown", Text("CountdownText", advert.transform));
	}

	private static void BuildMenu()
	{
		BuildPersistentManagers();
		Obj("LeaderboardManager", null).AddComponent<LeaderboardManager>();
		LevelMenu levelMenu = Obj("LevelMenu", null).AddComponent<LevelMenu>();
		Transform canvas = Obj("Canvas", null).transform;

		// The map: a scroll view whose content holds the peaks
		GameObject scrollView = UI("MapScrollView", canvas);
		// The scroll view carries the MapScrollRect tag, and its content holds every peak, so
		// dragging the map moves them together.
		scrollView.tag = "MapScrollRect";
		RectTransform mapContent = (RectTransform)UI("MapContent", scrollView.transform).transform;
		Add<ScrollRect>(scrollView, "content", mapContent);

		MapZone[] zones = new MapZone[ZoneUnlockCosts.Length];
		for (int i = 0; i < zones.Length; i++)
		{
			// The peaks step 100 across and 20 up: Zone1 at (0, 0), Zone2 at (100, 20), Zone3 at
			// (200, 40), with the endless mountain beyond them at (400, 80).
			GameObject zone = Obj("Zone" + (i + 1), mapContent, 100f * i, 20f * i);
			Localize zoneName = Text("ZoneName", zone.transform).gameObject.AddComponent<Localize>();
			zones[i] = Add<MapZone>(zone, "m_Renderer", zone.AddComponent<Renderer>(), "m_LocalizeZoneName", zoneName);
		}
		MapZoneManager zoneManager = Obj("MapZoneManager", null).AddComponent<MapZoneManager>();
		zoneManager.m_MapZones = zones;
		zoneManager.m_MaterialPeakAvailable = new Material("PeakAvailable");
		zoneManager.m_MaterialPeakUnavailable = new Material("PeakUnavailable");
		// The unlock celebration is a prefab, and its copies are named UnlockCelebration(Clone).
		zoneManager.m_PrefabParticleSystemUnlockCelebration = Host.BuildPrefab(() => Obj("UnlockCelebration", null)).AddComponent<ParticleSystem>();
		GameObject endlessZone = Obj("EndlessMountain", mapContent, 400f, 80f);
		Add<MapZoneEndless>(endlessZone, "m_Renderer", endlessZone.AddComponent<Renderer>());
		GameObject highlightRing = Obj("HighlightRing", endlessZone.transform);
		// The ring gets a Renderer here and is later linked to the LevelHighlight group as its
		// meshes root.
		highlightRing.AddComponent<Renderer>();

		CreditsDisplay credits = Group<CreditsDisplay>("CreditsDisplay", canvas, true);
		Host.Set(credits,
			"m_TextNumCredits", Text("NumCredits", credits.transform),
			"m_TextCreditsBeingProcessed", Text("CreditsBeingProcessed", credits.transform),
			"m_TextInsufficientFundsWarning", Text("InsufficientFundsWarning", credits.transform),
			"m_ParticlesRainingCoins", Particles("RainingCoins", credits.transform));

		// A panel for each peak, its unlock button a map element that can be dragged
		ZoneInfoPanel[] zonePanels = new ZoneInfoPanel[zones.Length];
		for (int i = 0; i < zones.Length; i++)
		{
			// Each peak's panel gets its zone, its cost from ZoneUnlockCosts by index, and an
			// unlock button that can also be dragged.
			zonePanels[i] = Group<ZoneInfoPanel>("ZoneInfoPanel" + (i + 1), canvas, true);
			Button unlock = Button("UnlockButton", zonePanels[i].transform);
			unlock.gameObject.AddComponent<UIDraggable>();
			Host.Set(zonePanels[i], "m_MapZone", zones[i], "m_ButtonZoneUnlock", unlock, "m_ZoneUnlockCost", ZoneUnlockCosts[i]);
		}
		Group<UIFoldOut>("ZoneInfoFoldOut", canvas, false, "m_FoldOutType", FoldOutType.ZoneInfo, "m_OriginUIGroup", zonePanels[0]);

		LevelInfoPanel levelPanel = Group<LevelInfoPanel>("LevelInfoPanel", canvas, true);
		// The level button's listener loads the foothills level by name through the LevelMenu.
		Host.Set(levelPanel, "m_ButtonLevelSelect", Button("LevelSelectButton", levelPanel.transform, () => levelMenu.Button_LoadLevel(Level)));

		// The endless mountain's panel, and the launcher its button opens
		UIGroup launcher = Group("LevelLauncher", canvas, false);
		// The endless panel starts hidden and follows its mountain on screen; the launcher's climb
		// button loads endless mode through this panel.
		EndlessModeInfoPanel endlessPanel = Group<EndlessModeInfoPanel>("EndlessModeInfoPanel", canvas, false);
		endlessPanel.gameObject.AddComponent<UIFollowWorldObject>();
		Button("ClimbButton", launcher.transform, endlessPanel.Button_LoadEndlessMode);
		Transform panel = endlessPanel.transform;
		UIGroup heightClimbed = Group("HeightClimbed", panel, false);
		Host.Set(endlessPanel,
			"m_LevelUnlockedParticleAnim", Particles("UnlockParticles", panel),
			"m_GroupInaccessible", Group<UIFoldOut>("InaccessibleFoldOut", canvas, false, "m_FoldOutType", FoldOutType.EndlessModeInaccessible),
			"m_ButtonLevelSelect", Button("LevelSelectButton", panel, endlessPanel.Button_DisplayLevelLauncher),
			"m_TextButton", Text("ButtonText", panel, "Climb"),
			"m_TextHeightClimbed", Text("HeightClimbedText", heightClimbed.transform),
			"m_UIGroupLevelCompleted", Group("LevelCompleted", panel, false),
			"m_UIGroupLevelHighlight", Group<UIGroup>("LevelHighlight", panel, true, "m_LinkedMeshesRootOPTIONAL", highlightRing),
			"m_UIGroupHeightClimbed", heightClimbed,
			"m_UIGroupLevelSelector", Group("LevelSelector", panel, false));

		// The coin shop
		UICurrencyShop shop = Group<UICurrencyShop>("CurrencyShop", canvas, false);
		UICurrencyShopEntry[] entries = new UICurrencyShopEntry[3];
		for (int i = 0; i < entries.Length; i++)
		{
			entries[i] = Group<UICurrencyShopEntry>("ShopEntry" + (i + 1), shop.transform, true);
			Transform entry = entries[i].transform;
			// The bonus text starts as "50% free!", with Localize and a parameters manager on the
			// same object.
			Text percentageFree = Text("PercentageFree", entry, "50% free!");
			Host.Set(entries[i],
				"m_TextConsumableNumCoinsAwarded", Text("NumCoins", entry),
				"m_TextPercentageFree", percentageFree,
				"m_LocalizeConsumablePercentageFree", percentageFree.gameObject.AddComponent<Localize>(),
				"m_ParamsManagerPercentageFree", percentageFree.gameObject.AddComponent<LocalizationParamsManager>(),
				"m_TextConsumableCashCost", Text("CashCost", entry),
				"m_ButtonBuyConsumable", Button("BuyButton", entry, entries[i].Button_BuyConsumable));
		}
		Host.Set(shop, "m_ShopEntries", entries);
		Button("CloseButton", shop.transform, shop.Button_CloseShop);

		// The info popup, its tap hint and its earn-coins button
		UIInfoPopup popup = Group<UIInfoPopup>("InfoPopup", canvas, false);
		Transform popupPanel = popup.transform;
		// The tap hint starts at local y −60 and blocks no raycasts while active, so taps go
		// through it to the popup; (0, −40) is the separate offset set for a peak.
		UIGroup tapHint = Group<UIGroup>("TapHint", popupPanel, true, "m_BlocksRayCastsWhenActive", false);
		tapHint.transform.localPosition = new Vector3(0f, -60f);
		UIGroup earnCoins = Group("EarnCoinsFaster", popupPanel, false);
		Host.Set(popup,
			"m_TextInfoHeading", Text("Heading", popupPanel),
			"m_TextInfoDetail", Text("Detail", popupPanel),
			"m_ButtonFakeSelectorButton", Button("SelectorButton", popupPanel, popup.Button_ExecuteLinkedSelectorButton),
			"m_AnimatorTapHint", tapHint.gameObject.AddComponent<Animator>(),
			"m_UIGroupTapHint", tapHint,
			"m_UIGroupEarnCoinsFasterButton", earnCoins,
			"m_ButtonEarnCoinsFaster", Button("EarnCoinsButton", earnCoins.transform, shop.Button_OpenShop),
			"m_TapHintOffsetForPeak", new Vector2(0f, -40f));

		// The dialogue that offers an advert for the coins still needed
		UIDialogueBox dialogue = Group<UIDialogueBox>("DialogueBox", canvas, false);
		Text heading = Text("Heading", dialogue.transform);
		// The heading carries Localize and the coin-count parameter, and advert buttons are made
		// from the prefab and placed at the anchor.
		Host.Set(dialogue,
			"m_TextInfoHeading", heading,
			"m_TextInfoDetail", Text("Detail", dialogue.transform),
			"m_LocalizeInfoHeading", heading.gameObject.AddComponent<Localize>(),
			"m_ParamNumCoins", heading.gameObject.AddComponent<LocalizationParamsManager>(),
			"m_Prefab_AdButtonEarnExtraCoins", BuildAdButtonPrefab(),
			"m_AdButtonAnchor", Obj("AdButtonAnchor", dialogue.transform).transform);

		BuildFakeAdvert(canvas);

		// The LevelMenu is wired last because it refers to the endless panel, launcher, credits
		// and first peak panel built above.
		Host.Set(levelMenu, "m_EndlessModeInfoPanel", endlessPanel, "m_UIGroupLevelLauncher", launcher, "m_CreditsDisplay", credits, "m_ZoneInfoPanelFirstPeak", zonePanels[0]);
		Button("LeaderboardButton", canvas, levelMenu.Button_ShowLeaderboard);
	}

	private static AdButton BuildAdButtonPrefab()
	{
		// The builder returns the root object, which holds the AdButton and its Button, and the
		// component is then taken from the prefab Host builds.
		return Host.BuildPrefab(() =>
		{
			AdButton adButton = Group<AdButton>("AdButton", null, false);
			UIGroup multiplier = Group("MultiplierOnCoins", adButton.transform, false);
			UIGroup additional = Group("AdditionalCoins", adButton.transform, false);
			Host.Set(adButton,
				"m_Button", adButton.gameObject.AddComponent<Button>(),
				"m_UIGroupMultiplierOnCoins", multiplier,
				"m_UIGroupAdditionalCoins", additional,
				"m_TextNumAdditionalCoinsCanEarn", Text("NumAdditionalCoins", additional.transform),
				"m_TextCoinMultiplier", Text("CoinMultiplier", multiplier.transform));
			return adButton.gameObject;
		}).GetComponent<AdButton>();
	}
}
