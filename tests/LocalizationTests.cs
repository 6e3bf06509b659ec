using Branevia.HorizonChase.Input.Model;
using Xunit;

// J18: the game's text table (Resources "Localization" -> CSV) read by TextLocalization, in two languages.
public class LocalizationTests
{
    [Fact]
    public void TheTableAnswersAKeyInTwoLanguagesAndLabelsFollow()
    {
        Fresh.Start();
        try
        {
            TextLocalization.Init();
            Assert.Contains("pt", TextLocalization.AvailableLanguages);

            Assert.True(TextLocalization.SelectLanguage("en"));
            Assert.Equal("Keyboard (left)", TextLocalization.Localize("keyboard_device_name_left"));
            Assert.Equal("PLAYER 3", string.Format(TextLocalization.Localize("player_name_template"), 3));

            Assert.True(TextLocalization.SelectLanguage("pt"));
            Assert.Equal("Teclado (esquerda)", TextLocalization.Localize("keyboard_device_name_left"));
            // Labels that listen to OnLocalize follow the language: the keyboard device's name.
            Assert.Equal("Teclado (esquerda)", KeyboardDevice.LeftSide.Name);

            // A key without text in the language, and a language the table lacks, show the key.
            Assert.True(TextLocalization.SelectLanguage("fr"));
            Assert.Equal("*keyboard_device_name_left*", TextLocalization.Localize("keyboard_device_name_left"));
            Assert.False(TextLocalization.SelectLanguage("xx"));
            Assert.Equal("*none*", TextLocalization.Localize("none"));

            // A further table (RFC 4180 quoting) adds keys by the same language columns.
            Assert.True(TextLocalization.Load("KEY,en,fr,de,it,pt\ntest_quoted,\"One, \"\"two\"\"\nthree\",,,,\"Um, dois\"\n"));
            TextLocalization.SelectLanguage("en");
            Assert.Equal("One, \"two\"\nthree", TextLocalization.Localize("test_quoted"));
        }
        finally
        {
            TextLocalization.SelectLanguage("en");
        }
    }
}
