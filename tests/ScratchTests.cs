using Xunit;
using Xunit.Abstractions;

public class ScratchTests : World
{
    readonly ITestOutputHelper log;
    public ScratchTests(ITestOutputHelper log) { this.log = log; }

    [Fact]
    public void Scratch()
    {
        Program.Start();
        Run("press OpenNewGameContainer 0", "wait 1", "press StartNewGame", "wait 1");
        log.WriteLine(output.ToString());
        log.WriteLine(Screen());
    }
}
