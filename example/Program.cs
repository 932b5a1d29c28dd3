// The host example: it does Unity's part of starting the scripts, building the three scenes in
// code and playing commands read from standard input.
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

/// <summary>
/// Registers the scenes, loads StartScene and plays one command a line, printing the screen after each.
/// </summary>
public static class Program
{
    /// <summary>
    /// Prints the screen once after loading, then one screen for each command line until standard
    /// input ends.
    /// </summary>
    public static void Main()
    {
        Start();
        System.Console.WriteLine(Screen());
        string line;
        // ReadLine gives null at the end of input, which ends the loop; an empty line matches no
        // command and only reprints the screen.
        while ((line = System.Console.ReadLine()) != null)
        {
            System.Console.WriteLine(Run(line));
        }
    }

    public static void Start()
    {
        // Layer 8 must be named before any scene is built: BuildStage's LayerMask.GetMask("Tank")
        // looks the name up, giving 1 << 8 = 256, and Tank puts every tank body on layer 8.
        LayerMask.names[8] = "Tank";
        Engine.scenes["StartScene"] = BuildStartScene;
        // Both stage names map to one builder, so STAGE1 and STAGE2 get the same objects.
        Engine.scenes["STAGE1"] = Engine.scenes["STAGE2"] = BuildStage;
        // Load runs the builder and then Awake and OnEnable, so the first printed screen already
        // shows StartScene; Start waits for the first Engine.Step.
        Engine.Load("StartScene");
    }

    /// <summary>
    /// wait S, press NAME, release NAME, axis NAME VALUE, mouse X Y, click Type.Method.
    /// </summary>
    public static string Run(string line)
    {
        var w = line.Trim().Split(' ');
        switch (w[0])
        {
            case "wait":
                // Each Engine.Step is 0.02 s of game time at time scale 1, so the count is seconds
                // times 50, rounded: wait 1.5 plays 75 frames.
                for (var i = 0; i < System.Math.Round(Number(w[1]) * 50); i++)
                {
                    Engine.Step();
                }

                break;
            case "press":
            case "release":
                // One call serves both words; the first word decides whether the button goes down
                // or up.
                Input.SetButton(w[1], w[0] == "press");
                break;
            case "axis":
                // The axis name is every word between the command and the last one, so "axis Mouse
                // X 0.5" sets "Mouse X" to 0.5.
                Input.SetAxis(string.Join(" ", w[1..^1]), Number(w[^1]));
                break;
            case "mouse":
                Input.mousePosition = new Vector3(Number(w[1]), Number(w[2]), 0);
                break;
            case "click":
                // A UI button calls its handler during a frame.
                var handler = w[1].Split('.');
                // The handler's type is matched on its short name among behaviours on active
                // objects only; if none matches, First throws and the program stops.
                var target = Object.FindObjectsOfType<MonoBehaviour>().First(b => b.GetType().Name == handler[0]);
                // GetMethod finds only a public method, and Invoke passes no arguments, so the
                // handler must take none.
                target.GetType().GetMethod(handler[1]).Invoke(target, null);
                // A scene load queued in Engine.next happens at the end of this step, so the
                // returned screen already shows the new scene.
                Engine.Step();
                break;
        }

        return Screen();
    }

    /// <summary>
    /// Game time, scene, the texts that show, fullscreen or not, and each tank, shell and bomb.
    /// </summary>
    public static string Screen()
    {
        // Texts that are empty or null are left out.
        var texts = Object.FindObjectsOfType<Text>().Select(t => t.text).Where(t => !string.IsNullOrEmpty(t));
        // Shells and tanks carry Rigidbodies; bombs carry none, so they are gathered by their
        // BombExplosion instead. Prefabs are out of Engine.objects, so only objects in the scene
        // show.
        var things = Object.FindObjectsOfType<Rigidbody>().Select(b => b.gameObject)
            .Concat(Object.FindObjectsOfType<BombExplosion>().Select(b => b.gameObject));
        // A stage screen reads like "1.50s | STAGE1 | … | window | PlayerTank(0.0, 0.0, 0.0)",
        // each position to one decimal.
        return string.Join(" | ", new[] { $"{Time.time:F2}s", SceneManager.GetActiveScene().name }.Concat(texts)
            .Append(UnityEngine.Screen.fullScreen ? "fullscreen" : "window").Concat(things.Select(g => g.name + g.transform.position)));
    }

