// Plays the Unity editor's part: the game's scene, built in code with blank placeholder art (cubes),
// as the editor would load it from the scene file with the inspector values set.
using System.Collections.Generic;
using Bindings;
using CrossRoad;
using Quality;
using TapjoyUnity.Internal;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace Example
{
    /// <summary>
    /// Creates the game's objects in code and wires their inspector fields, then lets the engine
    /// build them when the scene loads.
    /// </summary>
    public static class Scene
    {
        /// <summary>
        /// The same name registers the builder and is passed to Engine.LoadScene in Program, so the
        /// two must match.
        /// </summary>
        public const string Name = "Game";

        /// <summary>
        /// These top-level objects stay inactive until the end of Build. The list is cleared at the
        /// start of each build so a reload never reactivates old objects.
        /// </summary>
        static readonly List<GameObject> roots = new List<GameObject>();
        /// <summary>
        /// Templates such as cars, the city and particles are parented here, under the holder that
        /// Engine.MakePrefab receives.
        /// </summary>
        static Transform prefabs;

        // The project's layers and the scene, as the project's settings give them to the engine.
        public static void Setup()
        {
            // The layers must be registered before Build runs, because Build looks up "Lane" by
            // name with LayerMask.NameToLayer.
            Engine.AddLayer(8, "Vehicle");
            Engine.AddLayer(9, "VehicleEnemy");
            Engine.AddLayer(10, "Lane");
            // Build runs on every load of the scene, including restarts, and makes a fresh set of
            // objects each time.
            Engine.RegisterScene(Name, Build);
        }

        /// <summary>
        /// Roots start inactive, so by Unity's rules the components added to them and their
        /// children don't wake until the final loop. By then every field has been wired.
        /// </summary>
        static GameObject Root(string name)
        {
            var go = new GameObject(name);
            go.SetActive(false);
            roots.Add(go);
            return go;
        }

        /// <summary>
        /// The parent is set before localPosition, so the position is relative to the parent. With
        /// active false, objects such as a car's forceField start hidden.
        /// </summary>
        static GameObject Child(Transform parent, string name, Vector3 position = default(Vector3), bool active = true)
        {
            var go = new GameObject(name);
            go.transform.parent = parent;
            go.transform.localPosition = position;
            go.SetActive(active);
            return go;
        }

        /// <summary>
        /// A cube primitive brings its own renderer and collider, which the car models and the city
        /// ground keep.
        /// </summary>
        static GameObject Cube(Transform parent, string name, Vector3 position, Vector3 scale)
        {
            var go = GameObject.CreatePrimitive(PrimitiveType.Cube);
            go.name = name;
            go.transform.parent = parent;
            go.transform.localPosition = position;
            go.transform.localScale = scale;
            return go;
        }

        /// <summary>
        /// Wraps the component in its own child object, so one parent can hold several components
        /// of the same type, for example two AudioSources.
        /// </summary>
        static T Add<T>(Transform parent, string name, bool active = true) where T : Component
        {
            return Child(parent, name, Vector3.zero, active).AddComponent<T>();
        }

        static BoxCollider Box(GameObject go, Vector3 center, Vector3 size, bool trigger)
        {
            var box = go.AddComponent<BoxCollider>();
            box.center = center;
            box.size = size;
            box.isTrigger = trigger;
            return box;
        }

        /// <summary>
        /// Makes count inactive children named with a suffix index, so count 3 gives "near miss0"
        /// to "near miss2".
        /// </summary>
        static List<GameObject> Many(Transform parent, string name, int count)
        {
            var list = new List<GameObject>();
            for (var i = 0; i < count; i++)
            {
                list.Add(Child(parent, name + i, Vector3.zero, false));
            }
            return list;
        }

        static Material Material(Color color)
        {
            return new Material(Shader.Find("Standard")) { color = color };
        }

        /// <summary>
        /// Builds a car template under prefabs. The cube model is lifted by half its height so it
        /// rests on y = 0: the sedan's height of 1.5 puts its centre at 0.75.
        /// </summary>
        static GameObject Car(string name, int tier, Vector3 size, string tag = "Untagged", int nitroBonus = 0)
        {
            var root = Child(prefabs, name);
            root.tag = tag;
            root.AddComponent<Rigidbody>();
            root.AddComponent<Tier>().tier = tier;
            var vehicle = root.AddComponent<Vehicle>();
            var view = root.AddComponent<VehicleView>();
            var model = Cube(root.transform, "model", new Vector3(0, size.y / 2, 0), size);
            model.tag = tag;
            // This links the model's collider back to its Vehicle.
            model.AddComponent<VehicleCollisions>().car = vehicle;
            view.normalModel = model;
            view.normalMaterial = Material(Color.white);
            view.nitroMaterial = Material(Color.red);
            view.forceField = Child(root.transform, "forceField", Vector3.zero, false);
            view.nitroStreak = Add<ParticleSystem>(root.transform, "nitroStreak", false);
            var nearMiss = Child(root.transform, "nearMiss");
            // The near-miss trigger is 1 wide and size.z + 8 long. For the 4-long sedan that is
            // 12, reaching 4 past each end of the body.
            Box(nearMiss, new Vector3(0, size.y / 2, 0), new Vector3(1, size.y, size.z + 8), true);
            vehicle.nearMissTrigger = nearMiss.AddComponent<NearMissTrigger>();
            vehicle.nearMissTrigger.vehicle = vehicle;
            vehicle.view = view;
            vehicle.rigidbody = root.GetComponent<Rigidbody>();
            // Only the cistern is given a nonzero bonus, 3. Every other car keeps 0.
            vehicle.nitroBonus = nitroBonus;
            return root;
        }

        /// <summary>
        /// With dir 1 the lane runs from x = -60 to x = 60, and with dir -1 the other way. The 120
        /// by 6 ground box spans y -0.2 to 0.
        /// </summary>
        static Lane EnemyLane(Transform city, int id, float z, float dir, bool tram)
        {
            var go = Child(city, "lane " + id, new Vector3(0, 0, z));
            go.layer = LayerMask.NameToLayer("Lane");
            Box(go, new Vector3(0, -0.1f, 0), new Vector3(120, 0.2f, 6), false);
            var lane = go.AddComponent<Lane>();
            lane.start = Child(go.transform, "start", new Vector3(-60 * dir, 0, 0)).transform;
            lane.end = Child(go.transform, "end", new Vector3(60 * dir, 0, 0)).transform;
            lane.tram = tram;
            return lane;
        }

        /// <summary>
        /// The second section halves the intervals, and speed ranges from speed to twice speed. For
        /// example, (5, 8, 0.3) gives intervals (5, 8) and (2.5, 4) and speeds (0.3, 0.6).
        /// </summary>
        static LaneData EnemyData(int id, float minInterval, float maxInterval, float speed, int tillLevelDisable)
        {
            return new LaneData
            {
                ID = id,
                intervalSection1 = new Vector2(minInterval, maxInterval),
                intervalSection2 = new Vector2(minInterval / 2, maxInterval / 2),
                SpeedSection = new Vector2(speed, speed * 2),
                tillLevelDisable = tillLevelDisable,
            };
        }

        /// <summary>
        /// Builds the one city template. The 120 by 100 ground is centred at z = 50, so it spans z
        /// 0 to 100, and its end marker sits on the far edge.
        /// </summary>
        static GameObject City()
        {
            var root = Child(prefabs, "City");
            var city = root.AddComponent<City>();
            city.model = Cube(root.transform, "model", new Vector3(0, -2, 50), new Vector3(120, 1, 100));
            city.end = Child(root.transform, "end", new Vector3(0, 0, 100)).transform;
            city.lights = Child(root.transform, "lights", new Vector3(3, 0, 40)).transform;

            var laneInfo = Child(root.transform, "player lane").AddComponent<LaneInfo>();
            laneInfo.start = Child(laneInfo.transform, "start", new Vector3(0, 0, 0));
            laneInfo.end = Child(laneInfo.transform, "end", new Vector3(0, 0, 100));
            laneInfo.lightPoint = Child(laneInfo.transform, "light point", new Vector3(0, 0, 40));
            laneInfo.greenLight = Child(city.lights, "green", Vector3.zero, false);
            // The red light starts on and the green one off.
            laneInfo.redLight = Child(city.lights, "red");
            city.playerLanes = new List<LaneInfo> { laneInfo };

            // The lanes lie at z 50, 58 and 66, each 6 deep, with alternating directions; the
            // third is a tram lane.
            city.enemyLanes = new List<Lane>
            {
                EnemyLane(root.transform, 0, 50, 1, false),
                EnemyLane(root.transform, 1, 58, -1, false),
                EnemyLane(root.transform, 2, 66, 1, true),
            };

            // The score gate at z = 80 lies past the last lane's far edge at 69. The nitro gate at
            // 44 comes before the first lane's near edge at 47.
            city.scoreGate = Child(root.transform, "score gate", new Vector3(0, 0, 80));
            Box(city.scoreGate, Vector3.zero, new Vector3(6, 4, 1), true);
            city.scoreGate.AddComponent<ScoreCounter>().city = city;
            Box(Child(root.transform, "nitro gate", new Vector3(0, 0, 44)), Vector3.zero, new Vector3(6, 4, 1), true)
                .gameObject.AddComponent<NitroGate>();

            var levelText = Child(root.transform, "level text", new Vector3(-6, 0, 5)).AddComponent<LevelText>();
            levelText.city = city;
            levelText.level = levelText.gameObject.AddComponent<TextMesh>();

            // ScoreToPass 20 is the "/20" that Program prints. Lane data IDs 0 to 2 match the
            // enemy lane ids, and the single player lane's data uses ID 0.
            city.cityData = new CityData
            {
                ScoreToPass = 20,
                playerLanesData = new List<PlayerLaneData> { new PlayerLaneData { ID = 0, Interval = 0.8f, Speed = 0.5f } },
                enemyLanesData = new List<LaneData>
                {
                    EnemyData(0, 5f, 8f, 0.3f, 0),
                    EnemyData(1, 6f, 9f, 0.25f, 2),
                    EnemyData(2, 8f, 12f, 0.2f, 0),
                },
            };
            return root;
        }

        /// <summary>
        /// Root order decides the order of activation at the end.
        /// </summary>
        static void Build()
        {
            roots.Clear();
            var holder = new GameObject("prefabs");
            Engine.MakePrefab(holder);
            prefabs = holder.transform;

            var containerGO = Root("VehiclesContainer");
            var container = containerGO.AddComponent<VehiclesContainer>();
            container.tier1 = new List<GameObject> { Car("sedan", 1, new Vector3(2, 1.5f, 4)) };
            container.tier2 = new List<GameObject> { Car("van", 2, new Vector3(2.2f, 2, 5)) };
            container.tier3 = new List<GameObject> { Car("truck", 3, new Vector3(2.5f, 3, 7)) };
            container.tier4 = new List<GameObject> { Car("bus", 4, new Vector3(2.5f, 3, 9)) };
            // The sedan is both the standard car and the only entry in the plain car list.
            container.standardCar = container.tier1[0];
            container.cars = new List<GameObject> { container.standardCar };
            // The tram and the cistern use tier 0. Only the cistern carries the "Cistern" tag.
            container.tramPrefab = Car("tram", 0, new Vector3(2.5f, 3, 12));
            container.cisternePrefab = Car("cistern", 0, new Vector3(2.5f, 3, 8), "Cistern", 3);

            var particles = Root("Particles").AddComponent<ParticleContainer>();
            // The particle prefabs hang under the template holder, not in the live scene.
            particles.carExplosionParticle = Add<ParticleSystem>(prefabs, "explosion").gameObject;
            particles.cisternExplosionParticle = Add<ParticleSystem>(prefabs, "cistern explosion").gameObject;
            particles.winParticle = Add<ParticleSystem>(prefabs, "confetti").gameObject;

            var playerTrafficGO = Root("PlayerTraffic");
            playerTrafficGO.layer = LayerMask.NameToLayer("Lane");
            // This ground strip is 6 wide and 10000 long, covering z 0 to 10000 with its top at y
            // = 0.
            Box(playerTrafficGO, new Vector3(0, -0.1f, 5000), new Vector3(6, 0.2f, 10000), false);
            var playerTraffic = playerTrafficGO.AddComponent<PlayerTraffic>();

            var cameraGO = Root("CameraFollow");
            var follow = cameraGO.AddComponent<CameraFollow>();
            // The camera sits 80 above and 45 ahead of its target. Rotating 90 degrees about x
            // makes it look straight down.
            follow.offset = new Vector3(0, 80, 45);
            follow.camera = Add<Camera>(cameraGO.transform, "Main Camera");
            follow.camera.tag = "MainCamera";
            follow.camera.transform.localRotation = Quaternion.Euler(90, 0, 0);
            follow.camera.gameObject.AddComponent<AudioListener>();

            var audioGO = Root("AudioManager");
            var audio = audioGO.AddComponent<AudioManager>();
            audio.explosionsContainer = Child(audioGO.transform, "explosions");
            audio.collisionsContainer = Child(audioGO.transform, "collisions");
            audio.carsStartContainer = Child(audioGO.transform, "cars start");
            foreach (var c in new[] { audio.explosionsContainer, audio.collisionsContainer, audio.carsStartContainer })
            {
                // Each of the three sound containers gets two AudioSources, named "1" and "2".
                Add<AudioSource>(c.transform, "1");
                Add<AudioSource>(c.transform, "2");
            }
            audio.theme = Add<AudioSource>(audioGO.transform, "theme");
            audio.rampage = Add<AudioSource>(audioGO.transform, "rampage");
            audio.fanfar = Add<AudioSource>(audioGO.transform, "fanfare");
            audio.plane = Add<AudioSource>(audioGO.transform, "plane");
            // The audio manager uses the listener attached to the main camera just above.
            audio.audioListener = follow.camera.GetComponent<AudioListener>();

            Root("PM").AddComponent<PM>();

            var uiGO = Root("UI");
            var gamePanel = Child(uiGO.transform, "GamePanel").AddComponent<GamePanel>();
            gamePanel.score = Add<Text>(gamePanel.transform, "score");
            gamePanel.soundContainer = Child(gamePanel.transform, "sound");
            gamePanel.soundOn = Child(gamePanel.soundContainer.transform, "on");
            gamePanel.soundOff = Child(gamePanel.soundContainer.transform, "off");
            var bar = Child(gamePanel.transform, "ProgressBar").AddComponent<ProgressBar>();
            bar.bar = Add<Image>(bar.transform, "bar");
            bar.fillBar = Add<Image>(bar.transform, "fill");
            // A zero x scale makes the fill start with no width.
            bar.fillBar.transform.localScale = new Vector3(0, 1, 1);
            bar.fill2 = Add<Image>(bar.transform, "fill full");
            bar.lvl1 = Add<Text>(bar.transform, "level");
            bar.lvl2 = Add<Text>(bar.transform, "next level");
            gamePanel.progressBar = bar;

            var over = Child(uiGO.transform, "GameOverPanel").AddComponent<GameOverPanel>();
            over.continu = Child(over.transform, "continue").transform;
            over.reset = Child(over.transform, "reset").transform;
            over.background = Child(over.transform, "background");
            over.score = Add<Text>(over.transform, "score");
            over.newbest = Child(over.transform, "new best").transform;
            over.continueFill = Add<Image>(over.continu, "fill");
            over.levelText = Add<Text>(over.transform, "level");
            var ui = uiGO.AddComponent<UI>();
            ui.gamePanel = gamePanel;
            ui.gameoverPanel = over;

            var playerGO = Root("Player");
            var player = playerGO.AddComponent<Player>();
            player.camera = follow.camera;
            player.playerTraffic = playerTraffic;

            var slidersGO = Root("Sliders");
            var sliders = slidersGO.AddComponent<Sliders>();
            sliders.camera = follow.camera;
            sliders.enemyContainer = Child(slidersGO.transform, "enemy").transform;
            sliders.playerContainer = Child(slidersGO.transform, "player").transform;
            sliders.min = Add<Slider>(sliders.enemyContainer, "min");
            sliders.max = Add<Slider>(sliders.enemyContainer, "max");
            sliders.speed = Add<Slider>(sliders.enemyContainer, "speed");
            sliders.minText = Add<Text>(sliders.enemyContainer, "min text");
            sliders.maxText = Add<Text>(sliders.enemyContainer, "max text");
            sliders.speedText = Add<Text>(sliders.enemyContainer, "speed text");
            sliders.playerSpeed = Add<Slider>(sliders.playerContainer, "speed");
            sliders.playerIntervalSlider = Add<Slider>(sliders.playerContainer, "interval");
            sliders.playerSpeedText = Add<Text>(sliders.playerContainer, "speed text");
            sliders.playerIntervalText = Add<Text>(sliders.playerContainer, "interval text");
            // Passing true includes inactive sliders, so every slider gets a maximum of 20.
            foreach (var s in slidersGO.GetComponentsInChildren<Slider>(true))
            {
                s.maxValue = 20;
            }

            var managerGO = Root("GameManager");
            var manager = managerGO.AddComponent<GameManager>();
            // The manager gets a single city template, built by City().
            manager.citiesPrefabs = new List<GameObject> { City() };
            manager.playerTraffic = playerTraffic;
            manager.scoreText = gamePanel.score;
            manager.sliders = sliders;
            manager.logs = Add<Text>(managerGO.transform, "logs");
            manager.particles = particles;

            var environment = Root("EnviromentManager").AddComponent<EnviromentManager>();
            environment.cityMaterial = Material(Color.gray);
            environment.waterMaterial = Material(Color.blue);
            // The four textures are 1 by 1 pixel each.
            environment.cityNormalTexture = new Texture2D(1, 1);
            environment.cityNitroTexture = new Texture2D(1, 1);
            environment.waterNormalTexture = new Texture2D(1, 1);
            environment.waterNitroTexture = new Texture2D(1, 1);
            environment.lightNormal = Child(environment.transform, "light");
            environment.lightNitro = Child(environment.transform, "nitro light", Vector3.zero, false);

            var nitroGO = Root("NitroProgress");
            var nitro = nitroGO.AddComponent<NitroProgress>();
            // There are ten bars, three fuel slots and three near-miss banners. Program shows the
            // nitro count out of 10.
            nitro.bars = Many(nitroGO.transform, "bar", 10);
            nitro.nitroFuel = Many(nitroGO.transform, "fuel", 3);
            nitro.nearMissesBanners = Many(nitroGO.transform, "near miss", 3);
            nitro.moreNitro = Child(nitroGO.transform, "more nitro").transform;
            nitro.nitroContainer = Child(nitroGO.transform, "container").transform;
            nitro.glow = Child(nitroGO.transform, "glow").transform;
            nitro.rage = Child(nitroGO.transform, "rage").transform;
            nitro.mode = Child(nitroGO.transform, "mode").transform;
            nitro.canvas = Add<RectTransform>(nitroGO.transform, "canvas");
            // The canvas is sized 1080 by 1920.
            nitro.canvas.sizeDelta = new Vector2(1080, 1920);
            nitro.camera = follow.camera;

            Root("LocalNotificationBinding").AddComponent<LocalNotificationBinding>();
            Root("ApplicationPauseHelper").AddComponent<ApplicationPauseHelper>();
            Root("QualitySettingsController").AddComponent<QualitySettingsController>();
            Root("TapjoyUnityInit").AddComponent<TapjoyUnityInit>();

            // The scene's objects come alive together, as when Unity loads a scene.
            foreach (var go in roots)
            {
                // Each root's components run Awake and OnEnable as it is activated, in creation
                // order, from VehiclesContainer first to TapjoyUnityInit last.
                go.SetActive(true);
            }
        }
    }
}
