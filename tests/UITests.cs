/*
 * Checks the shared UI pieces on their own: UIGroup show, hide, fade and scale, fold-outs
 * replacing one another, and map dragging through UIDraggable. Each test starts a scene and drives
 * the components directly, then checks CanvasGroup values, linked renderers, transforms or logged
 * errors.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using static Make;

public class UITests : GameTest
{
	[Fact]
	public void UIGroupShowsAndHidesWithItsCanvasGroupAndLinkedMeshes()
	{
		StartGame(Scenes.Menu);
		UIGroup highlight = Find<UIGroup>("LevelHighlight");
		CanvasGroup canvasGroup = highlight.GetComponent<CanvasGroup>();
		Renderer ring = Find<Renderer>("HighlightRing");
		Assert.True(ring.enabled);

		highlight.SetActiveState(false);
		// Hiding zeroes alpha, stops interaction and raycasts, and disables the linked ring
		// renderer.
		Assert.Equal((0f, false, false, false), (canvasGroup.alpha, canvasGroup.interactable, canvasGroup.blocksRaycasts, ring.enabled));

		highlight.ToggleActiveState();
		Assert.Equal((1f, true, true, true), (canvasGroup.alpha, canvasGroup.interactable, canvasGroup.blocksRaycasts, ring.enabled));

		// The tap hint is configured not to block raycasts, shown or made interactive.
		UIGroup tapHint = Find<UIGroup>("TapHint");
		tapHint.SetInteractiveState(true);
		Assert.True(tapHint.m_GroupActive);
		// The tap hint becomes active but never blocks raycasts.
		Assert.False(tapHint.GetComponent<CanvasGroup>().blocksRaycasts);
		highlight.SetInteractiveState(false);
		Assert.False(canvasGroup.blocksRaycasts);
	}

	[Fact]
	public void FadeRunsOverFadeTimeTimesTimeScaleAndStopsWhenStateIsSet()
	{
		StartGame(Scenes.Menu);
		UIGroup launcher = Find<UIGroup>("LevelLauncher");
		CanvasGroup canvasGroup = launcher.GetComponent<CanvasGroup>();
		// At time scale 2 a 1 s fade takes 2 s of game time, so alpha is near 0.5 at 1 s.
		Time.timeScale = 2f;
		float started = Time.time;

		launcher.SetActiveStateWithFade(true, 1f);
		Assert.True(launcher.m_GroupActive);
		Assert.Equal(0f, canvasGroup.alpha);
		Host.RunUntil(() => Time.time >= started + 1f);
		Assert.InRange(canvasGroup.alpha, 0.45f, 0.55f);
		Host.RunUntil(() => Time.time >= started + 2.1f);
		Assert.Equal(1f, canvasGroup.alpha);

		launcher.SetActiveStateWithFade(false, 1f);
		Host.RunFrames(5);
		// Setting the state directly stops the fade-out, and alpha stays at 1.
		launcher.SetActiveState(true);
		Host.RunSeconds(2f);
		Assert.Equal(1f, canvasGroup.alpha);
	}

	[Fact]
	public void ScaleAnimationFollowsItsCurveFromTheOriginalScale()
	{
		StartGame(Scenes.Level);
		UIGroup countdown = Find<UIGroup>("RecoveryCountdown");

		float started = Time.time;
		countdown.SetActiveStateWithScale(true);
		Assert.True(countdown.m_GroupActive);
		Host.RunUntil(() => Time.time >= started + 0.35f);
		// From an original scale of 1.5 the curve overshoots to about 1.09 times it at 0.35 s,
		// then settles at 1.5.
		Assert.InRange(countdown.transform.localScale.x, 1.5f * 1.08f, 1.5f * 1.1f);

		Host.RunSeconds(0.5f);
		Assert.InRange(countdown.transform.localScale.x, 1.5f * 0.97f, 1.5f * 1.03f);
	}

	[Fact]
	public void OpeningAFoldOutClosesTheOpenOneAndShowsItsOrigin()
	{
		StartGame(Scenes.Menu);
		UIFoldOut zoneFoldOut = Find<UIFoldOut>("ZoneInfoFoldOut");
		UIFoldOut inaccessible = Find<UIFoldOut>("InaccessibleFoldOut");
		ZoneInfoPanel origin = Find<ZoneInfoPanel>("ZoneInfoPanel1");

		zoneFoldOut.SetActiveState(true);
		origin.SetActiveState(false);
		// Opening this fold-out closes the open one and shows its origin panel again.
		inaccessible.SetActiveState(true);

		Assert.True(inaccessible.m_GroupActive);
		Assert.False(zoneFoldOut.m_GroupActive);
		Assert.True(origin.m_GroupActive);
	}

	[Fact]
	public void DraggingAMapElementMovesTheMapWithItsButtonOff()
	{
		StartGame(Scenes.Menu);
		UIDraggable draggable = Object.FindObjectOfType<UIDraggable>();
		Button button = draggable.GetComponent<Button>();
		RectTransform map = Find<ScrollRect>("MapScrollView").content;

		draggable.OnBeginDrag(new PointerEventData());
		// The button is disabled while dragging, so a drag is not taken for a click.
		draggable.OnDrag(new PointerEventData { delta = new Vector2(-50f, 10f) });
		Assert.False(button.enabled);
		draggable.OnEndDrag(new PointerEventData());
		// The scroll adds 5 to y: 10 + 5 = 15.
		draggable.OnScroll(new PointerEventData { scrollDelta = new Vector2(0f, 5f) });

		Assert.True(button.enabled);
		Assert.Equal(new Vector2(-50f, 15f), map.anchoredPosition);
	}

	[Fact]
	public void MapElementWithoutTheMapLogsTheError()
	{
		StartGame(Scenes.Level);
		// The level scene has no map, so the new element logs this error.
		new GameObject("MapElement", typeof(Button), typeof(UIDraggable));
		Assert.Contains("Cannot find scroll rect obj with tag: MapScrollRect", m_Warnings);
	}
}