    /// <summary>
    /// Invariant culture, so "0.5" parses the same on machines whose locale writes a decimal comma.
    /// </summary>
    private static float Number(string s) => float.Parse(s, CultureInfo.InvariantCulture);

    /// <summary>
    /// The two button objects hold only their scripts, which a click command reaches by the
    /// script's type name, Stage1 or Stage2.
    /// </summary>
    private static void BuildStartScene()
    {
        var ui = new GameObject("StartUI").AddComponent<StartUI>();
        ui.controller = Label("Controller");
        ui.stages = new[] { Label("Stage1Label"), Label("Stage2Label") };
        new GameObject("Stage1Button").AddComponent<Stage1>();
        new GameObject("Stage2Button").AddComponent<Stage2>();
    }

    /// <summary>
    /// Builds the shell, bomb and both tanks at the origin, wires their references, then turns them
    /// into prefabs, so none of them is in the scene itself; the GameManager receives the two tank
    /// prefabs.
    /// </summary>
    private static void BuildStage()
    {
        // Shell: tag Shell, layer 0, radius 0.2, with its explosion particle as a child.
        var shell = Body("Shell", "Shell", 0, 0.2f);
        shell.AddComponent<ShellExplosion>().explosionParticle = Particle(shell);

        var bomb = new GameObject("Bomb");
        var bombCollider = bomb.AddComponent<Collider>();
        bombCollider.radius = 1f;
        bombCollider.isTrigger = true;
        bomb.AddComponent<MeshRenderer>();
        // The obstacle starts off, and NavMeshSurface.BuildNavMesh records only enabled obstacles,
        // so a bomb is left out of baking until something turns its obstacle on.
        bomb.AddComponent<NavMeshObstacle>().enabled = false;
        var bombExplosion = bomb.AddComponent<BombExplosion>();
        bombExplosion.tankLayerMask = LayerMask.GetMask("Tank");
        bombExplosion.explosionParticle = Particle(bomb);

        var player = Tank("PlayerTank", "Player", out var playerFire);
        player.AddComponent<TankMovement>();
        var shooting = player.AddComponent<TankShooting>();
        (shooting.shell, shooting.bomb, shooting.fireTransform) = (shell.GetComponent<Rigidbody>(), bomb, playerFire);

        // Both tanks fire the same shell Rigidbody and bomb prefab, each from its own fire point.
        var enemy = Tank("EnemyTank", "Enemy", out var enemyFire);
        enemy.AddComponent<NavMeshAgent>();
        var enemyMovement = enemy.AddComponent<EnemyMovement>();
        (enemyMovement.shell, enemyMovement.bomb, enemyMovement.fireTransform) = (shell.GetComponent<Rigidbody>(), bomb, enemyFire);
        // Prefab takes each root and its children out of Engine.objects, so FindObjectsOfType and
        // the screen no longer see them, while Object.Instantiate can still copy them; it runs
        // after all the wiring above.
        foreach (var prefab in new[] { shell, bomb, player, enemy })
        {
            Engine.Prefab(prefab);
        }

        // Euler(90, 0, 0) turns forward, (0, 0, 1), to (0, -1, 0), so the camera looks straight
        // down from 80 units up.
        var camera = new GameObject("TurretCamera").AddComponent<Camera>();
        camera.transform.position = new Vector3(-30, 80, 5);
        camera.transform.rotation = Quaternion.Euler(90, 0, 0);

        var canvas = new GameObject("Canvas");
        var sight = new GameObject("Sight");
        // The sight is parented while the canvas is still at the origin, so its local position is
        // zero and it follows the canvas to (640, 360, 0) when the canvas moves below.
        sight.AddComponent<RectTransform>().parent = canvas.AddComponent<RectTransform>();
        sight.AddComponent<MousePoint>().canvas = canvas.AddComponent<Canvas>();
        canvas.transform.position = new Vector3(640, 360, 0);

        var ground = new GameObject("Ground");
        ground.AddComponent<NavMeshSurface>();
        ground.AddComponent<FieldBaking>();
        // Eight pillars, at x from -79.5 to 19.5 in steps of 33 and z -10 and 20; they have no
        // Rigidbody, so Physics only tests them against bodies.
        foreach (var x in new[] { -79.5f, -46.5f, -13.5f, 19.5f })
        {
            foreach (var z in new[] { -10f, 20f })
            {
                // At shell height, so that shells bounce off level.
                var pillar = new GameObject("Pillar");
                pillar.transform.position = new Vector3(x, 1, z);
                pillar.AddComponent<Collider>().radius = 3f;
            }
        }

        // The Message label and the two tank prefabs go to the GameManager; the first tank manager
        // is the player's, holding the sight and the turret camera.
        var manager = new GameObject("GameManager").AddComponent<GameManager>();
        (manager.playerPrefab, manager.enemyPrefab, manager.messageText) = (player, enemy, Label("Message"));
        manager.tankManagers = new[]
        {
            new TankManager { isPlayer = true, sight = sight, turretCamera = camera, tankColor = new Color(0.2f, 0.4f, 1f, 1f), defaultLunchForce = 30 },
            new TankManager { tankColor = new Color(1f, 0.3f, 0.2f, 1f), defaultLunchForce = 30 }
        };
    }

