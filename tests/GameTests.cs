/*
 * Plays the game end to end by sending text commands to Program.Run: clicks, button presses and
 * releases, axis and mouse settings, and waits. Each test then checks the text the last command
 * returns, the objects in the scene and the saved data.xml. xUnit runs the constructor before
 * every test, giving each test a new data folder, normal time scale, mouse-and-keyboard controls,
 * a restarted program and every button and axis let go. Input, Time, StartUI and Application keep
 * static state that all tests share, so the assembly attribute turns off parallel test runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.AI;
using Xunit;
using Object = UnityEngine.Object;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Plays each job as a player would, through the host example's commands and the scenes it builds.
/// </summary>
public class GameTests
{
    /// <summary>
    /// A grid cell at the far corner, used as the enemy's spot. Seen from the player's usual start
    /// at (-30, 0, 35) it is 66 units along x.
    /// </summary>
    private static readonly Vector3 Far = new Vector3(36, 0, 35);

    /// <summary>
    /// Resets every static value the tests change, because static state lasts from one test into
    /// the next.
    /// </summary>
    public GameTests()
    {
        // A new temporary folder for each test, so a data.xml written by one test is never read by
        // another.
        Application.dataPath = Directory.CreateTempSubdirectory().FullName;
        Time.timeScale = 1f;
        // ChoosingControlsSetsAndNamesThem and SightFollowsTheMouse… switch to DualShock4, and
        // without this reset the next test would keep those controls.
        StartUI.controlType = StartUI.ControlType.MouseKeyboard;
        Program.Start();
        // Input's held set is static, so a button still pressed when the last test ended would
        // stay held. Pressing it again would then not count as a new press. The short wait lets a
        // frame run with everything released.
        Play("release Fire1", "release Bomb", "release Share", "axis Vertical 0", "axis Horizontal 0", "wait 0.1");
    }

    /// <summary>
    /// ToList runs every command in order, not only the last one. The result is the text returned
    /// by the final command.
    /// </summary>
    private static string Play(params string[] commands) => commands.Select(Program.Run).ToList()[^1];

    private static T[] All<T>() => Object.FindObjectsOfType<T>();

    private static GameObject Tank(string tag) => GameObject.FindGameObjectWithTag(tag);

    /// <summary>
    /// Walks the fixed child path TankRenderers/TankTurret under the tank. A missing child gives
    /// null, and the next Find call then throws.
    /// </summary>
    private static Transform Turret(string tag) => Tank(tag).transform.Find("TankRenderers").Find("TankTurret");

    /// <summary>
    /// Turns a world point (x, z) into a mouse position at 0.1267 world units per pixel, with the
    /// screen centre (640, 360) over world (-30, 5). For example, Aim(0, 5) gives mouse 876.8 360.
    /// Invariant formatting writes the numbers with a dot in every culture.
    /// </summary>
    private static void Aim(float x, float z) => Play(FormattableString.Invariant($"mouse {640 + (x + 30) / 0.1267f} {360 + (z - 5) / 0.1267f}"), "wait 0.1");

    /// <summary>
    /// Starts STAGE1 with the tanks moved to these points while they are held, and stills the enemy
    /// once it has control.
    /// </summary>
    private static void Round(Vector3 player, Vector3 enemy)
    {
        // One second into the round, the tanks are still inside the hold at the start, so moving
        // them here is not undone by their own controls.
        Play("click Stage1.OnRetry", "wait 1");
        Tank("Player").transform.position = player;
        Tank("Enemy").transform.position = enemy;
        var agent = All<NavMeshAgent>()[0];
        // Points the enemy's navigation agent at its new spot as both its current and target
        // position, so it does not set off back toward its spawn cell.
        agent.nextPosition = agent.destination = enemy;
        // 1 + 2.1 = 3.1 s, just past the 3-second hold, so both tanks now have control.
        Play("wait 2.1");
        // Disabling EnemyMovement stops the enemy from moving and firing until a test turns it
        // back on.
        All<EnemyMovement>()[0].enabled = false;
    }

    [Fact]
    public void StartScreenShowsBestRoundsAndRewritesAnUnreadableFile()
    {
        var path = Path.Combine(Application.dataPath, "data.xml");
        // The start screen shows one best round for each stage, and the program writes data.xml
        // with an entry for each stage at start.
        Assert.Contains("| Max Round: 0 | Max Round: 0 |", Play("wait 0.1"));
        Assert.Contains("<stage>STAGE2</stage>", File.ReadAllText(path));
        File.WriteAllText(path, "<ArrayOfData><Data><stage>STAGE1</stage><score>4</score></Data><Data><stage>STAGE2</stage><score>7</score></Data></ArrayOfData>");
        Program.Start();
        Assert.Contains("| Max Round: 4 | Max Round: 7 |", Play("wait 0.1"));
        // An unreadable file makes both best rounds 0, and the program saves the file again with
        // zero scores.
        File.WriteAllText(path, "?");
        Program.Start();
        Assert.Contains("| Max Round: 0 | Max Round: 0 |", Play("wait 0.1"));
        Assert.Contains("<score>0</score>", File.ReadAllText(path));
    }

    [Fact]
    public void ChoosingControlsSetsAndNamesThem()
    {
        Assert.Contains("StartScene | DualShock4 |", Play("click StartUI.OnDualShock4"));
        Assert.Equal(StartUI.ControlType.DualShock4, StartUI.controlType);
        Assert.Contains("StartScene | MouseKeyboard |", Play("click StartUI.OnMouseKeyboard"));
        Assert.Equal(StartUI.ControlType.MouseKeyboard, StartUI.controlType);
    }

    [Fact]
    public void EachOptionPressTogglesFullscreenOnce()
    {
        // Option is held for 25 frames of 0.02 s, yet fullscreen changes only once. The last word
        // of the output names the mode, so two presses return it to window.
        Assert.EndsWith("fullscreen", Play("press Option", "wait 0.5", "release Option"));
        Assert.EndsWith("window", Play("press Option", "wait 0.5", "release Option"));
    }

    [Theory]
    [InlineData("Stage1", "STAGE1")]
    [InlineData("Stage2", "STAGE2")]
    public void StageButtonLoadsItsStage(string button, string scene)
    {
        Assert.Contains($"| {scene} |", Play($"click {button}.OnRetry"));
    }

    [Fact]
    public void RoundStartsWithTwoTanksApartHeldFor3Seconds()
    {
        // Fire1 and the forward axis are held from the start, so the checks below show that the
        // hold blocks both.
        Play("click Stage1.OnRetry", "press Fire1", "axis Vertical 1");
        // At 2.9 s the hold is still on.
        Assert.Contains("| ROUND 1 |", Play("wait 2.9"));
        var (player, enemy) = (Tank("Player"), Tank("Enemy"));
        // The 15 start cells: x in {-96, -63, -30, 3, 36} and z in {-25, 5, 35}.
        var cells = from i in Enumerable.Range(0, 5) from j in Enumerable.Range(0, 3) select new Vector3(i * 33 - 96, 0, j * 30 - 25);
        Assert.Contains(player.transform.position, cells);
        Assert.Contains(enemy.transform.position, cells);
        var apart = player.transform.position - enemy.transform.position;
        // A Manhattan distance of 30 or 33 would mean neighbouring cells, one step apart along z
        // or x.
        Assert.DoesNotContain(Math.Abs(apart.x) + Math.Abs(apart.z), new[] { 30f, 33f });
        Assert.Empty(All<ShellExplosion>());
        var managers = All<GameManager>()[0].tankManagers;
        Assert.All(player.GetComponentsInChildren<MeshRenderer>(), r => Assert.Equal(managers[0].tankColor, r.material.color));
        Assert.All(enemy.GetComponentsInChildren<MeshRenderer>(), r => Assert.Equal(managers[1].tankColor, r.material.color));
        var enemyMovement = enemy.GetComponent<EnemyMovement>();
        // Round 1's enemy settings: launch force ln 3 squared plus 30, about 31.207, and a shot
        // interval of 0.2 / 1.1, about 0.1818 s.
        Assert.Equal(MathF.Log(3) * MathF.Log(3) + 30, enemyMovement.lunchForce, 3);
        Assert.Equal(5, enemyMovement.maxRapidFire);
        Assert.Equal(0.2f / 1.1f, enemyMovement.shotInterval, 4);

        // At 3.3 s the hold has ended: the banner is gone, the cursor is hidden and the held Fire1
        // has fired.
        Assert.DoesNotContain("ROUND", Play("wait 0.4"));
        Assert.False(Cursor.visible);
        Assert.NotEmpty(All<ShellExplosion>());
        Assert.NotEqual(player.transform.position, cells.First(c => c.x == player.transform.position.x));
    }

    [Fact]
    public void PauseStopsGameTimeUntilPressedAgain()
    {
        Play("click Stage2.OnRetry", "wait 3.5");
        // The press and release fall one frame apart, so they count as a single press.
        var paused = Play("press Pause", "wait 0.02", "release Pause");
        Assert.Contains("| PAUSED! |", paused);
        // Another second of waiting gives exactly the same output, so nothing moves while paused.
        Assert.Equal(paused, Play("wait 1"));
        Assert.DoesNotContain("PAUSED!", Play("press Pause", "wait 0.02", "release Pause"));
        Assert.NotEqual(paused, Play("wait 0.1"));
    }

    [Fact]
    public void WinningSavesTheRoundSweepsAndStartsMoreTanksAsRoundsGoOn()
    {
        Round(new Vector3(-30, 0, 35), Far);
        // Mouse 640 720 sits at the top centre of the screen, which aims the player's shots toward
        // +z.
        Assert.Contains("Bomb", Play("mouse 640 720", "press Fire1", "press Bomb", "wait 2.1", "release Fire1", "release Bomb"));
        Object.Destroy(Tank("Enemy"));
        Assert.EndsWith("| ROUND 1 is Over! | window", Play("wait 0.1"));
        // Winning round 1 saves 1 as STAGE1's best round.
        Assert.Matches(@"STAGE1</stage>\s*<score>1<", File.ReadAllText(Path.Combine(Application.dataPath, "data.xml")));
        for (var round = 2; round < 5; round++)
        {
            Assert.Contains($"| ROUND {round} |", Play("wait 3.5"));
            Assert.Single(GameObject.FindGameObjectsWithTag("Enemy"));
            Object.Destroy(Tank("Enemy"));
            // 2.6 s covers the end-of-round screen. The next 3.5 s wait then brings in the next
            // round after its hold.
            Play("wait 2.6");
        }

        Assert.Contains("| ROUND 5 |", Play("wait 3.5"));
        // Round 5 is the first round in this run to start with two enemies.
        Assert.Equal(2, GameObject.FindGameObjectsWithTag("Enemy").Length);
    }

    [Fact]
    public void LosingShowsLoseThenTheStartScreen()
    {
        Play("click Stage2.OnRetry", "wait 3.5");
        Object.Destroy(Tank("Player"));
        Assert.Contains("| LOSE! |", Play("wait 0.1"));
        // Three seconds after LOSE! the game goes back to the start screen and shows the cursor
        // again.
        Assert.Contains("| StartScene |", Play("wait 3"));
        Assert.True(Cursor.visible);
    }

    [Fact]
    public void Fire1FiresBurstsAndBombDropsOneAnInterval()
    {
        Round(new Vector3(-30, 0, 35), Far);
        Play("mouse 640 720", "press Fire1", "press Bomb", "wait 1.1");
        var shells = All<ShellExplosion>();
        // After 1.1 s of holding Fire1 there are 5 shells, which matches maxRapidFire, and every
        // shell moves at 30 along +z.
        Assert.Equal(5, shells.Length);
        Assert.All(shells, s => Assert.Equal(Tank("Player"), s.owner));
        Assert.All(shells, s => Assert.Equal(30, s.GetComponent<Rigidbody>().velocity.z, 2));
        Assert.Empty(All<BombExplosion>());
        // At 1.9 s there are still only 5 shells, so the burst has paused. By 2.3 s more shells
        // have been fired and the first bomb has dropped.
        Play("wait 0.8");
        Assert.Equal(5, All<ShellExplosion>().Length);
        Play("wait 0.4");
        Assert.True(All<ShellExplosion>().Length > 5);
        var bomb = Assert.Single(All<BombExplosion>());
        Assert.Equal(Tank("Player").GetComponentsInChildren<MeshRenderer>()[0].material.color, bomb.GetComponent<Renderer>().material.color);
        // Holding Bomb, there is still one bomb at 3.8 s and a second by 4.1 s.
        Play("wait 1.5");
        Assert.Single(All<BombExplosion>());
        Play("wait 0.3");
        Assert.Equal(2, All<BombExplosion>().Length);
    }

    [Fact]
    public void ShellBouncesOnceAndDiesOnItsOwnerAShellOrItsNextHit()
    {
        Round(new Vector3(-46.5f, 0, 5), new Vector3(-96, 0, 5));
        Aim(-46.5f, 30);
        // A single shell is aimed straight ahead along +z. After 0.6 s it is moving back toward
        // -z.
        Play("press Fire1", "wait 0.2", "release Fire1", "wait 0.4");
        Assert.True(Assert.Single(All<Rigidbody>(), b => b.CompareTag("Shell")).velocity.z < 0);
        Play("wait 0.5");
        // The returning shell ends on its owner with no explosion and no particle effect, and the
        // player survives.
        Assert.Empty(All<ShellExplosion>());
        Assert.DoesNotContain(All<ParticleSystem>(), p => p.isPlaying);

        Play("wait 1", "press Fire1", "wait 0.3", "release Fire1", "wait 0.5");
        Assert.Empty(All<ShellExplosion>());
        // Two shells from a 0.3 s burst end each other, and each one plays a particle effect.
        Assert.Equal(2, All<ParticleSystem>().Count(p => p.isPlaying));

        Play("wait 1", "press Fire1", "wait 0.1", "release Fire1");
        // The player moves out of the way of the returning shell, so that shell's next hit ends it
        // and plays one effect.
        Tank("Player").transform.position = new Vector3(-30, 0, 5);
        Play("wait 1.5");
        Assert.Empty(All<ShellExplosion>());
        Assert.Single(All<ParticleSystem>(), p => p.isPlaying);
        Play("wait 1");
        // Once the effects have run for their duration, their objects are removed.
        Assert.Empty(All<ParticleSystem>());
        Assert.NotNull(Tank("Player"));
    }

    [Fact]
    public void BombGoesOffWhenEnteredOrAfterFlashingFasterAndDestroysTanksNear()
    {
        Round(new Vector3(-30, 0, 35), Far);
        Play("press Bomb", "wait 2.1", "release Bomb");
        // The player leaves the bomb dropped at (-30, 35) and shoots at that spot from 10 units
        // away. Afterwards no bomb is left.
        Tank("Player").transform.position = new Vector3(-30, 0, 25);
        Aim(-30, 35);
        Play("press Fire1", "wait 0.5", "release Fire1");
        Assert.Empty(All<BombExplosion>());

        Play("press Bomb");
        // Steps one frame at a time until a bomb appears, so that frame counts start when it is
        // dropped.
        while (All<BombExplosion>().Length == 0)
        {
            Play("wait 0.02");
        }

        Play("release Bomb");
        var bomb = Assert.Single(All<BombExplosion>());
        Tank("Player").transform.position = new Vector3(-30, 0, 5);
        var material = bomb.GetComponent<Renderer>().material;
        var flashes = new List<float>();
        // A destroyed Unity object converts to false, so the loop ends on the frame the bomb goes
        // off.
        for (var frame = 0; bomb; frame++)
        {
            var color = material.color;
            Play("wait 0.02");
            Assert.True(bomb.GetComponent<NavMeshObstacle>().enabled);
            // At frame 250, which is 5 s, the enemy is moved 4 units from the bomb so that the
            // blast destroys it.
            if (frame == 250)
            {
                Tank("Enemy").transform.position = new Vector3(-26, 0, 25);
            }

            if (!material.color.Equals(color))
            {
                flashes.Add(frame * 0.02f);
            }
        }

        // Flashing starts between 3.2 and 3.4 s, gives 30 to 50 colour changes, and the last gap
        // is shorter than the first.
        Assert.InRange(flashes[0], 3.2f, 3.4f);
        Assert.InRange(flashes.Count, 30, 50);
        Assert.True(flashes[^1] - flashes[^2] < flashes[1] - flashes[0]);
        Assert.Contains("| ROUND 1 is Over! |", Play("wait 0.1"));
    }

    [Fact]
    public void ShellsEndTheRoundEitherWay()
    {
        Round(new Vector3(-30, 0, 35), Far);
        // With Share and Fire1 held, the player's shots go at the nearest enemy and end round 1
        // within 3 s.
        Assert.Contains("| ROUND 1 is Over! |", Play("press Share", "press Fire1", "wait 3"));
        Assert.Contains("| ROUND 2 |", Play("release Fire1", "release Share", "wait 3"));

        Program.Start();
        Round(new Vector3(-30, 0, 35), Far);
        All<EnemyMovement>()[0].enabled = true;
        // With the enemy turned back on and the player idle, the enemy's fire brings LOSE! within
        // 3 s.
        Assert.Contains("| LOSE! |", Play("wait 3"));
    }

    [Fact]
    public void AxesDriveAndTurnThePlayer()
    {
        Round(new Vector3(-30, 0, 5), Far);
        Play("axis Vertical 1", "wait 1", "axis Vertical 0");
        // One second at full forward moves the player from z 5 to about 17.
        Assert.Equal(17, Tank("Player").transform.position.z, 0);
        Play("axis Horizontal 1", "wait 0.5", "axis Horizontal 0");
        // Half a second of full right turn brings the facing from +z to +x, a quarter turn.
        Assert.Equal(1, Tank("Player").transform.forward.x, 2);
    }

    [Fact]
    public void TurretFacesTheSightOrWhileShareIsHeldTheNearestEnemy()
    {
        Round(new Vector3(-30, 0, 5), Far);
        // The sight is placed 30 units to the player's right, so the turret faces +x.
        Aim(0, 5);
        Play("wait 0.1");
        Assert.Equal(1, Turret("Player").forward.x, 3);
        Play("press Share", "press Fire1", "wait 0.3");
        // The direction from the player at (-30, 0, 5) to the enemy at Far, (36, 0, 35).
        var toEnemy = new Vector3(66, 0, 30).normalized;
        Assert.True(Vector3.Dot(Turret("Player").forward, toEnemy) > 0.999f);
        Assert.True(Vector3.Dot(All<ShellExplosion>()[0].GetComponent<Rigidbody>().velocity.normalized, toEnemy) > 0.999f);
    }

    [Fact]
    public void SightFollowsTheMouseOrMovesOnWithTheRightStick()
    {
        Round(new Vector3(-30, 0, 5), Far);
        Play("mouse 700 400", "wait 0.1");
        var sight = All<MousePoint>()[0];
        // The sight sits 60, 40 pixels from the screen centre (640, 360), and its point is the
        // mouse position itself.
        Assert.Equal(new Vector3(60, 40, 0), sight.transform.localPosition);
        Assert.Equal(new Vector3(700, 400, 0), sight.point);

        Program.Start();
        Play("click StartUI.OnDualShock4");
        Round(new Vector3(-30, 0, 5), Far);
        Play("axis R Stick X 1", "axis R Stick Y -1", "wait 0.5", "axis R Stick X 0", "axis R Stick Y 0", "wait 0.5");
        // With the right stick held at (1, -1) for half a second and then released, the point ends
        // 25 pixels right of and below the centre.
        Assert.Equal(new Vector3(665, 335, 0), All<MousePoint>()[0].point);
    }

    [Fact]
    public void EnemyChasesFiresOnSightAndBombsWhenBlocked()
    {
        Round(new Vector3(-30, 0, 35), Far);
        var enemy = All<EnemyMovement>()[0];
        enemy.enabled = true;
        Play("wait 1");
        // In one second the enemy moves 3 to 4.5 units toward the player along -x.
        Assert.InRange(Far.x - enemy.transform.position.x, 3f, 4.5f);
        Assert.True(Vector3.Dot(Turret("Enemy").forward, (Tank("Player").transform.position - Turret("Enemy").position).normalized) > 0.999f);
        Assert.InRange(All<ShellExplosion>().Count(s => s.owner == enemy.gameObject), 4, 5);
        Assert.Empty(All<BombExplosion>());

        Program.Start();
        // The tanks stand 25 units apart in the x = -46.5 column, where the player's shell bounced
        // back in ShellBouncesOnce…. Here the enemy fires no shell and drops a bomb in its own
        // colour instead.
        Round(new Vector3(-46.5f, 0, 30), new Vector3(-46.5f, 0, 5));
        All<EnemyMovement>()[0].enabled = true;
        Play("wait 1");
        Assert.Empty(All<ShellExplosion>());
        var bomb = Assert.Single(All<BombExplosion>());
        Assert.Equal(Tank("Enemy"), bomb.owner);
        Assert.Equal(Tank("Enemy").GetComponentsInChildren<MeshRenderer>()[0].material.color, bomb.GetComponent<Renderer>().material.color);
    }

    [Fact]
    public void EnemyStepsRoundABombWhoseObstacleIsOnAndStraightOverOneWhoseIsOff()
    {
        Round(new Vector3(-30, 0, 35), new Vector3(-14, 0, 35));
        var agent = All<NavMeshAgent>()[0];
        Play("press Bomb", "wait 2.1", "release Bomb");
        Tank("Player").transform.position = new Vector3(-20, 0, 30);
        Play("wait 0.6");
        // Moves the agent to 5 units past (x, z) and sends it 10 units the other side, so the
        // straight path crosses the point along constant x. It then returns the largest sideways x
        // offset over 25 frames of 0.1 s.
        float Deviation(float x, float z)
        {
            (agent.nextPosition, agent.destination) = (new Vector3(x, 0, z + 5), new Vector3(x, 0, z - 10));
            var most = 0f;
            for (var i = 0; i < 25; i++)
            {
                Play("wait 0.1");
                most = Math.Max(most, Math.Abs(agent.nextPosition.x - x));
            }

            return most;
        }

        // The first bomb lies at (-30, 35), so the agent's path bends more than 0.5 units around
        // it.
        Assert.True(Deviation(-30, 35) > 0.5f);
        Play("press Bomb", "wait 0.1", "release Bomb", "wait 0.6");
        // With a new bomb just dropped at (-20, 30), the agent's x never changes and it passes
        // beyond z = 30.
        Assert.Equal(0, Deviation(-20, 30));
        Assert.True(agent.nextPosition.z < 30);
    }
}
