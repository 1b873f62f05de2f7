using UnityEngine;

/// <summary>
/// Fold-outs are mutually exclusive: opening one closes every other open fold-out and restores its
/// origin group.
/// </summary>
public class UIFoldOut : UIGroup
{
	public delegate void UIFoldOutAction(FoldOutType openedFoldOutType);
	public static 	event UIFoldOutAction 	OnOpen;

	[SerializeField] private FoldOutType m_FoldOutType;
	[SerializeField] private UIGroup m_OriginUIGroup;

	#region Implementation of UIGroup

	protected override void Start ()
	{
		base.Start ();

		// Each fold-out listens to the static event, including its own broadcasts.
		OnOpen += HandleEventFoldOutOpened;
	}

	void OnDestroy()
	{
		OnOpen -= HandleEventFoldOutOpened;
	}

	public override void SetActiveState (bool switchOn)
	{
		if (switchOn && !m_GroupActive) 
		{
			// Broadcast before activating, so this fold-out is still inactive when its own handler
			// runs and only the others close. An open fold-out broadcasts nothing, as the others
			// are closed already.
			SendEventOnOpened (m_FoldOutType);
		}

		base.SetActiveState (switchOn);
	}

	#endregion

	private void HandleEventFoldOutOpened(FoldOutType openedFoldOutType)
	{
		if (m_GroupActive) 
		{
			SetActiveState (false);

			if (m_OriginUIGroup != null) 
			{
				m_OriginUIGroup.SetActiveState (true);
			}
		}
	}

	public void SendEventOnOpened(FoldOutType openedFoldOutType)
	{
		if (OnOpen != null) 
		{
			OnOpen (openedFoldOutType);
		}
	}
}
