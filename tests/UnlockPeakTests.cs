/*
 * Tests that drive the menu's peak-unlock flow end to end: pressing a zone panel's unlock button
 * with a chosen coin balance, the popup shown when coins fall short, the coin shop it opens, the
 * advert dialogue shown after closing the shop, and what survives a fresh start. Tests locate UI
 * objects by name through Make.Find and Child, then invoke click listeners directly. Credits reads
 * and writes the live game data's coin count, so a test can change the balance partway through a
 * flow. Handlers attached to static events are removed before any assertion runs.
 */
using System.IO;
using System.Linq;
using AppStore;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Unlocking a peak through the not-enough-coins popup, the coin shop and the dialogue.
/// </summary>
public class UnlockPeakTests : GameTest
{
	private static T Child<T>(Component parent, string name) where T : Component
	{
		// GetComponentsInChildren also searches the parent itself but skips inactive objects, and
		// First throws when no match has exactly this name, so a renamed or hidden object fails
		// here.
		return parent.GetComponentsInChildren<T>().First(c => c.name == name);
	}

	private static void Tap(string buttonName)
	{
		// Invoking onClick runs the listeners even when the button is not interactable.
		Make.Find<Button>(buttonName).onClick.Invoke();
	}

	private static int Credits
	{
		get
		{
			return P_GameManager.instance.m_GameData.m_NumCredits;
		}
		set
		{
			// Writes the field directly rather than going through an award call, so a test can set
			// any balance mid-flow.
			P_GameManager.instance.m_GameData.m_NumCredits = value;
		}
	}

	private static string Material(int zone)
	{
		// Zone indices start at 0 while panel numbers start at 1: pressing panel 2 unlocks
		// Material(1).
		return MapZoneManager.instance.m_MapZones[zone].GetComponent<Renderer>().material.name;
	}

	private static string Shown(UICurrencyShopEntry entry)
	{
		Text bonus = Child<Text>(entry, "PercentageFree");
		// A disabled bonus label reads as "no bonus", so leftover hidden text is never compared; a
		// typical result is "+1200 20% free! $9.99".
		return Child<Text>(entry, "NumCoins").text + " " + (bonus.enabled ? bonus.text : "no bonus") + " " + Child<Text>(entry, "CashCost").text;
	}

	/// <summary>Starts in the menu with these coins and presses the unlock button of the peak's panel.</summary>
	private void PressUnlock(int panel, int credits)
	{
		StartGame(Scenes.Menu);
		Host.RunSeconds(1f);
		// The balance is set after the menu has run for a second, so it replaces whatever the
		// start loaded.
		Credits = credits;
		Child<Button>(Make.Find<ZoneInfoPanel>("ZoneInfoPanel" + panel), "UnlockButton").onClick.Invoke();
	}

	/// <summary>Fails to afford the peak, opens the shop from the popup and closes it again.</summary>
	private UIDialogueBox CloseShopShort(int panel, int credits)
	{
		PressUnlock(panel, credits);
		Tap("SelectorButton");
		Tap("CloseButton");
		// The dialogue is still inactive at this point and appears only a frame later.
		return Object.FindObjectOfType<UIDialogueBox>();
	}

	[Fact]
	public void TooFewCoins_FlashesCounterShowsPopupWhoseButtonOpensShop()
	{
		PressUnlock(2, 250);
		Host.RunSeconds(0.1f);

		UIInfoPopup popup = Object.FindObjectOfType<UIInfoPopup>();
		// A tenth of a second in, the flashing coin counter is below half alpha.
		Assert.True(Make.Find<Text>("NumCredits").alpha < 0.5f);
		Assert.True(popup.m_GroupActive && Make.Find<UIGroup>("EarnCoinsFaster").m_GroupActive);
		Assert.Equal(ScriptLocalization.MainMenu_NotEnoughFunds, Child<Text>(popup, "Heading").text);
		// A failed attempt keeps the coins and leaves zone 1 locked.
		Assert.Equal(250, Credits);
		Assert.Equal("PeakUnavailable", Material(1));

		Tap("SelectorButton");
		Assert.True(Make.Find<UICurrencyShop>("CurrencyShop").m_GroupActive);
	}