    private static Text Label(string name) => new GameObject(name).AddComponent<Text>();

    /// <summary>
    /// Shell and tanks share this: a Rigidbody and one sphere collider of the given radius; the
    /// layer decides whether the Tank mask, layer 8, matches it.
    /// </summary>
    private static GameObject Body(string name, string tag, int layer, float radius)
    {
        var body = new GameObject(name) { tag = tag, layer = layer };
        body.AddComponent<Rigidbody>();
        body.AddComponent<Collider>().radius = radius;
        return body;
    }

    /// <summary>
    /// A tank: TankRenderers > TankTurret > FirePoint, the fire point close enough that a shell
    /// starts inside the tank's collider.
    /// </summary>
    private static GameObject Tank(string name, string tag, out Transform fire)
    {
        var tank = Body(name, tag, 8, 1.5f);
        var renderers = Child(tank, "TankRenderers", Vector3.zero);
        var turret = Child(renderers, "TankTurret", new Vector3(0, 1, 0));
        renderers.AddComponent<MeshRenderer>();
        turret.AddComponent<MeshRenderer>();
        // Child takes world points: built at the origin, the fire point is at (0, 1, 1.2), about
        // 1.56 from the tank's centre, under 1.5 + 0.2 = 1.7, so a shell's sphere starting there
        // already overlaps the tank's.
        fire = Child(turret, "FirePoint", new Vector3(0, 1, 1.2f)).transform;
        return tank;
    }

    /// <summary>
    /// The explosion is a child at the parent's own position, lasting 1 s.
    /// </summary>
    private static ParticleSystem Particle(GameObject parent)
    {
        var particle = Child(parent, "Explosion", Vector3.zero).AddComponent<ParticleSystem>();
        particle.main.duration = 1f;
        return particle;
    }

    /// <summary>
    /// A child at a point of a prefab built at the origin.
    /// </summary>
    private static GameObject Child(GameObject parent, string name, Vector3 position)
    {
        var child = new GameObject(name);
        // The position is set before parenting, and the parent setter keeps world position, so the
        // given point is a world point; for a prefab built at the origin it equals the offset from
        // the root.
        child.transform.position = position;
        child.transform.parent = parent.transform;
        return child;
    }
}
