// The host's part that a Unity project keeps in its scene files: the three scenes, built in code from the game's
// own classes. Only the fields whose shape matters are wired here; the engine stand-in fills the rest with blanks.
using UnityEngine;
using UnityEngine.UI;

namespace Player
{
    public static class Scenes
    {
        /// <summary>
        /// Each name maps to a builder. Head is only an object with HeadScene, while Title and
        /// MainScene are assembled below.
        /// </summary>
        public static void Register()
        {
            Engine.RegisterScene("Head", () => new GameObject("HeadScene").AddComponent<HeadScene>());
            Engine.RegisterScene("Title", BuildTitle);
            Engine.RegisterScene("MainScene", BuildMain);
        }

        /// <summary>
        /// Creates a named object, optionally under a parent, and returns its new component of type
        /// T. The false argument keeps the child's local position rather than its world position.
        /// </summary>
        static T Add<T>(string name, Transform parent = null) where T : Component
        {
            var go = new GameObject(name);
            if (parent)
            {
                go.transform.SetParent(parent, false);
            }
            return go.AddComponent<T>();
        }

        /// <summary>
        /// Two objects make up Title's scene. One is Title, with the agreement frame and its two
        /// marks Mark0 and Mark1 inside it. The other is a separate TitleManager. The object names
        /// are the ones the screen dump shows, such as "Image objAgreementFrame".
        /// </summary>
        static void BuildTitle()
        {
            var title = Add<Title>("Title");
            var frame = Add<Image>("objAgreementFrame", title.transform).gameObject;
            Engine.Set(title, "objAgreementFrame", frame);
            // The marks are children of the frame, so hiding the frame hides both marks with it.
            Engine.Set(title, "objAgreementMarks", new[] { Add<Image>("Mark0", frame.transform).gameObject, Add<Image>("Mark1", frame.transform).gameObject });
            Add<TitleManager>("TitleManager");
        }

        /// <summary>
        /// Builds the game scene in four parts: the managers, the hidden templates, GameMaster with
        /// its pools and prefabs, and then the ground, the gauge and the remaining templates
        /// GameMaster is given.
        /// </summary>
        static void BuildMain()
        {
            Add<Camera>("Main Camera");
            var ui = Add<UIManager>("UIManager");
            var info = Add<PlayerInfoManager>("PlayerInfoManager");
            // The charge, item-added and heart popups belong to PlayerInfoManager, and only the
            // item-added popup carries a Text.
            Popup(info, "objChargePopup");
            Popup(info, "objItemAddPopup", "textItemAddName");
            Popup(info, "objHeartUI");
            Add<DBManager>("DBManager");
            Add<AudioManager>("AudioManager");
            Add<ResourceManager>("ResourceManager");
            var menu = Add<MenuManager>("MenuManager");
            Popup(menu, "objMenu");
            Popup(menu, "objReviewPopup");
            Popup(menu, "objStagePopup", "textStagePopup");
            Add<AnalyticsManager>("AnalyticsManager");
            Add<GameProgress>("GameProgress");
            WireGPG(Add<GPGManager>("GPGManager"));

            // Prefabs: templates under an inactive root, as a Unity project keeps them as assets.
            var prefabs = new GameObject("Prefabs").transform;
            prefabs.gameObject.SetActive(false);

            // The Ball template gets its own collider and Rigidbody2D as col and rigid. A child
            // collider named Touch, on another layer, is its checkCol, so each ball has two
            // colliders.
            var ball = Add<Ball>("Ball", prefabs);
            ball.gameObject.layer = 8;
            Engine.Set(ball, "col", ball.gameObject.AddComponent<CircleCollider2D>());
            Engine.Set(ball, "rigid", ball.gameObject.AddComponent<Rigidbody2D>());
            var touch = Add<CircleCollider2D>("Touch", ball.transform);
            touch.gameObject.layer = 10;
            Engine.Set(ball, "checkCol", touch);

            // Two templates of the same effect type, each with time set to 0.5, feed separate
            // pools for plain and coin sparks.
            var spark = Add<BallDestroyEffect>("Spark", prefabs);
            Engine.Set(spark, "time", 0.5f);
            var coinSpark = Add<BallDestroyEffect>("CoinSpark", prefabs);
            Engine.Set(coinSpark, "time", 0.5f);

            var gm = Add<GameMaster>("GameMaster");
            Popup(gm, "objTutoboxButton");
            // Pool sizes: 80 balls, 50 sparks, 20 coin sparks, 5 for each bomb size and 10
            // rock-hit effects.
            Engine.Set(gm, "ballPool", Pool("BallPool", ball.gameObject, 80));
            Engine.Set(gm, "sparkPool", Pool("SparkPool", spark.gameObject, 50));
            Engine.Set(gm, "sparkCoinPool", Pool("SparkCoinPool", coinSpark.gameObject, 20));
            // The three bomb effect templates are plain empty objects with no components.
            Engine.Set(gm, "bombSPool", Pool("BombSPool", new GameObject("BombSEffect"), 5));
            Engine.Set(gm, "bombMPool", Pool("BombMPool", new GameObject("BombMEffect"), 5));
            Engine.Set(gm, "bombLPool", Pool("BombLPool", new GameObject("BombLEffect"), 5));
            Engine.Set(gm, "rockHitEffectPool", Pool("RockHitEffectPool", Add<Animator>("RockHitEffect").gameObject, 10));

            // The bomb areas grow with size: radius 1.3 for S, 1.9 for M and 2.6 for L.
            Engine.Set(gm, "bombSAreaPrefab", BombArea("BombSArea", 1.3f));
            Engine.Set(gm, "bombMAreaPrefab", BombArea("BombMArea", 1.9f));
            Engine.Set(gm, "bombLAreaPrefab", BombArea("BombLArea", 2.6f));

            var frames = new GameObject("PhysicFrames");
            // An 8 by 1 box centred at (0, -4.6) spans x from -4 to 4 and y from -5.1 to -4.1, so
            // its top edge is at -4.1.
            var ground = Add<BoxCollider2D>("Ground", frames.transform);
            ground.size = new Vector2(8f, 1f);
            ground.transform.position = new Vector2(0f, -4.6f);
            ground.gameObject.AddComponent<DropCollisionManager>();
            Engine.Set(gm, "objPhysicFrames", frames);

            // The shuffle gauge's image sits in the frame that time stages hide.
            var gauge = new GameObject("ShuffleGauge");
            Engine.Set(gm, "objShuffleGauge", gauge);
            // The image belongs to UIManager, but its parent object belongs to GameMaster, so
            // acting on objShuffleGauge also affects the image.
            Engine.Set(ui, "imgShuffleGauge", Add<Image>("imgShuffleGauge", gauge.transform));

            // A renamed copy of the Ball template gives GameMaster a Ball of its own, apart from
            // the template that the ball pool holds.
            var bigBoss = Object.Instantiate(ball.gameObject);
            bigBoss.name = "BigBossBall";
            Engine.Set(gm, "bigBossBall", bigBoss.GetComponent<Ball>());
            Engine.Set(gm, "objWall", Add<BoxCollider2D>("Wall", prefabs).gameObject);
            Engine.Set(gm, "objSeed", Add<SpriteRenderer>("Seed", prefabs).gameObject);
            Engine.Set(gm, "objFlower", Add<SpriteRenderer>("Flower", prefabs).gameObject);
        }

