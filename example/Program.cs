/*
 * Plays one scripted session of the game from a fresh save and prints what it shows: Main writes a
 * save holding coins, starts the menu scene, then runs four sections whose order matters, since
 * each starts from the scene, coins and save the one before leaves. A section acts as the player
 * by invoking button listeners and pointer handlers directly, advances time only through Host's
 * frame calls, and then reads texts, materials, group flags and manager fields back to print them.
 * Climb moves the climber's rigid body itself frame by frame, while WatchFakeAdvert and
 * ShowCompletedAnim keep running frames until what they watch stops changing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using static Make;

/// <summary>
/// Plays the host's part: loads the game's scenes, runs frames, feeds the taps and moves the
/// climber as touch and physics would, and prints what the game shows. The game's own log lines
/// are indented; the example's start with "&gt;".
/// </summary>
public static class Program
{
	public static void Main()
	{
		// A fixed seed means that wherever the game draws from UnityEngine.Random, each run draws
		// the same values, so the printed lines repeat from run to run.
		UnityEngine.Random.InitState(7);
		// A new GUID-named folder under the temp path keeps this run's save apart from any other
		// run's; it is deleted only after all four sections.
		string saveFolder = Path.Combine(Path.GetTempPath(), "climb-example-" + Guid.NewGuid().ToString("N"));
		// An earlier session of the player left 380 coins and no peak unlocked.
		Scenes.WriteSave(saveFolder, 380);
		// The save has to exist before the menu loads, because StartGame points
		// Application.persistentDataPath at this folder before the first frame. The 380 coins
		// cover the first peak's 100 in Scenes.ZoneUnlockCosts; if that unlock takes its 100, the
		// 280 left fall short of peak 2's 300, which is the case UnlockingAPeak goes through next.
		Scenes.StartGame(Scenes.Menu, saveFolder);

		// The order is fixed: UnlockingAPeak uses the menu TheMap leaves, PlayingALevel ends back
		// on the menu with a new save, and TheEndlessMountain starts from that menu.
		TheMap();
		UnlockingAPeak();
		PlayingALevel();
		TheEndlessMountain();

		// The delete is recursive because the game writes its own save file into the folder.
		Directory.Delete(saveFolder, true);
	}

	private static void Heading(string text)
	{
		Console.WriteLine();
		Console.WriteLine("=== " + text + " ===");
	}

	private static void Show(string text)
	{
		Console.WriteLine("> " + text);
	}

	/// <summary>
	/// Prints the group's own active flag next to its CanvasGroup alpha with two decimals, for
	/// example "FailMenu shown (alpha 1.00)", so a group that is flagged active but not yet faded
	/// in can be told apart.
	/// </summary>
	private static string Shown(UIGroup group)
	{
		return group.name + (group.m_GroupActive ? " shown" : " hidden") + " (alpha " + group.GetComponent<CanvasGroup>().alpha.ToString("F2") + ")";
	}

	private static void TheMap()
	{
		Heading("The map");
		foreach (MapZone zone in MapZoneManager.instance.m_MapZones)
		{
			// Each peak's name is read from the Text under it, which carries the Localize
			// component added by Scenes.BuildMenu, and its material tells available from
			// unavailable.
			Show(zone.name + " is named '" + zone.GetComponentInChildren<Text>().text + "', material " + zone.GetComponent<Renderer>().material.name);
		}
		MapZoneEndless endlessZone = UnityEngine.Object.FindObjectOfType<MapZoneEndless>();
		EndlessModeInfoPanel endlessPanel = UnityEngine.Object.FindObjectOfType<EndlessModeInfoPanel>();
		Show("The endless mountain is locked: material " + endlessZone.GetComponent<Renderer>().material.name + ", " + Shown(endlessPanel));

		Show("Tap the zone fold-out open, then the locked endless mountain:");
		UIFoldOut zoneFoldOut = Find<UIFoldOut>("ZoneInfoFoldOut");
		// The fold-out is opened first, so the print after the tap shows what clicking the locked
		// endless mountain does to a fold-out that was already open, next to the inaccessible
		// fold-out, its origin panel and the highlight.
		zoneFoldOut.SetActiveState(true);
		endlessZone.OnZoneClicked();
		Show(Shown(Find<UIFoldOut>("InaccessibleFoldOut")) + "; " + Shown(zoneFoldOut) + "; its origin " + Shown(Find<ZoneInfoPanel>("ZoneInfoPanel1")) + "; " + Shown(Find<UIGroup>("LevelHighlight")));

		Show("Drag the map from a peak's unlock button, 120 to the left, then scroll 30 up:");
		UIDraggable draggable = UnityEngine.Object.FindObjectOfType<UIDraggable>();
		RectTransform mapContent = (RectTransform)Find<ScrollRect>("MapScrollView").content;
		// The pointer handlers are called in the order a real drag would call them, and the
		// button's enabled state is read once between drag and end and once after, so both states
		// get printed.
		draggable.OnBeginDrag(new PointerEventData());
		draggable.OnDrag(new PointerEventData { delta = new Vector2(-120f, 0f) });
		Show("while dragging the button is " + (draggable.GetComponent<Button>().enabled ? "on" : "off") + ", the map is at " + mapContent.anchoredPosition);
		draggable.OnEndDrag(new PointerEventData());
		draggable.OnScroll(new PointerEventData { scrollDelta = new Vector2(0f, 30f) });
		Show("after the drag the button is " + (draggable.GetComponent<Button>().enabled ? "on" : "off") + ", the map is at " + mapContent.anchoredPosition);
		// One frame lets the UIFollowWorldObject added to the endless panel move it after the map
		// content has moved.
		Host.RunFrame();
		Show("the endless panel follows its mountain to " + endlessPanel.transform.position);
	}

	private static void UnlockingAPeak()
	{
		Heading("Coins, and unlocking the peaks");
		Text counter = Find<Text>("NumCredits");
		UIInfoPopup popup = UnityEngine.Object.FindObjectOfType<UIInfoPopup>();
		ZoneInfoPanel peak = Find<ZoneInfoPanel>("ZoneInfoPanel1");
		// A second of frames runs before anything is read, so the counter and the popup have shown
		// their state after the menu's start.
		Host.RunSeconds(1f);
		Show("The save holds " + counter.text + " coins and no peak, enough for the first peak's " + peak.GetZoneUnlockCost() + ", so the map shows:");
		Show("Popup: '" + Find<Text>("Heading").text + "' / '" + Find<Text>("Detail").text + "', tap hint at " + popup.GetComponentsInChildren<RectTransform>().First(t => t.name == "TapHint").anchoredPosition + ", " + Shown(popup));
		Show("Tap it: it clicks the peak's unlock button:");
		// Invoking the popup selector's listeners is the tap; Button_ExecuteLinkedSelectorButton
		// passes it on to the button the popup is linked to.
		Find<Button>("SelectorButton").onClick.Invoke();
		// Instantiate names a copy after its prefab plus "(Clone)", and that suffix is how it is
		// found here. The later check compares it with null, which a destroyed UnityEngine.Object
		// equals.
		ParticleSystem celebration = Find<ParticleSystem>("UnlockCelebration(Clone)");
		Show("Peak 1: material " + MapZoneManager.instance.m_MapZones[0].GetComponent<Renderer>().material.name + ", the celebration " + (celebration.isPlaying ? "plays" : "stands") + " at " + celebration.transform.position + ", coins " + P_GameManager.instance.m_GameData.m_NumCredits);
		Host.RunSeconds(2.5f);
		Show("'" + Find<Text>("CreditsBeingProcessed").text + "' shows; the counter counts down to " + counter.text);
		Host.RunSeconds(3f);
		Show("after " + MapZoneManager.instance.m_ParticleDurationForUnlockZoneEffect + " s the celebration is " + (celebration == null ? "gone" : "still there"));

		ZoneInfoPanel dearerPeak = Find<ZoneInfoPanel>("ZoneInfoPanel2");
		Show("Tap peak 2's unlock button: it costs " + dearerPeak.GetZoneUnlockCost() + " coins, more than " + P_GameManager.instance.m_GameData.m_NumCredits + ":");
		// Peak 2 costs 300, so with fewer coins than that this tap goes down the
		// insufficient-funds path; the counter's alpha is read 0.2 s later, while it still
		// flashes.
		dearerPeak.GetZoneUnlockButton().onClick.Invoke();
		Host.RunSeconds(0.2f);
		Show("the counter flashes (alpha " + counter.alpha.ToString("F2") + ")");
		Host.RunSeconds(1f);
		Show("Popup: '" + popup.GetComponentsInChildren<Text>().First(t => t.name == "Heading").text + "', tap hint back at " + popup.GetComponentsInChildren<RectTransform>().First(t => t.name == "TapHint").anchoredPosition + ", " + Shown(Find<UIGroup>("EarnCoinsFaster")) + ", " + Shown(dearerPeak));

		Show("Tap it: its earn-coins button opens the shop:");
		Find<Button>("SelectorButton").onClick.Invoke();
		// Each entry's bonus Text is shown quoted only while it is enabled, so a pack with no
		// percentage free prints "no bonus".
		foreach (UICurrencyShopEntry entry in UnityEngine.Object.FindObjectsOfType<UICurrencyShopEntry>())
		{
			Text bonus = entry.GetComponentsInChildren<Text>().First(t => t.name == "PercentageFree");
			Show(entry.name + ": " + entry.GetComponentsInChildren<Text>().First(t => t.name == "NumCoins").text + " coins, " + (bonus.enabled ? "'" + bonus.text + "'" : "no bonus") + ", " + entry.GetComponentsInChildren<Text>().First(t => t.name == "CashCost").text);
		}
		Show("Buy the first pack (the store stand-in takes no payment):");
		Find<UICurrencyShopEntry>("ShopEntry1").GetComponentInChildren<Button>().onClick.Invoke();
		Show("coins: " + P_GameManager.instance.m_GameData.m_NumCredits + ". Close the shop:");
		Find<Button>("CloseButton").onClick.Invoke();
		Host.RunSeconds(1f);
		UIDialogueBox dialogue = UnityEngine.Object.FindObjectOfType<UIDialogueBox>();
		AdButton adButton = dialogue.GetComponentInChildren<AdButton>();
		Show("Dialogue: '" + dialogue.GetComponentsInChildren<Text>().First(t => t.name == "Heading").text + "', " + Shown(dialogue) + ", advert button for +" + adButton.GetComponentsInChildren<Text>().First(t => t.name == "NumAdditionalCoins").text + ", " + Shown(adButton));

		Show("Press the advert button:");
		// The advert button starts the fake advert; WatchFakeAdvert then runs frames until it
		// closes, and six more seconds leave time for the coins to be credited and peak 2 to
		// unlock before it is read.
		adButton.GetComponent<Button>().onClick.Invoke();
		WatchFakeAdvert();
		Host.RunSeconds(6f);
		Show("Peak 2: material " + MapZoneManager.instance.m_MapZones[1].GetComponent<Renderer>().material.name + ", coins " + P_GameManager.instance.m_GameData.m_NumCredits + ", the counter shows " + counter.text + ", " + Shown(dialogue));
	}

	/// <summary>Runs frames while the fake advert plays, printing its countdown.</summary>
	private static void WatchFakeAdvert()
	{
		FakeAdvert advert = UnityEngine.Object.FindObjectOfType<FakeAdvert>();
		Text countdown = advert.GetComponentInChildren<Text>();
		// The first frame lets the advert open before its flag is checked; the loop then prints
		// the countdown once for each second of frames until the group is no longer active.
		Host.RunFrame();
		while (advert.m_GroupActive)
		{
			Show("advert: " + countdown.text + " s left");
			Host.RunSeconds(1f);
		}
		Show("the advert is over, " + Shown(advert));
	}

	private static void PlayingALevel()
	{
		Heading("Playing a level");
		Show("Tap the level's button:");
		// Three frames let the level scene load, wake and start before LevelManager.instance and
		// the player are looked up.
		Find<LevelInfoPanel>("LevelInfoPanel").GetLevelSelectButton().onClick.Invoke();
		Host.RunFrames(3);
		LevelManager level = LevelManager.instance;
		PlayerController player = UnityEngine.Object.FindObjectOfType<PlayerController>();
		PickupManager.AllPickupsCollected += () => Show("All pickups collected!");
		Show(Util.GetCurrentSceneNameKey() + " loaded, state " + level.m_GameState + ", timer " + level.GetTimeBeenPlayingLevel().ToString("F2"));

		Show("Tap at once (ignored), then after a second:");
		// The first skip arrives in the same frame as the load and the second after a second of
		// frames; the state printed after each shows which of them the manager accepted.
		level.SkipWaitBeforeStartSequence();
		Host.RunFrame();
		Show("state " + level.m_GameState);
		Host.RunSeconds(1f);
		level.SkipWaitBeforeStartSequence();
		Host.RunFrame();
		Show("state " + level.m_GameState + "; the intro plays");
		// 2.1 s is just past the intro's 2 s m_SequenceLength set in Scenes.BuildLevel.
		Host.RunSeconds(2.1f);
		Show("state " + level.m_GameState + ". Fire the grapple at the mountain:");
		player.GrappleConnected(new Vector2(0f, 5f), Find<Transform>("Pickup1").gameObject);
		Host.RunFrame();
		Show("state " + level.m_GameState);

		// Scenes.BuildLevel puts the pickups at 25, 50 and 75 m, so climbing to 30 m passes
		// Pickup1 and 55 m passes Pickup2; each touch is then sent directly, because nothing here
		// detects overlaps.
		Climb(player, 30f, 3f);
		Find<Pickup>("Pickup1").TouchedByPlayer();
		Climb(player, 55f, 3f);
		Find<Pickup>("Pickup2").TouchedByPlayer();
		Show("at " + player.m_RigidBody.position.y + " m, " + PickupManager.instance.m_NumLevelPickupsCollectedEver + " pickups collected, timer " + level.GetTimeBeenPlayingLevel().ToString("F1") + " s");

		Show("A falling rock hits the climber:");
		player.Kill(CauseOfDeath.HitHardByObject);
		Host.RunFrame();
		// The last key in the analytics events dictionary is the event the death just sent.
		Show("state " + level.m_GameState + ", time scale " + Time.timeScale + ", physics step " + Time.fixedDeltaTime.ToString("F4") + "; analytics sent '" + UnityEngine.Analytics.Analytics.s_EventsSent.Last().Key + "'");
		FailMenu failMenu = UnityEngine.Object.FindObjectOfType<FailMenu>();
		Text countdown = Find<Text>("RecoveryCountdownText");
		Show(Shown(failMenu) + ", " + Shown(Find<UIGroup>("Resurrect")) + ", counting down: " + countdown.text + ", the revive button popping in at scale " + Find<UIGroup>("RecoveryButton").transform.localScale.x.ToString("F2"));
		Host.RunSeconds(1f);
		Show("counting down: " + countdown.text + ". Press revive:");
		Find<Button>("ResurrectButton").onClick.Invoke();
		WatchFakeAdvert();
		Host.RunFrame();
		Show("revived: state " + level.m_GameState + ", recoveries " + level.m_NumRecoveriesTakenThisLevel + ", time scale " + Time.timeScale + ", still " + PickupManager.instance.m_NumLevelPickupsCollectedEver + " pickups");
		// After the revive the grapple is attached again before climbing to 80 m, past Pickup3 at
		// 75 m.
		player.GrappleConnected(new Vector2(0f, 60f), Find<Transform>("Pickup2").gameObject);
		Climb(player, 80f, 2f);
		Find<Pickup>("Pickup3").TouchedByPlayer();

		Show("Another fall:");
		player.Kill(CauseOfDeath.OutOfLevelBounds);
		Host.RunSeconds(1f);
		Show(Shown(Find<UIGroup>("Resurrect")) + " (a revive advert was watched recently), " + Shown(Find<UIGroup>("NormalModeOnly")));
		Show("Tap through the death sequence, then restart:");
		level.SkipDeathSequence();
		Host.RunFrame();
		// The restart is pressed one frame after the skip, once the death sequence has ended and
		// its menu is live.
		Find<Button>("RestartButton").onClick.Invoke();
		Host.RunFrames(2);
		Show("state " + level.m_GameState + ", the climber back at " + player.m_RigidBody.position.y + " m, timer " + level.GetTimeBeenPlayingLevel().ToString("F2") + ", deaths " + level.m_NumDeathsThisLevel + "; the saved pickups stay collected: " + PickupManager.instance.m_NumLevelPickupsCollectedEver + " counted, Pickup1 " + Find<Pickup>("Pickup1").m_PickupState);

		Show("Climb to the top and grapple onto the end marker:");
		player.GrappleConnected(new Vector2(0f, 5f), Find<Transform>("Pickup1").gameObject);
		// 95 m stays below the LevelEnd object at 100 m; grappling onto it is what raises
		// OnReachingEndMarker.
		Climb(player, 95f, 3f);
		LevelEnd.LevelEndAction atTheTop = () => Show("at the top: state " + level.m_GameState + ", at " + player.m_RigidBody.position.y + " m, timer held at " + level.GetTimeBeenPlayingLevel().ToString("F1") + " s");
		LevelEnd.OnReachingEndMarker += atTheTop;
		player.GrappleConnected(new Vector2(0f, 100f), Find<LevelEnd>("LevelEnd").gameObject);
		Host.RunFrame();
		Show("state " + level.m_GameState);
		// Frames run until the menu is the current scene again; the handler comes off only
		// afterwards because the event is static.
		Host.RunUntil(() => Util.GetCurrentSceneNameKey() == Scenes.Menu);
		LevelEnd.OnReachingEndMarker -= atTheTop;
		// Application.persistentDataPath still holds the folder StartGame set, so this reads the
		// file the game wrote when the level ended.
		GameData saved = Scenes.ReadSave(Application.persistentDataPath);
		Show("The game saved and loaded " + Util.GetCurrentSceneNameKey() + "; the save holds pickups " + string.Join(", ", saved.m_LevelDataDict[Scenes.Level].m_PickupsCollected) + ", the endless mountain unlocked: " + saved.m_EndlessMountainUnlocked);
	}

	/// <summary>Runs frames while the endless panel's height changes, printing what it shows.</summary>
	private static void ShowCompletedAnim()
	{
		Text best = Find<Text>("HeightClimbedText");
		List<string> shown = new List<string> { best.text };
		// The loop goes on while Host.RunUntil reports that the text changed within 2 seconds, and
		// it appends each new value. The print keeps the first four values and the last one,
		// showing both how the count starts and where it stops.
		while (Host.RunUntil(() => best.text != shown.Last(), 2f))
		{
			shown.Add(best.text);
		}
		Show(string.Join(", ", shown.Take(4)) + ", ... " + shown.Last() + "; " + Shown(Find<UIGroup>("LevelCompleted")));
	}

	/// <summary>Moves the climber up to the height over the seconds, as the physics would.</summary>
	private static void Climb(PlayerController player, float height, float seconds)
	{
		float start = player.m_RigidBody.position.y;
		// The frame count is truncated, so a time shorter than one frame moves nothing. The loop
		// divides the rise evenly and keeps x: from 2 m to 30 m over N frames, frame i sets 2 +
		// 28·i/N, so the last frame lands exactly on 30.
		int frames = (int)(seconds / Host.frameTime);
		for (int i = 1; i <= frames; i++)
		{
			player.m_RigidBody.position = new Vector2(player.m_RigidBody.position.x, start + (height - start) * i / frames);
			Host.RunFrame();
		}
	}

	private static void TheEndlessMountain()
	{
		Heading("The endless mountain");
		EndlessModeInfoPanel endlessPanel = UnityEngine.Object.FindObjectOfType<EndlessModeInfoPanel>();
		// One frame after returning from the level lets the menu reveal the newly unlocked endless
		// mountain before its panel is read.
		Host.RunFrame();
		Show("The top of the last level unlocked the endless mountain, and the map reveals it: " + Shown(endlessPanel) + ", its particles " + (Find<ParticleSystem>("UnlockParticles").isPlaying ? "play" : "are still") + ", material " + UnityEngine.Object.FindObjectOfType<MapZoneEndless>().GetComponent<Renderer>().material.name);
		Host.RunSeconds(1f);
		Show(Shown(endlessPanel) + "; popup: '" + Find<Text>("Heading").text + "' / '" + Find<Text>("Detail").text + "'. Tap it: it clicks the panel's button, and the launcher opens:");
		Find<Button>("SelectorButton").onClick.Invoke();
		Show(Shown(Find<UIGroup>("LevelLauncher")) + ". Press climb:");
		Find<Button>("ClimbButton").onClick.Invoke();
		// Two frames let the endless base scene load and start.
		Host.RunFrames(2);
		Show(Util.GetCurrentSceneNameKey() + " loaded");

		// These handlers stay subscribed to the static events for the rest of the run, and they
		// print each sub-scene loaded, each stage reached and each time the previous best is
		// beaten.
		EndlessModeManager.OnSubSceneLoaded += name => Show("sub-scene " + name + " in place, its end marker at " + SceneManager.GetSceneByName(name).GetRootGameObjects()[0].GetComponentInChildren<EndlessEndMarker>().transform.position);
		EndlessModeManager.OnMovedToNextStage += stage => Show("stage " + stage + " reached");
		EndlessModeManager.OnBeatPreviousHeight += best => Show("new best: past the old best of " + best.ToString("F1") + " m");
		Host.RunSeconds(1f);
		PlayerController player = UnityEngine.Object.FindObjectOfType<PlayerController>();
		player.GrappleConnected(new Vector2(0f, 3f), Find<Transform>("Rock").gameObject);
		// Five climbs of 40 m, 2 s each, push the height up far enough that sub-scenes load and
		// the stage moves on.
		for (int i = 0; i < 5; i++)
		{
			Climb(player, player.m_RigidBody.position.y + 40f, 2f);
			// Indices 0–2 map to the easy sub-scenes, 3–5 to the hard ones (n = 4 gives
			// ES_Hard_02), and 6–7 to null and get filtered out; only the names whose scene is
			// currently valid are listed.
			Show("height " + EndlessModeManager.instance.m_CurrentHeight.ToString("F1") + " m, loaded: " + string.Join(", ", Enumerable.Range(0, 8).Select(n => n < 3 ? Scenes.EasySubScenes[n] : n < 6 ? Scenes.HardSubScenes[n - 3] : null).Where(n => n != null && SceneManager.GetSceneByName(n).IsValid())));
		}

		Show("The climber falls off; after three deaths since the last one, an interstitial advert plays, so no revive is offered:");
		player.Kill(CauseOfDeath.OutOfLevelBounds);
		Show("the fail menu shows '" + Find<Text>("HeightClimbedText").text + "', best '" + Find<Text>("HeightClimbedBestText").text + "'; " + Shown(Find<UIGroup>("Resurrect")) + ", " + Shown(UnityEngine.Object.FindObjectOfType<FakeAdvert>()));
		// Four frames take the game from the death back to the menu scene, whose panel then
		// animates the best height.
		Host.RunFrames(4);
		Show(Util.GetCurrentSceneNameKey() + " loaded; endless attempts " + P_GameManager.instance.m_GameData.m_NumTimesAttemptedEndlessMountain + ". The panel shows the first best, then pops it in again and counts it up:");
		ShowCompletedAnim();

		Show("Climb again from the panel's button, past that best:");
		// The panel's button opens the launcher and the climb button loads the endless base, so
		// both listeners are invoked in that order.
		UnityEngine.Object.FindObjectOfType<EndlessModeInfoPanel>().GetLevelSelectButton().onClick.Invoke();
		Find<Button>("ClimbButton").onClick.Invoke();
		Host.RunSeconds(1f);
		player = UnityEngine.Object.FindObjectOfType<PlayerController>();
		player.GrappleConnected(new Vector2(0f, 3f), Find<Transform>("Rock").gameObject);
		// Climbing to 250 m in 10 s goes past the best set by the five 40 m climbs, so
		// OnBeatPreviousHeight fires and the fail menu offers a revive instead of an advert.
		Climb(player, 250f, 10f);
		player.Kill(CauseOfDeath.OutOfLevelBounds);
		Host.RunFrame();
		Show("The climber falls at " + Find<Text>("HeightClimbedText").text + ": " + Shown(Find<UIGroup>("Resurrect")) + ". Skip it:");
		// Skipping the countdown turns down the revive; two frames then bring back the menu, whose
		// panel counts up from the old best to the new one.
		Find<Button>("SkipButton").onClick.Invoke();
		Host.RunFrames(2);
		Show(Util.GetCurrentSceneNameKey() + " loaded; the panel counts up from the old best:");
		ShowCompletedAnim();
		Show("Press the leaderboard button:");
		Find<Button>("LeaderboardButton").onClick.Invoke();
	}
}
