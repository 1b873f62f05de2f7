/*
 * Checks the menu map: zone labels and indices, zone materials, the endless mountain panel in its
 * locked and unlocked states, the launcher, the count-up and reveal animations, and the info popup
 * with its tap hint. In finds a named component among a parent's children, and MaterialOf reads a
 * zone's material name, so visual state is checked through that name. Each test starts the menu
 * afresh and drives it by calling handlers or invoking buttons directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Make;

public class MapTests : GameTest
{
	private static T In<T>(Component parent, string name) where T : Component
	{
		// First throws if no child of that type has the name.
		return parent.GetComponentsInChildren<T>().First(c => c.name == name);
	}

	private static string MaterialOf(Component zone)
	{
		return zone.GetComponent<Renderer>().material.name;
	}

	[Fact]
	public void ZonesGetOneBasedNamesZeroBasedIndicesAndOverriddenVisuals()
	{
		StartGame(Scenes.Menu);
		MapZone[] zones = MapZoneManager.instance.m_MapZones;
		string[] names = { "The Foothills", "Ice Ridge", "Lava Peak" };
		for (int i = 0; i < zones.Length; i++)
		{
			Assert.Equal(names[i], In<Text>(zones[i], "ZoneName").text);
			// Labels read one-based names while m_ZoneIndex stays zero-based.
			Assert.Equal(i, zones[i].m_ZoneIndex);
			Assert.Equal("PeakUnavailable", MaterialOf(zones[i]));
		}
		// Overriding sets every zone's material to match the given status.
		MapZoneManager.instance.OverrideAllZoneVisuals(ZoneStatus.Playable);
		Assert.All(zones, z => Assert.Equal("PeakAvailable", MaterialOf(z)));
		MapZoneManager.instance.OverrideAllZoneVisuals(ZoneStatus.Inaccessible);
		Assert.All(zones, z => Assert.Equal("PeakUnavailable", MaterialOf(z)));
		Assert.Empty(m_Warnings);
	}

	[Fact]
	public void LockedEndlessPanelFollowsItsZoneAndAClickOpensTheFoldOut()
	{
		StartGame(Scenes.Menu);
		EndlessModeInfoPanel panel = Find<EndlessModeInfoPanel>("EndlessModeInfoPanel");
		MapZoneEndless zone = Find<MapZoneEndless>("EndlessMountain");
		Host.RunFrame();
		// After one frame the locked panel sits on its zone's position.
		Assert.Equal(zone.transform.position, panel.transform.position);
		Assert.Equal("PeakUnavailable", MaterialOf(zone));
		Assert.False(panel.m_GroupActive);

		// Clicking the locked zone opens the inaccessible fold-out and hides the level highlight.
		zone.OnZoneClicked();
		Assert.True(Find<UIFoldOut>("InaccessibleFoldOut").m_GroupActive);
		Assert.False(Find<UIGroup>("LevelHighlight").m_GroupActive);
	}

	[Fact]
	public void UnlockedPanelShowsBestHeightInWholeMetresAndFadesInWhenAsked()
	{
		StartGame(Scenes.Menu);
		GameData data = P_GameManager.instance.m_GameData;
		EndlessModeInfoPanel panel = Find<EndlessModeInfoPanel>("EndlessModeInfoPanel");
		CanvasGroup canvas = panel.GetComponent<CanvasGroup>();
		data.m_EndlessMountainUnlocked = true;
		data.m_EndlessModeMaxHeightClimbed = 152.6f;

		// Passing true fades the panel in over about a second.
		panel.UpdateState(true);
		Host.RunFrame();
		Assert.InRange(canvas.alpha, 0f, 0.5f);
		Host.RunSeconds(1.1f);
		Assert.Equal(1f, canvas.alpha);
		Assert.Equal("PeakAvailable", MaterialOf(Find<MapZoneEndless>("EndlessMountain")));
		Assert.True(Find<UIGroup>("LevelCompleted").m_GroupActive);
		Assert.True(Find<UIGroup>("HeightClimbed").m_GroupActive);
		Assert.True(Find<UIGroup>("LevelSelector").m_GroupActive);
		// 152.6 is rounded to 153m.
		Assert.Equal("153m", Find<Text>("HeightClimbedText").text);

		data.m_EndlessModeMaxHeightClimbed = 0f;
		// Passing false applies without a fade, and a best of 0 hides the completed and height
		// groups.
		panel.UpdateState(false);
		Assert.Equal(1f, canvas.alpha);
		Assert.False(Find<UIGroup>("LevelCompleted").m_GroupActive);
		Assert.False(Find<UIGroup>("HeightClimbed").m_GroupActive);

		// Once unlocked, clicking the zone no longer opens the inaccessible fold-out.
		Find<MapZoneEndless>("EndlessMountain").OnZoneClicked();
		Assert.False(Find<UIFoldOut>("InaccessibleFoldOut").m_GroupActive);
		Assert.False(Find<UIGroup>("LevelHighlight").m_GroupActive);
	}

	[Fact]
	public void PanelButtonShowsTheLauncherWhoseButtonLoadsTheEndlessBase()
	{
		StartGame(Scenes.Menu);
		Find<EndlessModeInfoPanel>("EndlessModeInfoPanel").GetLevelSelectButton().onClick.Invoke();
		Assert.True(Find<UIGroup>("LevelLauncher").m_GroupActive);

		Find<Button>("ClimbButton").onClick.Invoke();
		Host.RunFrames(2);
		Assert.Equal(Scenes.EndlessBase, Util.GetCurrentSceneNameKey());
		Assert.NotNull(EndlessModeManager.instance);
	}

	[Fact]
	public void CompletedAnimCountsUpFromTheOldBest()
	{
		StartGame(Scenes.Menu);
		P_GameManager.instance.m_GameData.m_EndlessModeMaxHeightClimbed = 105f;
		Text height = Find<Text>("HeightClimbedText");
		List<string> shown = new List<string>();

		// The count starts from 100 and rises in steps of 2 to the stored 105, ending on 105
		// instead of 106.
		Find<EndlessModeInfoPanel>("EndlessModeInfoPanel").PlayCompletedAnim(false, true, 100f);
		Assert.True(Find<UIGroup>("LevelCompleted").m_GroupActive);
		Assert.True(Find<UIGroup>("HeightClimbed").m_GroupActive);
		for (int i = 0; i < 120; i++)
		{
			// Records the text only when it changes, so each value appears once.
			if (shown.Count == 0 || shown.Last() != height.text)
			{
				shown.Add(height.text);
			}
			Host.RunFrame();
		}
		Assert.Equal(new[] { "100m", "102m", "104m", "105m" }, shown);
	}

	[Fact]
	public void RevealParticlesPlayOnlyAfterASceneChange()
	{
		StartGame(Scenes.Menu);
		// In the first menu load the reveal does not play its particles.
		Find<EndlessModeInfoPanel>("EndlessModeInfoPanel").Handler_PlayRevealAnimation(null);
		Assert.False(Find<ParticleSystem>("UnlockParticles").isPlaying);

		P_GameManager.instance.LoadNewScene(Scenes.Menu, false);
		Host.RunFrames(2);
		Find<EndlessModeInfoPanel>("EndlessModeInfoPanel").Handler_PlayRevealAnimation(null);
		Assert.True(Find<ParticleSystem>("UnlockParticles").isPlaying);
	}

	[Fact]
	public void PopupShowsItsTermsFadesInAndItsButtonClicksTheRealButton()
	{
		StartGame(Scenes.Menu);
		UIInfoPopup popup = Find<UIInfoPopup>("InfoPopup");
		int displayed = 0;
		int closed = 0;
		// Counters check that each popup event is raised once; finally unsubscribes them from the
		// static events.
		UIInfoPopup.InfoPopupAction onDisplayed = () => displayed++;
		UIInfoPopup.InfoPopupAction onClosed = () => closed++;
		UIInfoPopup.OnPopupDisplayed += onDisplayed;
		UIInfoPopup.OnPopupClosed += onClosed;
		try
		{
			Find<LevelMenu>("LevelMenu").SendEventShowBonusChallengeInfoPopup(Find<LevelInfoPanel>("LevelInfoPanel"));
			Host.RunFrame();
			Assert.InRange(popup.GetComponent<CanvasGroup>().alpha, 0f, 0.5f);
			Host.RunSeconds(1.1f);
			Assert.Equal(1f, popup.GetComponent<CanvasGroup>().alpha);
			Assert.Equal("Bonus challenges unlocked!", In<Text>(popup, "Heading").text);
			Assert.Equal("Climb this peak again against the clock, or with few injuries.", In<Text>(popup, "Detail").text);
			// TapHint is the animator's name, and the state it plays is UITapHint.
			Assert.Equal("UITapHint", In<Animator>(popup, "TapHint").m_StatePlaying);
			Assert.Equal(1, displayed);

			// The popup's button clicks the level panel's own button, which loads the level two
			// frames later.
			In<Button>(popup, "SelectorButton").onClick.Invoke();
			Assert.False(popup.m_GroupActive);
			Assert.Equal(1, closed);
			Host.RunFrames(2);
			Assert.Equal(Scenes.Level, Util.GetCurrentSceneNameKey());
		}
		finally
		{
			UIInfoPopup.OnPopupDisplayed -= onDisplayed;
			UIInfoPopup.OnPopupClosed -= onClosed;
		}
	}

	[Fact]
	public void PopupsAfterThePeakPopupPutTheTapHintBack()
	{
		StartGame(Scenes.Menu);
		LevelMenu menu = Find<LevelMenu>("LevelMenu");
		UIInfoPopup popup = Find<UIInfoPopup>("InfoPopup");
		RectTransform hint = In<RectTransform>(popup, "TapHint");
		ZoneInfoPanel peak = Find<ZoneInfoPanel>("ZoneInfoPanel1");
		menu.SendEventShowFirstPeakAvailableInfoPopup(peak);
		Action[] others =
		{
			() => menu.SendEventShowEndlessModeInfoPopup(Find<EndlessModeInfoPanel>("EndlessModeInfoPanel")),
			() => menu.SendEventShowBonusChallengeInfoPopup(Find<LevelInfoPanel>("LevelInfoPanel")),
			() => In<Button>(popup, "SelectorButton").onClick.Invoke(),
		};
		foreach (Action other in others)
		{
			// The first-peak popup moves the tap hint down to -100.
			menu.SendEventShowFirstPeakAvailableInfoPopup(peak);
			Assert.Equal(new Vector2(0f, -100f), hint.anchoredPosition);
			other();
			// Any other popup, or closing this one through its button, puts the hint back at -60.
			Assert.Equal(new Vector2(0f, -60f), hint.anchoredPosition);
		}
		// The last click was on the peak popup's button, which brought up the not-enough-coins
		// popup.
		Assert.Equal("Not enough coins", In<Text>(popup, "Heading").text);
	}
}
