/*
 * A UI group that warns when its level-select button is unassigned and hands that button to
 * callers.
 */
using UnityEngine;
using UnityEngine.UI;

public class LevelInfoPanel : UIGroup
{
	[SerializeField] private Button m_ButtonLevelSelect;

	protected override void Awake()
	{
		base.Awake();

		Util.WarnIfObjectNull(() => m_ButtonLevelSelect);
	}

	public Button GetLevelSelectButton()
	{
		return m_ButtonLevelSelect;
	}
}
