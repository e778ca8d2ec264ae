using Discovery;
using Xunit;

public class InputTests
{
    [Fact]
    public void MouseClickOnOptionsOpensTheOptions()
    {
        GameHost host = new GameHost();
        host.Run("frames 30", "tap 0.5 0.5", "frames 90");

        string shown = host.Run("click " + host.Find("Options"), "frames 5", "screen");
        Assert.Contains("screen OptionsMenu", shown);
    }

    [Fact]
    public void PadDownAndSelectOpenTheScreenUnderTheSelection()
    {
        GameHost host = new GameHost(pad: true);
        host.Run("frames 30", "pad a", "frames 90");

        // Single Player is selected first; down moves to Options.
        string shown = host.Run("pad down", "pad a", "frames 5", "screen");
        Assert.Contains("screen OptionsMenu", shown);
    }

    [Fact]
    public void InTheGameTheWheelPicksASlotAndTheMouseTurnsThePlayer()
    {
        GameHost host = new GameHost();
        host.EnterNewWorld();
        Assert.Contains("screen HUD", host.Run("screen"));
        HUD hud = Game1.Instance.MainHUD;

        int selected = hud.MaterialButtons.IndexOf(hud.MaterialSelected);
        host.Run("wheel -1");
        Assert.Equal((selected + 1) % 12, hud.MaterialButtons.IndexOf(hud.MaterialSelected));
        host.Run("wheel 2");
        Assert.Equal((selected + 11) % 12, hud.MaterialButtons.IndexOf(hud.MaterialSelected));

        // A tenth of the screen to the right turns the player 0.2 (radians, at the options'
        // default sensitivity) about the vertical.
        float yaw = Game1.Instance.Player.mRotation.x;
        host.Run("mouse 0.1 0", "frames 2");
        Assert.Equal(yaw - 0.2f, Game1.Instance.Player.mRotation.x, 3);
    }
}
