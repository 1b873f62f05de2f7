/// <summary>
/// The endless mountain on the map. A click on it (the host's touch) goes to its handler.
/// </summary>
public class MapZoneEndless : MapZone
{
	public delegate void DelOnZoneClicked();
	public DelOnZoneClicked Handler_OnZoneClicked;

	public void UpdateMaterialBasedOnZoneStatus(ZoneStatus zoneStatus)
	{
		SetZoneVisuals(zoneStatus);
	}

	public void OnZoneClicked()
	{
		if (Handler_OnZoneClicked != null)
		{
			Handler_OnZoneClicked();
		}
	}
}
