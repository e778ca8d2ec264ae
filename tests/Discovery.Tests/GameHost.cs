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

    public GameHost()
    {
        DataPath = Path.Combine(Path.GetTempPath(), "discovery-test-" + Guid.NewGuid().ToString("N"));
        HostApplication.PersistentDataPath = DataPath;
        Session = new HostSession(Output);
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
}
