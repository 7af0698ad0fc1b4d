/*
 * Drives the game's title, round, repair and leaderboard flow through simulated gamepad input and
 * checks the resulting UI text, physics state and saved leaderboard file. Each test gets a fresh
 * temporary persistent data folder from the constructor, and Dispose deletes it again. Tests reach
 * the game only through the static MainManager.Instance, so Boot must run before any member of
 * Manager is read. StartRound and WinRound build on Boot and on each other, so every later step
 * begins from the same title-then-round sequence.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.GameFoundation;
using UnityEngine.GameFoundation.Sample;
using UnityEngine.InputSystem;
using UnityEngine.Playables;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test loads the example's scenes and plays them through the gamepad; J1 and J18 run in each boot.
/// </summary>
public class GameTests : IDisposable
{
    /// <summary>
    /// Read on every use rather than cached, so each access sees whatever instance is current after
    /// that test's Boot.
    /// </summary>
    static MainManager Manager => MainManager.Instance;
    readonly string m_Board;

    public GameTests()
    {
        // Pointing persistentDataPath at a new temp folder per test keeps one test's saved
        // leaderboard from leaking into another.
        Application.persistentDataPath = Directory.CreateTempSubdirectory("game").FullName;
        m_Board = Path.Combine(Application.persistentDataPath, "leaderboards.json");
    }

    /// <summary>
    /// Deletes the parent folder of m_Board recursively, which is the temp folder made in the
    /// constructor.
    /// </summary>
    public void Dispose() => Directory.Delete(Path.GetDirectoryName(m_Board), true);

    /// <summary>
    /// Builds one saved-run JSON object, for example Run("Ann", 83) gives {"name":"Ann","time":83}.
    /// </summary>
    static string Run(string name, int time) => $"{{\"name\":\"{name}\",\"time\":{time}}}";
    static Piece Piece(int index) => Manager.mainHouse.pieces[index];
    static void Set(string control, object value) => InputAction.SetControl("<Gamepad>/" + control, value);

    /// <summary>
    /// Holds the button for the given time and then releases it; without the release the button
    /// would stay held into later steps.
    /// </summary>
    static void Press(string button, float seconds)
    {
        Set(button, 1f);
        MainScene.Wait(seconds);
        Set(button, 0f);
    }

    /// <summary>
    /// Changes only x and z and keeps the current height, then waits 0.04 s so the game can react
    /// to the new position before anything is asserted.
    /// </summary>
    static void MoveTo(Component thing, float x, float z)
    {
        thing.transform.position = new Vector3(x, thing.transform.position.y, z);
        MainScene.Wait(0.04f);
    }

    Entity Boot(params string[] savedRuns)
    {
        // The file is written only when runs are passed, so Boot() with no arguments leaves no
        // leaderboard file and the title ranking stays empty.
        if (savedRuns.Length > 0)
            File.WriteAllText(m_Board, "{\"Items\":[" + string.Join(",", savedRuns) + "]}");
        MainScene.Boot();
        // The first entity is treated as the player throughout the tests.
        return Manager.entities[0];
    }

    Entity StartRound(params string[] savedRuns)
    {
        Entity player = Boot(savedRuns);
        // Pressing South on the title starts the round, and the 2.5 s wait comes before any
        // in-round checks.
        Press("buttonSouth", 0.1f);
        MainScene.Wait(2.5f);
        return player;
    }

    // Plays for seconds after the round's first 0.6 s, takes the largest piece and repairs.
    Entity WinRound(float seconds, params string[] savedRuns)
    {
        Entity player = StartRound(savedRuns);
        MainScene.Wait(seconds);
        // (-10, 20) is the spot where PromptsFollowRepairSpotAndTarget expects the "Repair!"
        // prompt, so holding South there repairs the house.
        MoveTo(player, -10, 20);
        Press("buttonSouth", 2.2f);
        return player;
    }

    [Fact]
    public void TitleListsSavedRunsFastestFirst()
    {
        Boot(Run("Ann", 83), Run("Bob", 41));
        // Times are shown as minutes:seconds and sorted fastest first, so Bob's 41 s comes before
        // Ann's 83 s, which is shown as 01:23.
        Assert.Equal("1. Bob\n00:41\n2. Ann\n01:23\n", Manager.rankingText.text);
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        Assert.False(Cursor.visible);
        Assert.Equal(PlayState.Playing, Manager.titleTimeline.state);
    }

    [Fact]
    public void TitleWithoutLeaderboardIsEmpty()
    {
        Boot();
        Assert.Equal("", Manager.rankingText.text);
    }

    [Fact]
    public void AStartsRoundAndExplodesHouse()
    {
        StartRound();
        Assert.True(Manager.isPlaying);
        Assert.Equal("<color=red>0</color> / 21", Manager.collectText.text);
        Assert.All(Manager.mainHouse.pieces, p => Assert.True(!p.m_Rigidbody.isKinematic && p.m_Minimap.enabled));
        Assert.Contains(Manager.mainHouse.pieces, p => p.m_Rigidbody.velocity.sqrMagnitude > 0);
        // The layer 12 self-collision ignore is expected to be off right after the explosion and
        // on one second later.
        Assert.False(Physics.GetIgnoreLayerCollision(12, 12));
        MainScene.Wait(1);
        Assert.True(Physics.GetIgnoreLayerCollision(12, 12));
    }

    [Fact]
    public void StickWalksForwardAndBackAtHalfSpeed()
    {
        Entity player = StartRound();
        Set("leftStick", new Vector2(0, 1));
        MainScene.Wait(1);
        // At full stick, one second of walking is expected to cover 2.94 units.
        Assert.Equal(2.94, player.transform.position.z, 0.01);
        Assert.Equal(true, player.m_Animator.values["Moving"]);
        Assert.Equal(8f, player.m_Animator.values["Velocity Z"]);
        Set("leftStick", new Vector2(0, -1));
        MainScene.Wait(1);
        // Backing up is expected at half speed, so 1.47 units in one second.
        Assert.Equal(2.94 + 0.06 - 1.47, player.transform.position.z, 0.01);
        Assert.Equal(180, player.transform.eulerAngles.y, 1);
        // With the player inactive, the new stick value must not reach m_InputMove, which keeps
        // the last backward input.
        player.gameObject.SetActive(false);
        Set("leftStick", new Vector2(1, 0));
        Assert.Equal(new Vector2(0, -1), player.m_InputMove);
    }

    [Fact]
    public void SprintIsFasterAndDrainsStamina()
    {
        Entity player = StartRound();
        Set("buttonEast", 1f);
        Set("leftStick", new Vector2(0, 1));
        MainScene.Wait(1);
        // Sprinting covers 4.41 units per second, 1.5 times the walking 2.94.
        Assert.Equal(4.41, player.transform.position.z, 0.01);
        Assert.Equal(true, player.m_Animator.values["Sprint"]);
        // One second of sprinting leaves 0.9 stamina, so about 10 s drains it fully, which is why
        // the next test waits 10.1 s.
        Assert.Equal(0.9, Manager.staminaBar.rectTransform.localScale.x, 0.001);
        Assert.Equal(Manager.regularStaminaColour, Manager.staminaBar.color);
    }

    [Fact]
    public void EmptyStaminaLocksSprintUntilFullAgain()
    {
        Entity player = StartRound();
        Set("leftStick", new Vector2(0, 1));
        Set("buttonEast", 1f);
        MainScene.Wait(10.1f);
        Assert.Equal(Manager.exhaustedStaminaColour, Manager.staminaBar.color);
        Assert.Equal(false, player.m_Animator.values["Sprint"]);
        Set("buttonEast", 0f);
        MainScene.Wait(1);
        // After one second of rest, stamina has only partly refilled, and a sprint press is still
        // refused until the bar is back to its regular colour.
        Assert.InRange(Manager.staminaBar.rectTransform.localScale.x, 0.3f, 0.33f);
        Press("buttonEast", 0.1f);
        Assert.Equal(false, player.m_Animator.values["Sprint"]);
        MainScene.Wait(3);
        Assert.Equal(Manager.regularStaminaColour, Manager.staminaBar.color);
        Press("buttonEast", 0.1f);
        Assert.Equal(true, player.m_Animator.values["Sprint"]);
    }

    [Fact]
    public void XJumpsOnlyFromGround()
    {
        Entity player = StartRound();
        Press("buttonWest", 0.04f);
        Assert.Equal(10, player.m_Rigidbody.velocity.y);
        Assert.Equal(1, player.m_Animator.values["Jumping"]);
        player.transform.position = new Vector3(0, 5, 0);
        MainScene.Wait(0.04f);
        Press("buttonWest", 0.1f);
        // In the air a second press must not reset the upward velocity to 10, so it keeps decaying
        // from the first jump.
        Assert.InRange(player.m_Rigidbody.velocity.y, 9.9f, 9.99f);
        player.transform.position = Vector3.zero;
        MainScene.Wait(0.04f);
        Assert.Equal(0, player.m_Animator.values["Jumping"]);
    }

    [Fact]
    public void RightStickTurnsCameraAndWalkingFollowsIt()
    {
        Entity player = StartRound();
        Set("rightStick", new Vector2(1, 0.5f));
        MainScene.Wait(1);
        // The stick's vertical part goes straight to the camera's Y axis, while one second of full
        // horizontal input turns the move space by 90 degrees.
        Assert.Equal(0.5f, player.m_FreeLook.m_YAxis.m_InputAxisValue);
        Assert.Equal(90, player.m_MoveSpace.eulerAngles.y, 0.1);
        Set("rightStick", new Vector2(0, 0));
        Set("leftStick", new Vector2(0, 1));
        MainScene.Wait(1);
        // Forward input now moves the player along x, following the turned camera.
        Assert.Equal(2.94, player.transform.position.x, 0.01);
    }

    [Fact]
    public void TouchingPiecesCollectsEachOnceAndTheyTrail()
    {
        Entity player = StartRound();
        MoveTo(player, 3, 20);
        // 10 of 21 is below half the target, so it shows red; the full 21 later shows orange.
        Assert.Equal("<color=red>10</color> / 21", Manager.collectText.text);
        Assert.False(Piece(0).m_Minimap.enabled);
        MoveTo(player, 7, 20);
        MoveTo(player, 3, 20);
        Assert.Equal("<color=orange>21</color> / 21", Manager.collectText.text);
        float apart = (Piece(1).transform.position - player.m_Follower.position).magnitude;
        MainScene.Wait(1);
        // Collected pieces trail the follower, closing at least half the gap within one second.
        Assert.True((Piece(1).transform.position - player.m_Follower.position).magnitude < apart / 2);
    }

    [Fact]
    public void ExplodedPieceInWaterLowersTarget()
    {
        StartRound();
        MoveTo(Piece(3), 20, 20);
        Assert.Equal("<color=red>0</color> / 1", Manager.collectText.text);
    }

    [Fact]
    public void LostPieceCountsOnceUntilReset()
    {
        StartRound();
        // Moving the same piece into the water twice, with a move out in between, lowers the
        // target only once, to 16.
        MoveTo(Piece(0), 20, 20);
        MoveTo(Piece(0), 0, 30);
        MoveTo(Piece(0), 20, 20);
        Assert.Equal(16, Manager.TotalCollectAmount);
        Manager.mainHouse.Restore();
        MainScene.Wait(1.1f);
        Manager.ExplodeHouse();
        MoveTo(Piece(0), 20, 20);
        // After Restore and a new explosion, sending that piece into the water again still leaves
        // the target at 16.
        Assert.Equal(16, Manager.TotalCollectAmount);
    }

    [Fact]
    public void PromptsFollowRepairSpotAndTarget()
    {
        Entity player = StartRound();
        Assert.False(Manager.interactionText.gameObject.activeSelf);
        MoveTo(player, 0, 15);
        Assert.Equal("Cannot Repair...", Manager.interactionText.text);
        MoveTo(player, 0, 5);
        Assert.False(Manager.interactionText.gameObject.activeSelf);
        // Near (0, 5) no prompt shows and repair checks are off; at (0, 15) the prompt shows
        // "Cannot Repair..." instead.
        Assert.False(player.canCheckRepair);
        MoveTo(player, -10, 20);
        Assert.True(Manager.interactionText.gameObject.activeSelf);
        Assert.Equal("Repair!", Manager.interactionText.text);
    }

    [Fact]
    public void ARepairsHouseOnceTargetIsReached()
    {
        Entity player = StartRound();
        MainScene.Wait(1);
        MoveTo(player, -10, 20);
        Press("buttonSouth", 0.1f);
        Assert.False(Manager.isPlaying);
        Assert.Empty(player.collectedPieces);
        Assert.False(Physics.GetIgnoreLayerCollision(12, 12));
        Assert.All(Manager.mainHouse.pieces, p => Assert.True(p.m_Rigidbody.isKinematic && !p.m_Minimap.enabled));
        Assert.False(Manager.finishContainer.activeSelf);
        // The finish screen appears only after the repair has had a few seconds to play out.
        MainScene.Wait(4.2f);
        Assert.True(Manager.finishContainer.activeSelf);
        // Each repaired piece is expected back at its originalPos.
        Assert.Equal(0, (Piece(3).transform.position - Piece(3).originalPos).magnitude, 0.001);
    }

    [Fact]
    public void LosingEndGameChangesNothing()
    {
        StartRound();
        // EndGame(false) must leave the round running and the house still in pieces.
        Manager.EndGame(false);
        MainScene.Wait(2.2f);
        Assert.True(Manager.isPlaying);
        Assert.False(Manager.finishContainer.activeSelf);
        Assert.All(Manager.mainHouse.pieces, p => Assert.False(p.m_Rigidbody.isKinematic));
    }

    [Fact]
    public void FinishShowsRankAmongSavedRuns()
    {
        WinRound(4, Run("Ann", 3), Run("Bob", 600));
        // A 4 s run falls between Ann's 3 s and Bob's 600 s, so it ranks second.
        Assert.Equal("2!", Manager.finishRankText.text);
        Assert.Equal("00:04", Manager.finishScoreText.text);
        Assert.Equal(CursorLockMode.None, Cursor.lockState);
        Assert.True(Cursor.visible);
    }

    [Fact]
    public void RankingListsTenAndATieTakesTheEarlierRank()
    {
        // Eleven saved runs at time 0 plus a winning run at time 0 test both the ten-entry cap and
        // tie handling.
        WinRound(0, Enumerable.Range(1, 11).Select(i => Run("R" + i, 0)).ToArray());
        // Ten entries at two lines each, name and time, give 20 non-empty lines.
        Assert.Equal(20, Manager.rankingText.text.Split('\n', StringSplitOptions.RemoveEmptyEntries).Length);
        Assert.Equal("1!", Manager.finishRankText.text);
    }

    [Fact]
    public void SubmitSavesTruncatedRunAndReturnsToTitle()
    {
        Entity player = WinRound(4, Run("Bob", 83));
        Manager.finishName.text = "Ann";
        Manager.SubmitScore();
        Assert.False(Manager.finishContainer.activeSelf);
        Assert.Equal("1. Ann\n00:04\n2. Bob\n01:23\n", Manager.rankingText.text);
        MainScene.Wait(0.3f);
        Assert.Equal(Vector3.zero, player.transform.position);
        Scoring[] saved = JsonHelper.FromJson<Scoring>(File.ReadAllText(m_Board));
        // The display is sorted by time, but the file keeps runs in the order they were saved,
        // with the new run appended last.
        Assert.Equal(new[] { "Bob 83", "Ann 4" }, saved.Select(s => s.name + " " + s.time));
    }

    [Fact]
    public void EmptyNameIsSavedAsQuestionMarks()
    {
        WinRound(0);
        Manager.SubmitScore();
        Assert.StartsWith("1. ???\n", Manager.rankingText.text);
    }

    [Fact]
    public void TimerShowsWholeSecondsWhilePlaying()
    {
        StartRound();
        // The timer text stays unset until the round has run a little longer.
        Assert.Null(Manager.timerText.text);
        MainScene.Wait(0.5f);
        Assert.Equal("00:01", Manager.timerText.text);
    }

    [Theory]
    [InlineData(125.7f, "02:05")]
    [InlineData(6000f, "100:00")]
    public void TimeShowsMinutesAndSeconds(float seconds, string shown)
    {
        Boot();
        // Fractions are dropped and minutes don't wrap: 125.7 s gives 2 min 5 s, and 6000 s gives
        // 100:00.
        Assert.Equal(shown, Manager.GetTime(seconds));
    }

    [Theory]
    [InlineData(4, "red")]
    [InlineData(5, "green")]
    [InlineData(6, "orange")]
    public void CollectColourComparesWithHalfTheTarget(int collected, string colour)
    {
        Boot();
        Manager.TotalCollectAmount = 10;
        Manager.CollectAmount = collected;
        // The target is 10, so half is 5: below it shows red, exactly 5 shows green and above it
        // shows orange.
        Assert.Equal($"<color={colour}>{collected}</color> / 10", Manager.collectText.text);
    }

    [Theory]
    [InlineData(50, 32, 48)]
    [InlineData(0, 9999, 9999)]
    public void DamageIsAttackOverDefence(int defence, int least, int most)
    {
        Entity player = Boot();
        player.m_Attack = 10;
        player.m_Defence = defence;
        // With attack 10, defence 50 is expected to land between 32 and 48, while zero defence is
        // expected to give exactly 9999.
        Assert.InRange(Manager.CalculateDamage(player, player, 2), least, most);
    }

    [Fact]
    public void FollowerSnapsOrTrailsTarget()
    {
        Entity player = Boot();
        MoveTo(player, 5, 5);
        // The follower sits one unit up and one unit back on z from the player.
        Assert.Equal(new Vector3(5, 1, 4), player.m_Follower.position);
        player.m_Follower.GetComponent<FollowTransform>().delay = 0.01f;
        MoveTo(player, 15, 4);
        MainScene.Wait(1);
        // With a short delay, the follower has only partly caught up after one second, but 25 s
        // later it sits exactly at its new offset spot.
        Assert.InRange((player.m_Follower.position - new Vector3(5, 1, 4)).magnitude, 0.51f, 1.05f);
        MainScene.Wait(25);
        Assert.Equal(new Vector3(15, 1, 3), player.m_Follower.position);
    }

    [Theory]
    [InlineData("SampleDatabase", true)]
    [InlineData("OtherDatabase", false)]
    [InlineData("sampledatabase", false)]
    [InlineData(null, false)]
    public void VerifyDatabaseWantsExactlySampleDatabase(string name, bool verified)
    {
        // A null name means no database at all; only the exact, case-sensitive name
        // "SampleDatabase" passes verification.
        GameFoundationSettings.database = name == null ? null : new GameFoundationDatabase { name = name };
        Assert.Equal(verified, SamplesHelper.VerifyDatabase());
    }
}
