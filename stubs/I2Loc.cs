// Stand-in for the I2 Localization plug-in (I2.Loc), not its code. The translations are read from
// the game's own terms file, Localization.tsv (a header line, then term <tab> translation), which
// ships beside the game's library.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace I2.Loc
{
	public static class LocalizationManager
	{
		private static readonly string TermsFile = Path.Combine(AppContext.BaseDirectory, "Localization.tsv");

		private static Dictionary<string, string> s_Translations;

		public static string GetTranslation(string term)
		{
			if (s_Translations == null)
			{
				// Only the second column is read, so there is one language and no switching
				// between languages, unlike I2, which picks the current language's translation.
				s_Translations = File.ReadAllLines(TermsFile).Skip(1).Select(l => l.Split('\t')).Where(p => p.Length > 1).ToDictionary(p => p[0], p => p[1]);
			}
			return s_Translations.TryGetValue(term, out string translation) ? translation : null;
		}
	}

	/// <summary>The terms the game's scripts read by name.</summary>
	public static class ScriptLocalization
	{
		public static string MainMenu_InfoPopup_EndlessModeUnlocked { get { return LocalizationManager.GetTranslation("MainMenu_InfoPopup_EndlessModeUnlocked"); } }
		public static string LevelLauncher_EndlessMountainLevelDescription { get { return LocalizationManager.GetTranslation("LevelLauncher_EndlessMountainLevelDescription"); } }
		public static string MainMenu_InfoPopup_BonusChallengesUnlocked { get { return LocalizationManager.GetTranslation("MainMenu_InfoPopup_BonusChallengesUnlocked"); } }
		public static string MainMenu_InfoPopup_BonusChallengesDescription { get { return LocalizationManager.GetTranslation("MainMenu_InfoPopup_BonusChallengesDescription"); } }
		public static string MainMenu_InfoPopup_FirstPeakAvailableToUnlock { get { return LocalizationManager.GetTranslation("MainMenu_InfoPopup_FirstPeakAvailableToUnlock"); } }
		public static string MainMenu_InfoPopup_FirstPeakAvailableDescription { get { return LocalizationManager.GetTranslation("MainMenu_InfoPopup_FirstPeakAvailableDescription"); } }
		public static string MainMenu_NotEnoughFunds { get { return LocalizationManager.GetTranslation("MainMenu_NotEnoughFunds"); } }
		public static string MainMenu_InfoPopup_NotEnoughFundsToUnlockPeak { get { return LocalizationManager.GetTranslation("MainMenu_InfoPopup_NotEnoughFundsToUnlockPeak"); } }
		public static string FailMenu_OutOfTime { get { return LocalizationManager.GetTranslation("FailMenu_OutOfTime"); } }
		public static string FailMenu_TooManyInjuries { get { return LocalizationManager.GetTranslation("FailMenu_TooManyInjuries"); } }
	}

	/// <summary>Puts its term's translation, with the parameters of the object's LocalizationParamsManager filled in, on the object's Text.</summary>
	public class Localize : MonoBehaviour
	{
		public string Term { get; private set; }

		public void SetTerm(string primary)
		{
			Term = primary;
			OnLocalize();
		}

		public void OnLocalize()
		{
			string translation = LocalizationManager.GetTranslation(Term) ?? Term;
			LocalizationParamsManager parameters = GetComponent<LocalizationParamsManager>();
			if (parameters != null)
			{
				translation = parameters.ApplyParameters(translation);
			}
			// Only a UI Text is written, unlike I2's Localize, which also drives other targets
			// such as TextMeshPro and images.
			GetComponent<Text>().text = translation;
		}
	}

	/// <summary>Values for the {[Name]} parameters in a translation.</summary>
	public class LocalizationParamsManager : MonoBehaviour
	{
		private readonly Dictionary<string, string> m_Params = new Dictionary<string, string>();

		public void SetParameterValue(string ParamName, string ParamValue, bool localize = true)
		{
			m_Params[ParamName] = ParamValue;
			Localize localizeComponent = GetComponent<Localize>();
			if (localize && localizeComponent != null && localizeComponent.Term != null)
			{
				localizeComponent.OnLocalize();
			}
		}

		internal string ApplyParameters(string translation)
		{
			foreach (KeyValuePair<string, string> param in m_Params)
			{
				translation = translation.Replace("{[" + param.Key + "]}", param.Value);
			}
			return translation;
		}
	}
}
