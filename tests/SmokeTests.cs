using Xunit;
public class SmokeTests
{
	[Fact]
	public void StartScreen()
	{
		Play.Start();
		Play.Launch();
		Play.Seconds(1, "thrust");
		Assert.True(Play.Shows("NEW WAVE") || Play.Shows("JET"), Play.Text);
	}
}
