using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using GTA;
using ScriptHookDotNet;
using umbrellaCS;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class UmbrellaTests
{
    StringWriter log = new StringWriter();

    void Start(string ini = "")
    {
        string dll = typeof(umbrella).Assembly.Location;
        File.WriteAllText(Path.Combine(Path.GetDirectoryName(dll), "umbrella.ini"), "[CONFIG]\n" + ini);
        umbrella.umbHolding = umbrella.Manualmode = umbrella.ManualUmbHold = false;
        Console.SetOut(log);
        Host.Load(dll);
    }

    void Rain(string ini = "")
    {
        Start(ini);
        Host.Set("weather", "Drizzle");
        Host.Run(6000);
    }

    static string Held()
    {
        return World.Objects.Single(o => o.AttachedTo == Host.Player.Character).Model.Name;
    }

    [Fact]
    public void RainOpensTheUmbrellaOnTheLeftHandAndClearWeatherPutsItAway()
    {
        Rain();
        Assert.Equal("EC_CHAR_BROLLIE", Held());
        Assert.Contains("EC_CHAR_BROLLIE attached to LeftHand", log.ToString());
        Assert.Contains("walk_hold", log.ToString());
        Host.Set("weather", "Sunny");
        Host.Run(3000);
        Assert.Empty(World.Objects);
        Assert.Contains("umbrella_close", log.ToString());
    }
}
