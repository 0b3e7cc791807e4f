/*
 * Tests the recipe terminal and the RecipeBook search behind it. A solo game starts for each test
 * through the field initializer, the baker is stood before the terminal and drives it with key
 * presses and typed search text, and each result is read from the RecipeResult label. Dispose
 * resets the language to English before ending the game, because the second test switches to
 * Romanian.
 */
using Brasatro.Core;
using Brasatro.Game.Player;
using Brasatro.Game.Stations;
using Brasatro.Game.UI;
using Brasatro.Host;
using Brasatro.Tests.Player;
using TMPro;
using Unity.Netcode;
using UnityEngine;
using Xunit;

namespace Brasatro.Tests.Office
{
    /// <summary>The recipe terminal and its panel, through the host's Bakery scene.</summary>
    [Collection("Engine")]
    public sealed class RecipeTests : System.IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so every test gets a fresh solo game and its
        /// own baker.
        /// </summary>
        readonly NetworkObject _me = Solo.Start();

        /// <summary>
        /// The language goes back to English first, so the next test does not start in Romanian.
        /// </summary>
        public void Dispose() { Loc.Set(Language.English); Solo.End(); }

        static string Result => GameObject.Find("RecipeResult").GetComponent<TMP_Text>().text;

        [Fact]
        public void UsingTheTerminalOpensThePanelTypingFindsTheRecipeAndEscapeClosesIt()
        {
            // Counts Opened events to prove that one press raises it exactly once; the handler
            // comes off in finally because Opened is static and would stay subscribed.
            int opened = 0;
            void Count() => opened++;
            RecipeScreen.Opened += Count;
            try
            {
                // 1.2 m in front of the terminal, looking 20 degrees down, so the baker aims at it
                // and its hint shows.
                Solo.Stand(_me, OfficeScene.RecipeTerminalPosition + new Vector3(0f, 0f, -1.2f), 20f);
                Assert.Equal(RecipeTerminal.Hint, _me.GetComponent<PlayerHands>().Hint);
                Program.Execute("press e");
                Assert.True(RecipeScreen.IsOpen);
                Assert.Equal(1, opened);
                // The open panel frees the cursor for typing; closing it locks the cursor again,
                // as checked below.
                Assert.Equal(CursorLockMode.None, Cursor.lockState);

                Program.Execute("type RecipeSearch baguette");
                Assert.Equal("> BAGUETTE\n  1. Flour from the sack\n  2. Sifter: hold E for 3 s\n  3. Jug: fill it at the sink\n" +
                             "  4. Mixer: flour + water, hold E for 3 s\n  5. Oven: 8 s (not 16!)\n  6. At the counter, in the shop", Result);
                Program.Execute("type RecipeSearch pizza");
                // A miss echoes the query inside typographic quotes.
                Assert.Equal("No recipe for “pizza”.", Result);

                // Escape shuts the panel, and that same press doesn't pause the game.
                Program.Execute("press escape");
                Assert.False(RecipeScreen.IsOpen);
                Assert.False(PauseMenu.IsOpen);
                Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
            }
            finally { RecipeScreen.Opened -= Count; }
        }

        [Fact]
        public void TheSearchIgnoresCaseAndAccentsReadsStepsAndMarksRecipesStillToCome()
        {
            // In Romanian, a query in either language matches recipe names and step words, with
            // case, padding spaces and accents ignored.
            Loc.Set(Language.Romanian);
            Assert.Equal(new[] { "Baguette" }, RecipeBook.Find("  BAGHETA ").ConvertAll(r => r.Name));
            Assert.Equal(new[] { "Baguette" }, RecipeBook.Find("cuptor").ConvertAll(r => r.Name));
            Assert.Equal(new[] { "Baguette" }, RecipeBook.Find("oven").ConvertAll(r => r.Name));
            // An empty query matches every recipe, four in all.
            Assert.Equal(4, RecipeBook.Find("").Count);

            RecipeScreen.Open();
            Program.Execute("type RecipeSearch pâine");
            // A recipe still to come shows only its heading and the coming-soon marker, in the
            // current language.
            Assert.Equal("> PÂINE\n  [în curând]", Result);
        }
    }
}
