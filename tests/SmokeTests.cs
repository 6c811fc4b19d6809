using Xunit;

public class SmokeTests
{
	[Fact]
	public void PlaysALevel()
	{
		CEPlayer player = TestGame.Play(1, true);
		Assert.NotNull(player);
		TestGame.Until(() => TestGame.Log.Contains("Level Failed!"), 20);
		Assert.Contains("Level Failed!", TestGame.Log);
	}
}
