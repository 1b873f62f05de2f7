/// <summary>
/// String keys for looking up translated text, and the names of values that a translation fills in
/// where it writes them as {[Name]}.
/// </summary>
public static class Constants
{
	// Localisation keys
	public const string m_LKEY_ZoneNamePreFix = "MapZone_Name_";
	public const string m_LKEY_MainMenu_CurrencyShop_PercentFree = "MainMenu_CurrencyShop_PercentFree";
	public const string m_LKEY_MainMenu_Dialogue_NeedMoreCoins = "MainMenu_Dialogue_NeedMoreCoins";

	// Localisation parameters, written {[Name]} in a translation
	public const string m_LOC_Param_PercentageExtra = "PercentageExtra";
	public const string m_LOC_Param_NumCoins = "NumCoins";
}
