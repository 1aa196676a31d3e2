/*
 * Starts the game under a chosen device culture and checks which language is picked and how
 * entries come out: Latin-script text is kept as is, Arabic is reshaped and reversed, Hebrew is
 * reversed, and unknown languages fall back to English.
 */
using Xunit;

public class LanguageTests : World
{
    string Start(string culture)
    {
        Culture(culture);
        Program.Start();
        return Language.instance.Get(11);
    }

    [Fact]
    public void LatinScriptLanguageIsChosenByTheDevice()
    {
        Assert.Equal("C'est votre tour", Start("fr-FR"));
        Run("wait 1");
        Assert.Contains("DrawModeText text \"Dominos Classique\"", Screen());
    }

    [Fact]
    public void UnknownLanguageFallsBackToEnglish()
    {
        Assert.Equal("It's your turn", Start("sw-KE"));
    }

    [Fact]
    public void ArabicIsReshapedAndReversed()
    {
        Assert.Equal("\uFED9\uFEAD\uFEED\uFEA9 \uFEE5\uFE8E\uFEA3", Start("ar-SA"));
    }

    [Fact]
    public void ArabicPlaceholderIsReplacedBeforeReshaping()
    {
        // The inserted letters are reshaped along with the rest, so neither the placeholder 10 nor
        // their plain code point survives.
        Start("ar-EG");
        string text = Language.instance.Get(55, "10", "\u0644\u0627");
        Assert.DoesNotContain("10", text);
        Assert.DoesNotContain("\u0644", text, System.StringComparison.Ordinal);
    }

    [Fact]
    public void HebrewIsReversed()
    {
        Assert.Equal("\u05DA\u05E8\u05D5\u05EA", Start("he-IL"));
    }

    [Fact]
    public void MalayIsChosenThroughTheLocale()
    {
        Assert.Equal("Giliran anda", Start("ms-MY"));
        Assert.True(Analytics.instance.isMalay);
    }

    [Fact]
    public void GetReplacesThePlaceholderAndBlanksUnknownKeys()
    {
        // Get puts its last argument in place of the placeholder 3, and a null argument leaves 3
        // standing; key 59 yields an empty string.
        Start("en-GB");
        Assert.Equal("Started 5 minutes ago", Language.instance.Get(36, "3", "5"));
        Assert.Equal("Started 3 minutes ago", Language.instance.Get(36, "3", null));
        Assert.Equal("", Language.instance.Get(59));
    }
}