	[Fact]
	public void ShopEntries_ShowCoinsBonusAndStorePrice_ZeroBonusHidesAnyEarlierBonus()
	{
		PressUnlock(1, 0);
		Tap("SelectorButton");
		UICurrencyShopEntry small = Make.Find<UICurrencyShopEntry>("ShopEntry1");
		UICurrencyShopEntry large = Make.Find<UICurrencyShopEntry>("ShopEntry3");

		Assert.Equal("+100 no bonus $0.99", Shown(small));
		Assert.Equal("+1200 20% free! $9.99", Shown(large));

		// Reinitialising with a bonus of 0 must hide the 20% label this entry showed before.
		large.Initialise("coins_small", 100, 0);
		Assert.Equal("+100 no bonus $0.99", Shown(large));
	}

	[Fact]
	public void StoreNotReady_EntryShowsFixedLabelAndBuyingAwardsNothing()
	{
		StartGame(Scenes.Menu);
		BillingStore.AcceptPaymentsForTesting(true);

		// The shop is opened directly, not through the popup; the entry shows a fixed label
		// instead of a price, and buying logs a warning and awards nothing.
		Make.Find<UICurrencyShop>("CurrencyShop").Button_OpenShop();
		UICurrencyShopEntry entry = Make.Find<UICurrencyShopEntry>("ShopEntry2");
		Child<Button>(entry, "BuyButton").onClick.Invoke();

		Assert.Equal("购买", Child<Text>(entry, "CashCost").text);
		Assert.Equal(0, Credits);
		Assert.Contains(m_Warnings, w => w.Contains("buy coins_medium"));
	}

	[Fact]
	public void BuyButton_RefusedPurchaseAwardsNothing_PaidOneAwardsItsPackThroughAwardCredits()
	{
		PressUnlock(1, 0);
		Tap("SelectorButton");
		Button buy = Child<Button>(Make.Find<UICurrencyShopEntry>("ShopEntry3"), "BuyButton");
		int awarded = 0;
		// Recording the amount sent through OnCreditsAwarded proves paid coins arrive through the
		// award event.
		P_EconomyManager.EconomyManagerActionCredits onAwarded = (credits, anim) => awarded = credits;
		P_EconomyManager.OnCreditsAwarded += onAwarded;

		buy.onClick.Invoke();
		// The first click comes before payments are accepted, so it must leave 0.
		int creditsAfterRefusal = Credits;
		BillingStore.AcceptPaymentsForTesting(true);
		buy.onClick.Invoke();
		P_EconomyManager.OnCreditsAwarded -= onAwarded;

		Assert.Equal(0, creditsAfterRefusal);
		Assert.Equal(1200, Credits);
		Assert.Equal(1200, awarded);
	}

	[Fact]
	public void ClosingShopWhenCoinsNowCoverCost_UnlocksAtOnceAndForgetsZone()
	{
		PressUnlock(2, 0);
		Tap("SelectorButton");
		// Panel 2 costs 300, so closing the shop now unlocks at once: 300 - 300 = 0.
		Credits = 300;
		Tap("CloseButton");

		Assert.Equal(0, Credits);
		Assert.Equal("PeakAvailable", Material(1));
		// Reopening and closing the shop must not bring the dialogue back, which shows the pending
		// zone was cleared.
		Make.Find<UICurrencyShop>("CurrencyShop").Button_OpenShop();
		Tap("CloseButton");
		Host.RunFrames(2);
		Assert.False(Object.FindObjectOfType<UIDialogueBox>().m_GroupActive);
	}

