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

        // Up looks up, unless Y is inverted.
        float pitch = Game1.Instance.Player.mRotation.y;
        host.Run("mouse 0 0.1", "frames 2");
        Assert.Equal(pitch + 0.2f, Game1.Instance.Player.mRotation.y, 3);
        Game1.Instance.Player.mInvertedY = true;
        host.Run("mouse 0 0.1", "frames 2");
        Assert.Equal(pitch, Game1.Instance.Player.mRotation.y, 3);
    }

    [Fact]
    public void HeldWWalksStraightAheadFiveASecondOnFootAndTenFlying()
    {
        // Entering clicks Create World low on the right, then the middle to close the help: the
        // locked cursor takes no motion from that.
        GameHost host = new GameHost();
        host.EnterNewWorld();
        Player player = Game1.Instance.Player;

        host.Run("key W 1");
        Assert.Equal(0, player.mPosition.x, 3);
        Assert.Equal(5, player.mPosition.z, 3);

        host.Run("key F", "key Q 1", "key W 1");
        Assert.Equal(15, player.mPosition.z, 3);
    }
}