        // A popup that the scene keeps hidden until the game shows it, with its text inside it.
        static void Popup(Component owner, string field, string textField = null)
        {
            var popup = Add<Image>(field, owner.transform).gameObject;
            popup.SetActive(false);
            Engine.Set(owner, field, popup);
            if (textField != null)
            {
                Engine.Set(owner, textField, Add<Text>(textField, popup.transform));
            }
        }

        /// <summary>
        /// Makes a pool object whose obj is the template and whose count is the size.
        /// </summary>
        static GameObjectPool Pool(string name, GameObject prefab, int count)
        {
            var pool = Add<GameObjectPool>(name);
            Engine.Set(pool, "obj", prefab);
            // The value is boxed as a short rather than an int. A boxed int does not unbox to a
            // short, so the boxed type has to match the field's type.
            Engine.Set(pool, "count", (short)count);
            return pool;
        }

        /// <summary>
        /// Makes a trigger circle of the given radius on an object carrying Bomb, and leaves it
        /// inactive as a template.
        /// </summary>
        static GameObject BombArea(string name, float radius)
        {
            var area = Add<Bomb>(name).gameObject;
            var circle = area.AddComponent<CircleCollider2D>();
            circle.isTrigger = true;
            circle.radius = radius;
            area.SetActive(false);
            return area;
        }

        // The leaderboard and achievement IDs that the Inspector holds, from the project's GPGSIds.
        static void WireGPG(GPGManager gpg)
        {
            string[] boards = { "Stage", PokkiPop.GPGSIds.leaderboard_rush_mode, "Time", PokkiPop.GPGSIds.leaderboard_time_mode,
                "Turn", PokkiPop.GPGSIds.leaderboard_move_mode, "Level", PokkiPop.GPGSIds.leaderboard_ievel,
                "Link", PokkiPop.GPGSIds.leaderboard_link_mode, "Combo", PokkiPop.GPGSIds.leaderboard_combo_mode };
            // The boards array holds name and ID pairs, so it steps by two and must keep an even
            // length. For example, "Combo" sets leaderboardRankCombo to leaderboard_combo_mode.
            for (int i = 0; i < boards.Length; i += 2)
            {
                Engine.Set(gpg, "leaderboardRank" + boards[i], boards[i + 1]);
            }
            string[] achievements = { PokkiPop.GPGSIds.achievement_1_chapter_clear, PokkiPop.GPGSIds.achievement_5_chapter_clear,
                PokkiPop.GPGSIds.achievement_10_chapter_clear, PokkiPop.GPGSIds.achievement_15_chapter_clear,
                PokkiPop.GPGSIds.achievement_20_chapter_clear, PokkiPop.GPGSIds.achievement_rescure_100_pokki,
                PokkiPop.GPGSIds.achievement_rescure_500_pokki, PokkiPop.GPGSIds.achievement_rescure_1000_pokki,
                PokkiPop.GPGSIds.achievement_rescure_5000_pokki, PokkiPop.GPGSIds.achievement_rescure_10000pokki,
                PokkiPop.GPGSIds.achievement_move_mode_open, PokkiPop.GPGSIds.achievement_time_mode_open,
                PokkiPop.GPGSIds.achievement_rush_mode_open, PokkiPop.GPGSIds.achievement_move_mode_score5000,
                PokkiPop.GPGSIds.achievement_time_mode_score_5000, PokkiPop.GPGSIds.achievement_rush_mode_lv10,
                PokkiPop.GPGSIds.achievement_rescure_50000pokki };
            // Achievements are numbered by position from 1, so the 17 IDs go to achievement1
            // through achievement17. Reordering the array changes which field gets which ID;
            // leaderboard_rush_mode_lv10, for instance, is achievement16 only because it is
            // sixteenth.
            for (int i = 0; i < achievements.Length; i++)
            {
                Engine.Set(gpg, "achievement" + (i + 1), achievements[i]);
            }
        }
    }
}
