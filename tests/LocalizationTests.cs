using System.Collections.Generic;
using System.Linq;
using Branevia.HorizonChase.Input.Model;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The game's text table (Resources "Localization" -> CSV) read by TextLocalization, in two languages.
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

            // A language the table lacks shows the key.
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

    [Fact]
    public void EachOfferedLanguageChosenInTheOptionsShowsItsTextOnTheOptionsAndTheModeMenu()
    {
        var exceptions = new List<string>();
        Application.LogCallback log = (message, stack, type) => { if (type == LogType.Exception) exceptions.Add(message); };
        Application.logMessageReceived += log;
        try
        {
            MenuTests.ToModeMenu();
            MenuTests.Walk(KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.DownArrow);
            // The languages after English, in the order the options' dropdown lists them.
            foreach (string code in new[] { "pt", "fr", "es", "de", "it", "ru", "jp", "cs", "tw", "kr" })
            {
                // Options; the tabs focused by the bumper keys; down to the language list, opened on the current one, and down to the next.
                MenuTests.Walk(KeyCode.Return, KeyCode.PageDown, KeyCode.PageUp, KeyCode.DownArrow, KeyCode.Return, KeyCode.DownArrow, KeyCode.Return);
                Assert.Equal(code, TextLocalization.CurrentLanguage);
                string Expected(string key) => TextLocalization.GetAll(key)[System.Array.IndexOf(TextLocalization.AvailableLanguages, code)];
                var names = GameObject.Find("OPTIONS_GENERAL/Items").GetComponentsInChildren<Text>().Select(t => t.text);
                Assert.Equal(new[] { "language", "units", "speeches" }.Select(Expected), names);
                MenuTests.Walk(KeyCode.Escape, "MODE_SELECTION");
                Assert.Equal(Expected("game_mode_description_options"), MenuTests.Text("MODE_SELECTION/Description"));
            }
            Assert.Empty(exceptions);
        }
        finally
        {
            Application.logMessageReceived -= log;
            TextLocalization.SelectLanguage("en");
        }
    }
}
