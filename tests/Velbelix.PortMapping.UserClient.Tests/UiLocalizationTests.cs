using Velbelix.PortMapping.Shared;

namespace Velbelix.PortMapping.UserClient.Tests;

public sealed class UiLocalizationTests
{
    [Fact]
    public void WindowTextComesBackInTheChosenLanguageAndUnknownTextUnchanged()
    {
        Assert.Equal("Connect", UiLocalization.Translate("Подключиться", UiLanguage.English));
        Assert.Equal("Verbinden", UiLocalization.Translate("Подключиться", UiLanguage.German));
        Assert.Equal("Підключитися", UiLocalization.Translate("Подключиться", UiLanguage.Ukrainian));
        // A device code is not a key, so it passes through unchanged even in German.
        Assert.Equal("123 456 789", UiLocalization.Translate("123 456 789", UiLanguage.German));
    }
}
