/*
 * Each test builds a GhostServer with players, two calendar entries for track 2 and stored games,
 * then runs the whole game through RacePlay.BootAndPlay with an input file, a frame count and a
 * callback called once per frame. The callback copies EngineLoop.GuiText and the state of the
 * Tournament button at fixed frames, because the screen changes as the scripted input goes on.
 * After the run, assertions check those copies, the last GUI text and the request lines in
 * server.Received. Each test ends with RacePlay.Quit, and all of them sit in the EngineLoop xUnit
 * collection, so xUnit does not run them in parallel with each other.
 */
using System;
using System.Linq;
using Magic.Gui.Unity.Controls;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>J18, J28: the calendar's tournament on Wengen, open to the first place of its qualifier, started from the main
    /// menu with the Player's input files (race-tournament.txt, race-tournament-not-qualified.txt, race-tournament-qualifying.txt).</summary>
    [Collection("EngineLoop")]
    public class TournamentTests
    {
        // the server stand-in as `--player Anna a1 --qualifier WorldCup,Wengen,-0.5,0 --tournament WorldCup,Wengen,-0.5,1,0
        // --game 'Anna,2,6165,DATA'` makes it
        private static GameServer.GhostServer Tournament()
        {
            var server = new GameServer.GhostServer();
            server.AddPlayer("Anna", App.Core.Global.EncodeValue("a1"));
            // Starting half a day back and lasting one day puts the current time in the middle of
            // both entries, so both are open whenever the test runs.
            DateTime start = DateTime.UtcNow.AddDays(-0.5);
            // This is the qualifier entry; the next one, which differs in the boolean and the
            // trailing 1, is the tournament, matching the command line above.
            server.AddCalendarTrack("WorldCup", 2, 0, 0, true, start, start.AddDays(1), "Wengen");
            server.AddCalendarTrack("WorldCup", 2, 0, 0, false, start, start.AddDays(1), "Wengen", 1);
            // The time is in milliseconds: 6165 is shown as "0:06.165" in the ranking asserted
            // below.
            server.AddGame(server.FindPlayer("Anna"), 2, 6165, "DATA");
            return server;
        }

        private static bool TournamentEnabled()
        {
            // IsEnabledInTree also counts a disabled parent control, so this checks whether the
            // player can actually press the button.
            return ((Control)State.Get<StateGameMenuTrackSelection>().ButtonTournament).IsEnabledInTree();
        }

        [Fact]
        public void J18_APlayerWhoQualifiedSeesTheRunningTournamentAndRacesItIntoItsRanking()
        {
            GameServer.GhostServer server = Tournament();
            string info = null;
            // It starts as false so the assertion fails if frame 89 is never reached.
            bool enabled = false;
            RacePlay.BootAndPlay("race-tournament.txt", 881, frame =>
            {
                // The snapshot is taken only at frame 89, while the track selection shows the
                // tournament; by the end of the run the screen has moved on to the ranking.
                if (frame == 89) { info = EngineLoop.GuiText; enabled = TournamentEnabled(); }
            }, server);
            Assert.Contains("Label (x:520, y:260, w:260, h:30) \"The tournament is running: ", info);  // and the time left
            Assert.True(enabled, "the qualified player's Tournament is enabled");
            Assert.Contains("command=starttournamentmode&trackid=2&raceclass=0", server.Received);
            // The test counts the exact lines; a third newgame request, or a missing one, fails
            // it.
            Assert.Equal(2, server.Received.Count(l => l == "command=newgame&tournamentid=2"));  // the race's and the next one
            Assert.Contains(server.Received, l => l.StartsWith("command=getranking&tournamentid=2"));
            Assert.Contains("Label (x:20, y:60, w:500, h:30) \"Tournament\"", EngineLoop.GuiText);   // the tournament's ranking:
            Assert.Contains("Label (x:130, y:135, w:200, h:30) \"Anna\"", EngineLoop.GuiText);       // Anna
            Assert.Contains("Label (x:450, y:135, w:130, h:30) \"0:06.165\"", EngineLoop.GuiText);   // with her time
            RacePlay.Quit();
        }

        [Fact]
        public void J18_AGuestAndAPlayerWhoDidNotQualifySeeNotQualifiedAndTheirTournamentStaysDisabled()
        {
            GameServer.GhostServer server = Tournament();  // and Ben's faster qualifier time takes the one place
            server.AddPlayer("Ben", App.Core.Global.EncodeValue("b1"));
            // 5000 ms is less than Anna's 6165 ms, so Ben holds the only place and Anna is not
            // qualified.
            server.AddGame(server.FindPlayer("Ben"), 2, 5000, "DATA");
            string guest = null, anna = null;
            // Both start as true so that an unreached frame 74 or 179 also fails the assertion.
            bool guestEnabled = true, annaEnabled = true;
            RacePlay.BootAndPlay("race-tournament-not-qualified.txt", 200, frame =>
            {
                // Frame 74 comes before the login and frame 179 after Anna has logged in, so one
                // run covers both the guest and the player.
                if (frame == 74) { guest = EngineLoop.GuiText; guestEnabled = TournamentEnabled(); }
                if (frame == 179) { anna = EngineLoop.GuiText; annaEnabled = TournamentEnabled(); }
            }, server);
            const string notQualified = "Label (x:520, y:260, w:260, h:30) \"You did not qualify for the tournament.\"";
            Assert.Contains(notQualified, guest);
            Assert.Contains(notQualified, anna);
            Assert.Contains("Label (x:420, y:10, w:200, h:30) \"Anna\"", anna);  // logged in
            Assert.False(guestEnabled || annaEnabled, "Tournament stays disabled");
            Assert.DoesNotContain(server.Received, l => l.StartsWith("command=starttournamentmode"));
            RacePlay.Quit();
        }

        [Fact]
        public void J18_AQualifierRunThatTakesTheTournamentsPlaceQualifiesInTheSameStartAndTheTrackShowsItsTimeAndWeather()
        {
            // the server of race-tournament-qualifying.txt: Anna's 6.500 s takes the tournament's one place, Mia's 7.000 s does not
            var server = new GameServer.GhostServer();
            server.AddPlayer("Anna", App.Core.Global.EncodeValue("a1"));
            server.AddPlayer("Mia", App.Core.Global.EncodeValue("m1"));
            DateTime start = DateTime.UtcNow.AddDays(-0.5);
            server.AddCalendarTrack("WorldCup", 2, 0, 0, true, start, start.AddDays(1), "Wengen");
            server.AddCalendarTrack("WorldCup", 2, 0, 0, false, start, start.AddDays(1), "Wengen", 1);
            server.AddGame(server.FindPlayer("Anna"), 2, 6500, "DATA");
            server.AddGame(server.FindPlayer("Mia"), 2, 7000, "DATA");
            string before = null, back = null;
            // message starts false and can only become true; the two enabled flags start opposite
            // to what is expected, so a missing snapshot fails.
            bool enabledBefore = true, enabledBack = false, message = false;
            RacePlay.BootAndPlay("race-tournament-qualifying.txt", 1780, frame =>
            {
                if (frame == 99) { before = EngineLoop.GuiText; enabledBefore = TournamentEnabled(); }
                if (frame == 964) { back = EngineLoop.GuiText; enabledBack = TournamentEnabled(); }
                // This runs on every frame, so a message box that appears at any point in the run
                // is caught.
                message |= EngineLoop.GuiText.Contains("Label (x:200, y:200, w:400, h:60)");  // a message box's text
            }, server);
            // the running tournament's canvas: no tournament time yet, the weather
            Assert.Contains("Label (x:520, y:230, w:200, h:30) \"--:--.---\"", before);
            Assert.Contains("Label (x:720, y:230, w:60, h:30) \"Sun\"", before);
            Assert.Contains("\"You did not qualify for the tournament.\"", before);
            Assert.False(enabledBefore);
            // back from her qualification run (6.165 s, first) in the same start: qualified
            Assert.Contains("\"The tournament is running: ", back);
            Assert.True(enabledBack, "Tournament is enabled");
            Assert.False(message, "no bonus code message after the improved runs");
            Assert.Contains("command=starttournamentmode&trackid=2&raceclass=0", server.Received);
            // Her 6.165 s replaces the stored 6.500 s and ranks her first.
            Assert.Contains("Label (x:520, y:230, w:200, h:30) \"0:06.165 (1.)\"", EngineLoop.GuiText);  // her tournament time and place
            RacePlay.Quit();
        }
    }
}
