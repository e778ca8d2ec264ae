/*
 * Runs 120 frames and checks the title screen's text, then taps the middle and, 90 frames later,
 * checks that the main menu lists its four buttons.
 */
using Xunit;

public class StartTests
{
    [Fact]
    public void TitleScreenTapFadesToMainMenuWithItsButtons()
    {
        GameHost host = new GameHost();

        string title = host.Run("frames 120", "screen");
        Assert.Contains("screen StartScreen", title);
        Assert.Contains("\"PRESS BUTTON TO PLAY\"", title);

        string menu = host.Run("tap 0.5 0.5", "frames 90", "screen");
        Assert.Contains("screen MainMenu", menu);
        Assert.Contains("\"Single Player\"", menu);
        Assert.Contains("\"Options\"", menu);
        Assert.Contains("\"Info\"", menu);
        Assert.Contains("\"Exit Game\"", menu);
    }
}
