using UnityEngine;
using Xunit;

public class SmokeTest : GameTest
{
	[Fact]
	public void MenuLoads()
	{
		StartGame(Scenes.Menu);
		Assert.Equal("The Foothills", Make.Find<UnityEngine.UI.Text>("ZoneName").text);
	}
}
