using System;
using System.IO;
using Host;
using UnityEngine.Hosting;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The host's scene with a fresh data folder, driven by typed commands as a user would.
/// </summary>
public class GameHost
{
    public readonly StringWriter Output = new StringWriter();
    public readonly HostSession Session;
    public readonly string DataPath;

    public GameHost(bool pad = false, string dataPath = null)
    {
        DataPath = dataPath ?? Path.Combine(Path.GetTempPath(), "discovery-test-" + Guid.NewGuid().ToString("N"));
        HostApplication.PersistentDataPath = DataPath;
        Session = new HostSession(Output);
        Session.Pad = pad;
        Session.Start();
    }

    /// <summary>
    /// Runs the commands and returns what they printed.
    /// </summary>
    public string Run(params string[] commands)
    {
        Output.GetStringBuilder().Clear();
        foreach (string command in commands)
            Session.Execute(command);
        return Output.ToString();
    }

    /// <summary>
    /// Where the screen shows a text, as a user reads it off `screen`: "X Y" for tap or click.
    /// </summary>
    public string Find(string label)
    {
        foreach (string line in Run("screen").Split('\n'))
        {
            string quoted = "\"" + label + "\" ";
            int at = line.IndexOf(quoted, StringComparison.Ordinal);
            if (at >= 0)
                return line.Substring(at + quoted.Length).Trim();
        }
        throw new InvalidOperationException("\"" + label + "\" is not on the screen:\n" + Output);
    }

    /// <summary>
    /// Taps the text shown on the screen and lets the game run half a second.
    /// </summary>
    public string Tap(string label)
    {
        return Run("tap " + Find(label), "frames 15");
    }

    /// <summary>
    /// Clicks the text shown on the screen and lets the game run half a second.
    /// </summary>
    public string Click(string label)
    {
        return Run("click " + Find(label), "frames 15");
    }

    /// <summary>
    /// With the mouse, from the start: title, main menu, Single Player, New World, Create World,
    /// past the help.
    /// </summary>
    public void EnterNewWorld()
    {
        Run("frames 30", "click 0.5 0.5", "frames 90");
        Click("Single Player");
        Click("New World");
        Click("Create World");
        Run("frames 45", "click 0.5 0.5", "frames 5");
    }
}
