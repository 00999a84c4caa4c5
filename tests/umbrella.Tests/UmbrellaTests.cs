/*
 * Drives the umbrella script through Host's virtual clock and checks the prop in World.Objects,
 * the player's attached prop and the console log. Each test rewrites umbrella.ini next to the
 * script dll, resets the script's static flags and reloads it, so nothing carries over between
 * tests. Parallel runs are disabled because Host, World and Console output are shared statics.
 * Tests change conditions with Host.Set, send keys with Host.Press and let scripts tick with
 * Host.Run before asserting.
 */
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
    /// <summary>
    /// Start redirects console output here, so assertions can search the lines that Host.Log
    /// writes.
    /// </summary>
    StringWriter log = new StringWriter();

    void Start(string ini = "")
    {
        string dll = typeof(umbrella).Assembly.Location;
        // SettingsFile swaps the dll extension for .ini, so umbrella.dll reads umbrella.ini. The
        // [CONFIG] header puts every ini line into that section.
        File.WriteAllText(Path.Combine(Path.GetDirectoryName(dll), "umbrella.ini"), "[CONFIG]\n" + ini);
        // These statics survive Host.Load, which clears only scripts and world, so they are reset
        // by hand.
        umbrella.umbHolding = umbrella.Manualmode = umbrella.ManualUmbHold = false;
        Console.SetOut(log);
        Host.Load(dll);
    }

    void Rain(string ini = "")
    {
        Start(ini);
        Host.Set("weather", "Drizzle");
        // Six virtual seconds give the script time to react to the drizzle before the assertions
        // run.
        Host.Run(6000);
    }

    static string Held()
    {
        // Single throws unless exactly one object is attached to the player, so this also proves
        // that no second prop is attached.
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

    [Theory]
    [InlineData("interior", "true")]
    [InlineData("weapon", "Pistol")]
    public void RainOpensNothingIndoorsOrWithAWeapon(string name, string value)
    {
        Start();
        Host.Set(name, value);
        Host.Set("weather", "Raining");
        Host.Run(10000);
        Assert.Empty(World.Objects);
    }

    [Theory]
    [InlineData("interior", "true")]
    [InlineData("weapon", "Pistol")]
    public void GoingInsideOrDrawingAWeaponClosesIt(string name, string value)
    {
        Rain();
        Host.Set(name, value);
        Host.Run(2000);
        Assert.Empty(World.Objects);
        Assert.Contains("umbrella_close", log.ToString());
    }

    [Fact]
    public void AVehicleDeletesItAndEndsManualMode()
    {
        Start();
        Host.Press(Keys.U);
        Host.Run(6000);
        Host.Set("vehicle", "true");
        Host.Run(1000);
        Assert.Empty(World.Objects);
        Assert.False(umbrella.Manualmode);
        Assert.DoesNotContain("umbrella_close", log.ToString());
        Host.Set("vehicle", "false");
        Host.Set("weather", "Raining");
        Host.Run(8000);
        Host.Press(Keys.U);
        Host.Run(10000);
        Assert.Empty(World.Objects);
    }

    [Fact]
    public void DeathDetachesItAndLeavesItInTheWorld()
    {
        Rain();
        Host.Set("dead", "true");
        Host.Run(300);
        // Single requires the prop to stay in World.Objects after death; only AttachedTo is
        // cleared.
        Assert.Null(World.Objects.Single().AttachedTo);
        Assert.Contains("no longer needed", log.ToString());
    }

    [Fact]
    public void TheKeyOpensItInSunshineAndClosesItAgain()
    {
        Start();
        Host.Press(Keys.U);
        Host.Run(6000);
        Assert.Equal("EC_CHAR_BROLLIE", Held());
        Host.Press(Keys.U);
        Host.Run(6000);
        Assert.Empty(World.Objects);
        Assert.False(umbrella.Manualmode);
    }

    [Fact]
    public void TheKeyClosesTheAutomaticUmbrellaUntilPressedAgain()
    {
        Rain();
        Host.Press(Keys.U);
        Host.Run(10000);
        Assert.Empty(World.Objects);
        Host.Press(Keys.U);
        Host.Run(6000);
        Assert.Equal("EC_CHAR_BROLLIE", Held());
    }

    [Theory]
    [InlineData("", Keys.K, false)]
    [InlineData("UMBRELLA_KEY=K", Keys.U, false)]
    [InlineData("UMBRELLA_KEY=K", Keys.K, true)]
    public void OnlyTheConfiguredKeyWorks(string ini, Keys key, bool opens)
    {
        Start(ini);
        Host.Press(key);
        Host.Run(6000);
        Assert.Equal(opens, World.Objects.Any());
    }

    [Theory]
    [InlineData("UMBRELLA_MODEL=5", "AMB_WATERCAN")]
    [InlineData("UMBRELLA_MODEL=99", "EC_CHAR_BROLLIE")]
    public void UmbrellaModelChoosesTheProp(string ini, string model)
    {
        Rain(ini);
        Assert.Equal(model, Held());
    }

    [Fact]
    public void RandomModelChoosesOneOfTheSeventeenEachTime()
    {
        string[] models = { "EC_CHAR_BROLLIE", "EC_CHAR_BROLLIE02", "EC_CHAR_BROLLIE03", "W_CUE", "AMB_WATERCAN", "AMB_STOPSIGN",
            "AMB_CLIPBOARD", "AMB_SLEDGEHAMMER", "AMB_RAKE", "AMB_PICKAXE", "AMB_ICECONE01", "CJ_SAXF", "AMB_SPANNER",
            "AMB_NEWSPAPER_2", "AMB_DRILL", "AMB_BROOM", "AMB_BOOKOPEN" };
        Start("RANDOM_MODEL=true");
        string[] held = new string[8];
        for (int i = 0; i < held.Length; i++)
        {
            Host.Set("weather", "Drizzle");
            Host.Run(6000);
            held[i] = Held();
            Host.Set("weather", "Sunny");
            Host.Run(3000);
        }
        Assert.Subset(models.ToHashSet(), held.ToHashSet());
        // All eight picks must come from the list and must not all be the same. If the pick is
        // uniform, eight equal draws happen with a chance of 1 in 17^7.
        Assert.True(held.Distinct().Count() > 1);
    }
}
