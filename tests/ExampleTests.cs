/*
 * Runs the example program with console output captured, then checks its exit code and the setup,
 * army, start and winner lines it prints.
 */
using System;
using System.IO;
using Xunit;

public class ExampleTests : GameTest
{
    [Fact]
    public void TheExamplePlaysASandboxBattleToItsEnd()
    {
        var output = new StringWriter();
        var console = Console.Out;
        Console.SetOut(output);
        int exitCode;
        // The finally restores the console even if Main throws.
        try { exitCode = Program.Main(); }
        finally { Console.SetOut(console); }

        string text = output.ToString();
        Assert.Equal(0, exitCode);
        Assert.Contains("Spawn tool: BABY $0", text);
        Assert.Contains("HUMANS: 4 $220  ZOMBIES: 18 $180", text);
        Assert.Contains("PRESS TAB TO START THE BATTLE", text);
        Assert.Matches("(HUMANS|ZOMBIES) WIN!", text);
    }
}
