/*
 * Checks what the game decides when the player reaches a level's top and when the menu opens with
 * a given save. The endless mountain unlocks only from the last level in the level list, and only
 * once. The first-peak popup depends on the saved count, and unlocking the peak spawns a
 * celebration. ReachTheTop swaps the level list when it is given one, grapples onto the level end,
 * and returns after the first menu frame.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Make;

public class GameDecisionsTests : GameTest
{
	private static bool PopupShows(string heading)
	{
		UIInfoPopup popup = Find<UIInfoPopup>("InfoPopup");
		// True only while the popup is active and its Heading text matches exactly.
		return popup.m_GroupActive && popup.GetComponentsInChildren<Text>().First(t => t.name == "Heading").text == heading;
	}

	/// <summary>Climbs the level, with the given level list if any, and grapples onto its end marker; returns once the map has started.</summary>
	private void ReachTheTop(params string[] levelNames)
	{
		Climb();
		if (levelNames.Length > 0)
		{
			// Overwrites the private level list so that Scenes.Level is no longer the last level.
			Host.Set(P_GameManager.instance, "m_LevelNames", levelNames);
		}
		Object.FindObjectOfType<PlayerController>().GrappleConnected(Vector2.zero, Find<Transform>("LevelEnd").gameObject);
		Assert.True(Host.RunUntil(() => Util.GetCurrentSceneNameKey() == Scenes.Menu));
		Host.RunFrame();
	}

	[Fact]
	public void TheTopOfTheLastLevelSavesAndTheMapRevealsTheMountainOnce()
	{
		ReachTheTop();
		Assert.Contains("\"m_EndlessMountainUnlocked\":true", File.ReadAllText(Path.Combine(m_SaveFolder, "GameData.json")));
		EndlessModeInfoPanel panel = Find<EndlessModeInfoPanel>("EndlessModeInfoPanel");
		// The first reveal shows the panel while it is still fading in, with particles playing.
		Assert.Equal((true, true), (panel.m_GroupActive, Find<ParticleSystem>("UnlockParticles").isPlaying));
		Assert.InRange(panel.GetComponent<CanvasGroup>().alpha, 0f, 0.5f);
		Assert.True(PopupShows("Endless Mountain unlocked!"));

		P_GameManager.instance.LoadNewScene(Scenes.Menu, false);
		Host.RunFrames(3);
		// After reloading the menu the panel is fully shown with no particles and no popup, so the
		// reveal happens only once.
		Assert.Equal((1f, false, false), (Find<EndlessModeInfoPanel>("EndlessModeInfoPanel").GetComponent<CanvasGroup>().alpha, Find<ParticleSystem>("UnlockParticles").isPlaying, Find<UIInfoPopup>("InfoPopup").m_GroupActive));
	}

	[Fact]
	public void TheTopOfAnEarlierLevelUnlocksNothing()
	{
		ReachTheTop(Scenes.Level, "L02_Later");
		Assert.False(P_GameManager.instance.m_GameData.m_EndlessMountainUnlocked);
		Assert.False(Find<EndlessModeInfoPanel>("EndlessModeInfoPanel").m_GroupActive);
		Assert.False(Find<UIInfoPopup>("InfoPopup").m_GroupActive);
	}

	[Fact]
	public void TheFirstPeakPopupNeedsItsCostAndNoPeakAndItsUnlockCelebrates()
	{
		// A save written with 99 shows no popup; the same save with 100 does.
		Scenes.WriteSave(m_SaveFolder, 99);
		StartGame(Scenes.Menu);
		Host.RunFrame();
		Assert.False(Find<UIInfoPopup>("InfoPopup").m_GroupActive);

		Scenes.WriteSave(m_SaveFolder, 100);
		StartGame(Scenes.Menu);
		Host.RunFrame();
		Assert.True(PopupShows("A peak is ready to unlock!"));
		((RectTransform)Find<ScrollRect>("MapScrollView").content).anchoredPosition = new Vector2(-50f, 10f);
		Find<Button>("SelectorButton").onClick.Invoke();
		ParticleSystem celebration = Find<ParticleSystem>("UnlockCelebration(Clone)");
		Assert.Equal((true, new Vector3(-50f, 10f, 0f)), (celebration.isPlaying, celebration.transform.position));
		// The celebration object is destroyed between 4.9 and 5.1 seconds.
		Host.RunSeconds(4.9f);
		Assert.False(celebration == null);
		Host.RunSeconds(0.2f);
		Assert.True(celebration == null);

		// Even with more credits, a reload after the unlock shows no popup again.
		P_GameManager.instance.m_GameData.m_NumCredits = 500;
		P_GameManager.instance.LoadNewScene(Scenes.Menu, false);
		Host.RunFrames(3);
		Assert.False(Find<UIInfoPopup>("InfoPopup").m_GroupActive);
	}
}