	[Theory]
	[InlineData(250, 50)]
	[InlineData(500, 0)]
	public void ClosingShopShort_ShowsDialogueAFrameLaterWithCoinsStillNeededNeverBelowZero(int creditsAfterClosing, int coinsNeeded)
	{
		UIDialogueBox dialogue = CloseShopShort(2, 250);
		bool shownAtOnce = dialogue.m_GroupActive;
		Credits = creditsAfterClosing;
		// The heading uses the balance at this frame, not the one at closing time.
		Host.RunFrame();

		AdButton ad = dialogue.GetComponentInChildren<AdButton>();
		Assert.False(shownAtOnce);
		Assert.True(dialogue.m_GroupActive && ad.m_GroupActive);
		Assert.Equal("You need " + coinsNeeded + " more coins", Child<Text>(dialogue, "Heading").text);
		Assert.Equal("25", Child<Text>(ad, "NumAdditionalCoins").text);
	}

	[Fact]
	public void WatchedAdvert_ClosesDialogueAwardsSavesAndRetriesUnlockOnce()
	{
		UIDialogueBox dialogue = CloseShopShort(1, 0);
		Host.RunFrame();
		AdButton ad = dialogue.GetComponentInChildren<AdButton>();
		int retries = 0;
		ZoneInfoPanel.ZoneInfoPanelAction onCantAfford = panel => retries++;
		ZoneInfoPanel.OnTryingToUnlockZoneCantAfford += onCantAfford;

		ad.GetComponent<Button>().onClick.Invoke();
		// By 3.5 seconds the advert has closed the dialogue, retried the unlock once and saved 25
		// coins.
		Host.RunSeconds(3.5f);
		int retriesAfterAdvert = retries;
		string saved = File.ReadAllText(Path.Combine(m_SaveFolder, "GameData.json"));
		// A further success event adds 25 more for 50 in total but causes no second retry.
		ad.SendEventCoinEarnAdFinishedSuccessfully(25);
		ZoneInfoPanel.OnTryingToUnlockZoneCantAfford -= onCantAfford;

		Assert.False(dialogue.m_GroupActive);
		Assert.Contains("\"m_NumCredits\":25", saved);
		Assert.Equal(1, retriesAfterAdvert);
		Assert.Equal(1, retries);
		Assert.Equal(50, Credits);
	}

	[Fact]
	public void ZeroCoinAdvert_OnlyLogs()
	{
		UIDialogueBox dialogue = CloseShopShort(1, 0);
		Host.RunFrame();
		int retries = 0;
		ZoneInfoPanel.ZoneInfoPanelAction onCantAfford = panel => retries++;
		ZoneInfoPanel.OnTryingToUnlockZoneCantAfford += onCantAfford;

		// A zero-coin result only logs: no retry, no coins and no save file.
		dialogue.GetComponentInChildren<AdButton>().SendEventCoinEarnAdFinishedSuccessfully(0);
		ZoneInfoPanel.OnTryingToUnlockZoneCantAfford -= onCantAfford;

		Assert.Contains(m_Warnings, w => w.Contains("trying to earn: 0"));
		Assert.Equal(0, retries);
		Assert.Equal(0, Credits);
		Assert.False(File.Exists(Path.Combine(m_SaveFolder, "GameData.json")));
	}

	[Fact]
	public void Unlock_SpendsCostAndSurvivesANewStart_WhereOnlyTheNewPopupAnswers()
	{
		// 350 - 300 leaves 50, which must still be there after the restart below.
		PressUnlock(2, 350);
		Assert.Equal("PeakAvailable", Material(1));
		UIInfoPopup oldPopup = Object.FindObjectOfType<UIInfoPopup>();

		StartGame(Scenes.Menu);
		Assert.Equal(50, Credits);
		Assert.Equal(new[] { "PeakUnavailable", "PeakAvailable", "PeakUnavailable" }, Enumerable.Range(0, 3).Select(Material));

		Make.Find<ZoneInfoPanel>("ZoneInfoPanel3").GetZoneUnlockButton().onClick.Invoke();
		Assert.True(Object.FindObjectOfType<UIInfoPopup>().m_GroupActive);
		// The popup from the previous start stays inactive.
		Assert.False(oldPopup.m_GroupActive);

		// An unlocked peak is not bought twice.
		Credits = 400;
		Make.Find<ZoneInfoPanel>("ZoneInfoPanel2").GetZoneUnlockButton().onClick.Invoke();
		Assert.Equal(400, Credits);
	}
}
