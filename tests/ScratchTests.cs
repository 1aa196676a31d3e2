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
        Run("wait 2", "press AcceptGDPRConsent", "press OpenNewGameContainer 0", "wait 1", "press StartNewGame", "wait 3");
        Player.PlayHand();
        Run("wait 3");
        log.WriteLine(output.ToString());
        log.WriteLine(Screen());
    }
}
