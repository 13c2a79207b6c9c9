/*
 * Runs an animated city street with avatars. Pooled pedestrians walk, run or cross between two
 * lanes of traffic, while one car at a time drives down a lane. The active player's controller
 * drives rain, the horn and a traffic override. Each Update advances pause state, rain level,
 * spawn timers, input, every walker and car, collision and crosswalk rules, and lightning. Draw
 * then builds the picture far to near from layered backdrops, slotting the 3D avatars, shadows and
 * cars between layers by depth, and finishes with rain, darkening and the menu. Pause handling
 * only starts once the first Draw has set _firstFrame.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;
using CustomAvatarAnimation;

namespace AvatarCityScreenSaver
{
    /// <summary>
    /// Holds all scene state. Z is depth: the camera sits at negative Z looking toward the origin,
    /// so smaller Z values are nearer the viewer and are drawn later.
    /// </summary>
    public class Game1 : Game
    {
        /// <summary>
        /// SpawnWalker uses half of this (0.10) as the chance a walker starts on the camera side
        /// and crosses. It uses the full value (0.20) as the chance a sidewalk walker turns to
        /// cross.
        /// </summary>
        public static float OddsOfCrosser = 0.20f;
        /// <summary>
        /// Chance per spawn that a walker runs instead of walks; it is decided once and passed to
        /// every move in its route.
        /// </summary>
        public static float OddsOfRunner = 0.10f;
        /// <summary>
        /// Walkers now in the scene. Each one is updated, collision-checked and drawn every frame,
        /// and goes back to walkerQueue once it has no current action.
        /// </summary>
        private List<Walker> walkers = new List<Walker>();
        /// <summary>
        /// Size of the walker pool built in LoadContent, and so the cap on walkers shown at once.
        /// </summary>
        const int MaxAvatars = 20;
        /// <summary>
        /// Idle walkers waiting for reuse. A walker is created here, moves to walkers when spawned
        /// and returns here when done, so it is in exactly one of the two.
        /// </summary>
        private Queue<Walker> walkerQueue = new Queue<Walker>();
        /// <summary>
        /// Countdown to the next spawn attempt; SpawnWalker resets it to a value between 1 and 3
        /// seconds.
        /// </summary>
        TimeSpan nextSpawn = TimeSpan.FromSeconds(3);
        Random rand = new Random();

        /// <summary>
        /// Camera placement for the view matrix built in Draw: raised 1.15 units and pulled back to
        /// Z = -8.78, looking toward the origin.
        /// </summary>
        float CameraHeight = 1.15f;
        float CameraDistance = -8.78f;
        float FieldOfView = 50f;

        /// <summary>
        /// Z depths of the two traffic lanes. Lane 1 (-3.3) is farther from the camera than lane 2
        /// (-6.3), which decides which backdrop layer each car is drawn between.
        /// </summary>
        const float Street1Depth = -3.3f;
        const float Street2Depth = -6.3f;
        const int maxOffScreen = 10;

        GraphicsDeviceManager graphics;
        SpriteBatch spriteBatch;
        /// <summary>
        /// XACT audio objects; LoadContent creates the engine before the sound and wave banks that
        /// need it.
        /// </summary>
        AudioEngine engine;
        SoundBank soundBank;
        WaveBank waveBank;
        Cue citySounds;
        /// <summary>
        /// The horn is split into a start, a repeated middle and an end cue, which HandleInput
        /// swaps as A is pressed, held and released.
        /// </summary>
        Cue hornStart, hornMid, hornEnd;
        
        /// <summary>
        /// Three car instances built once; SpawnCar picks one for each trip and only resets its
        /// position and queued drive, so instances are reused, not recreated.
        /// </summary>
        List<Car> Cars = new List<Car>();
        Matrix projection;
        Matrix view;

        TimeSpan respawnWait = TimeSpan.FromSeconds(3);

        Model _shadowModel;

        Texture2D fullMenu;
        Texture2D trialMenu;
        Texture2D upsellMenu;

        Texture2D backGround, layer1, layer2, greenLights, redLights, rain, solid, upsellAA;
        SpriteFont font1;
        AvatarAnimationManager animMan;

        float TargetHeight;
        /// <summary>
        /// The car now on each lane, or null. Only SpawnCar assigns these, and only while both are
        /// null, so at most one lane has a car at any moment.
        /// </summary>
        Car Street1Car;
        Car Street2Car;

        /// <summary>
        /// The wait step queued into a lane's car when a walker is in the road band. A non-null
        /// value marks the stop as already queued, so it is not queued again every frame.
        /// </summary>
        WaitForFlagAction Car1Wait;
        WaitForFlagAction Car2Wait;
        /// <summary>
        /// Bolt and thunder-crack counters within the current burst; DoLightning ends a burst when
        /// its counter reaches 3.
        /// </summary>
        int boltCount = 0;
        int clapCount = 0;

        /// <summary>
        /// Countdowns to the next lightning flash and the next thunder crack; zero means nothing is
        /// scheduled.
        /// </summary>
        TimeSpan timeToLighting = TimeSpan.Zero;
        TimeSpan timeToThunder = TimeSpan.Zero;

        /// <summary>
        /// Light and heavy rain loops, started as the rain level rises past 0.25 and 0.5 and
        /// stopped as it falls back through them.
        /// </summary>
        Cue rain1Cue;
        Cue rain2Cue;

        /// <summary>
        /// Remaining rumble time for each controller motor; Update switches a motor off when its
        /// time runs out.
        /// </summary>
        TimeSpan vibrateLeftTime = TimeSpan.Zero;
        TimeSpan vibrateRightTime = TimeSpan.Zero;

        /// <summary>
        /// Current motor strengths, kept so that stopping one motor can resend the other's value
        /// unchanged.
        /// </summary>
        float leftVibrate = 0.0f;
        float rightVibrate = 0.0f;
        /// <summary>
        /// RainAmount is the rain level shown on screen. It eases toward RainTarget, which
        /// HandleInput sets each frame, and both stay in the range 0 to 1.
        /// </summary>
        float RainAmount = 0.0f;
        float RainTarget = 0.0f;

        /// <summary>
        /// Screen mode. The menu shows first, and the upsell screen takes priority when both flags
        /// are set. _activePlayer is the pad that left the menu and the only pad read during play.
        /// </summary>
        bool _showMenu = true;
        bool _showUpsell =  false;
        PlayerIndex _activePlayer;

        /// <summary>
        /// Scroll phases of the two rain layers. Each component wraps within 0 to 1 and is scaled
        /// by the rain texture's size in Draw.
        /// </summary>
        Vector2 rainBlender = new Vector2(0, 0);
        Vector2 rainBlender2 = new Vector2(0, 0);

        /// <summary>
        /// _firstFrame becomes true after the first Draw; only then does Update pause and resume
        /// audio when focus changes.
        /// </summary>
        bool _isPaused = false;
        private bool _firstFrame = false;

        /// <summary>
        /// Pad states from the previous HandleInput call, compared with the current states so
        /// buttons act on the frame they go down.
        /// </summary>
        GamePadState[] _lastState = new GamePadState[4]; 

        /// <summary>
        /// startHorn is true while the horn sounds. runOver is true while B is held in the full
        /// version with a car present, and makes traffic ignore the crosswalk. inCrossWalk is
        /// recomputed each frame by CheckForCollisions. _showLightning lights the overlay for a
        /// single frame.
        /// </summary>
        bool startHorn;
        bool runOver;
        bool inCrossWalk;
        bool _showLightning;

        public Game1()
        {
            // Requests a 1080p multisampled back buffer. Draw and DrawMenu size everything from
            // the actual viewport, so they do not rely on getting this size.
            graphics = new GraphicsDeviceManager(this);
            graphics.PreferredBackBufferWidth = 1920;
            graphics.PreferredBackBufferHeight = 1080;
            graphics.PreferMultiSampling = true;
            Content.RootDirectory = "Content";

            // needed for the marketplace
            this.Components.Add(new GamerServicesComponent(this));
        }

        protected override void Initialize()
        {
            base.Initialize();
        }

        /// <summary>
        /// Gets the name of the most appropriate localized version of the asset
        /// that is available in the game content. For instance, if
        /// the current culture is French, assetName="Menu", this function
        /// might return "Menu.fr-FR"
        /// </summary>
        /// <param name="assetName">Name of the asset to return</param>
        /// <returns>The name of the loadable file path for the localized
        /// version of the asset</returns>
        private string GetLocalizedAssetName(string assetName)
        {
            // The cultures to search for, in order of preference
            string[] cultures = { CultureInfo.CurrentCulture.Name,
                              CultureInfo.CurrentCulture.TwoLetterISOLanguageName };

            // Tries the full culture name first and then the two-letter language, each as a
            // compiled .xnb under the content root. For culture de-DE and asset UpSell it checks
            // UpSell.de-DE.xnb, then UpSell.de.xnb, and otherwise falls back to plain UpSell.
            foreach (string c in cultures)
            {
                string test = assetName + '.' + c;
                string path = Path.Combine(Content.RootDirectory,
                                           test + ".xnb");
                if (File.Exists(path))
                    return test;
            }

            // If no localized version is found, just return the non-localized one
            return assetName;
        }

        /// <summary>
        /// Resolves the name through GetLocalizedAssetName first, so an image gets its
        /// language-specific build when one exists and the plain asset otherwise.
        /// </summary>
        public Texture2D LoadLocalizedImage(string name)
        {
            string locName = GetLocalizedAssetName(name);
            return Content.Load<Texture2D>(locName);
        }

        protected override void LoadContent()
        {
            spriteBatch = new SpriteBatch(GraphicsDevice);

            backGround = Content.Load<Texture2D>("CityStreet");
            layer1 = Content.Load<Texture2D>("Layer1");
            layer2 = Content.Load<Texture2D>("Layer2");
            greenLights = Content.Load<Texture2D>("GreenLights");
            redLights = Content.Load<Texture2D>("RedLights");
            rain = Content.Load<Texture2D>("Rain");
            solid = Content.Load<Texture2D>("Solid");
            // Only the menu and upsell images go through the localized loader; the scene textures
            // are shared by every language.
            fullMenu = LoadLocalizedImage("FullMenu");
            trialMenu = LoadLocalizedImage("TrialMenu");
            upsellMenu = LoadLocalizedImage("UpSell");
            font1 = Content.Load<SpriteFont>("SpriteFont1");
            upsellAA = LoadLocalizedImage("AAqUpsell");
            
            // The engine must exist before the banks that reference it. These files are opened by
            // path rather than through the content manager.
            engine = new AudioEngine(@"Content\Sounds.xgs");
            soundBank = new SoundBank(engine, @"Content\Sounds.xsb");
            waveBank = new WaveBank(engine, @"Content\Sounds.xwb");

            _shadowModel = Content.Load<Model>("Shadow");

            Cars.Add(new Car(Content.Load<Model>("Car1"), -1));
            Cars.Add(new Car(Content.Load<Model>("Car2"), 1));
            Cars.Add(new Car(Content.Load<Model>("Car3"), 1));

            // City ambience starts right away, under the menu as well as during play.
            citySounds = soundBank.GetCue("CitySounds");
            citySounds.Play();

            // All three horn cues exist from the start, so HandleInput can call IsPlaying and Stop
            // on them before the first horn press.
            hornStart = soundBank.GetCue("HornStart");
            hornMid = soundBank.GetCue("HornMid");
            hornEnd = soundBank.GetCue("HornEnd");

            // The walk, run and faint clips go into one animation manager that every pooled walker
            // shares.
            List<CustomAvatarAnimationData> datas = new List<CustomAvatarAnimationData>();
            datas.Add(Content.Load<CustomAvatarAnimationData>("Walk"));
            datas.Add(Content.Load<CustomAvatarAnimationData>("Run"));
            datas.Add(Content.Load<CustomAvatarAnimationData>("Faint"));
            animMan = new AvatarAnimationManager(datas);

            // Fills the pool once. Walkers are recycled rather than created during play, so no
            // more than 20 appear at once.
            for (int x = 0; x < MaxAvatars; x++)
            {
                Walker avatar = new Walker(animMan);
                avatar.Scale = new Vector3(1f, 1f, 1f);
                walkerQueue.Enqueue(avatar);
            }
        }

        protected override void UnloadContent()
        {
        }

        /// <summary>
        /// Runs every Update but does nothing while either lane has a car, so cars follow one
        /// another with only a single-frame gap after a car finishes. Otherwise it picks a lane at
        /// even odds: lane 1 drives from X = 10 to X = -10 and lane 2 the opposite way. The
        /// instance from Cars is drawn at random each trip, so the same model can come twice in a
        /// row.
        /// </summary>
        private void SpawnCar()
        {

            if (Street1Car == null && Street2Car == null)
            {
                if (rand.NextDouble() < 0.5)
                {
                    Street1Car = Cars[rand.Next(Cars.Count)];
                    Street1Car.Position = new Vector3(10, 0, Street1Depth);
                    Street1Car.ActionQueue.Enqueue(new DriveToAction(Street1Car, new Vector3(-10, 0, Street1Depth), 5f));
                }
                else
                {
                    Street2Car = Cars[rand.Next(Cars.Count)];
                    Street2Car.Position = new Vector3(-10, 0, Street2Depth);
                    Street2Car.ActionQueue.Enqueue(new DriveToAction(Street2Car, new Vector3(10, 0, Street2Depth), 5f));
                }
            }
        }

        /// <summary>
        /// Takes an idle walker, randomizes its look, places it and queues its whole route as
        /// moves. About 10% of walkers start at Z = -10, beyond the camera, cross into the far
        /// sidewalk band and then leave along X. The rest start at X = +10 or -10 on the far
        /// sidewalk with Z between -1 and 1. Of those, 20% walk near the centre and cross toward Z
        /// = -10, and the others walk straight to the opposite edge.
        /// </summary>
        private void SpawnWalker()
        {
            // The timer is reset before any early return, so a spawn skipped for rain or an empty
            // pool still waits another 1 to 3 seconds.
            nextSpawn = TimeSpan.FromSeconds(1.0 + rand.NextDouble()*2.0);

            // too hard to walk in this weather! so don't spawn!
            if (RainAmount > 0.75f)
            {
                return;
            }

            // An empty pool skips this spawn, because all 20 walkers are already in the scene.
            if (walkerQueue.Count > 0 )
            {
                Walker avatar = walkerQueue.Dequeue();

                avatar.MakeRandom();

                // A recycled walker keeps its last position, so X and Z are cleared here. The side
                // branches then add their random Z offset to this zero.
                avatar.Position.X = 0;
                avatar.Position.Z = 0;
                avatar.Rotation = Quaternion.Identity;

                bool running = rand.NextDouble() <= OddsOfRunner;

                if (rand.NextDouble() <= OddsOfCrosser / 2f)
                { // crossing 

                    // startX is where the crossing walker arrives in the far sidewalk band before
                    // turning to walk off along X.
                    float startX = ((float)rand.NextDouble() - 0.5f);  // -.5 to .5

                    avatar.Position.X = (float)rand.NextDouble() - 0.5f; // -.5 to .5
                    avatar.Position.Z = -10;

                    // endz places the end of the crossing between Z = -1 and 1. From there an even
                    // roll sends the walker to X = 10 or X = -10.
                    float endz = (float) (rand.NextDouble()*2 - 1);  // -1 to 1
           
                    avatar.ActionQueue.Enqueue(new MoveToAction(avatar, new Vector3(startX, 0, endz), running));

                    if (0.5 <= rand.NextDouble())
                    {
                        avatar.ActionQueue.Enqueue(new MoveToAction(avatar, new Vector3(10, 0, endz), running));
                    }
                    else
                    {
                        avatar.ActionQueue.Enqueue(new MoveToAction(avatar, new Vector3(-10, 0, endz), running));
                    }
                }
                else
                {
                    // Even odds between entering from the right edge (X = 10) and the left edge (X
                    // = -10).
                    if (rand.NextDouble() < 0.5)  // starting point
                    {
                        avatar.Position.X = 10;
                        avatar.Position.Z += (float) (rand.NextDouble()*2 - 1);

                        if ( rand.NextDouble() < OddsOfCrosser)
                        { // cross & walk away

                            // The walker turns to cross within half a unit of the centre line,
                            // between the points where CheckForCollisions stops lane cars (X = 1
                            // and X = -1).
                            float xspot = ((float)rand.NextDouble() - 0.5f);

                            avatar.ActionQueue.Enqueue(new MoveToAction(avatar, new Vector3(xspot, 0, avatar.Position.Z), running));

                            // this is the specific part which is supposed to make it to the other side
                            avatar.ActionQueue.Enqueue(new MoveToAction(avatar, new Vector3(xspot, 0, -10), running));
                        }
                        else  // full across
                        {
                            // A walker that does not cross stays at its starting depth the whole
                            // way across.
                            avatar.ActionQueue.Enqueue(new MoveToAction(avatar, new Vector3(-10, 0, avatar.Position.Z), running));
                        }
                    }
                    else
                    {
                        avatar.Position.X = -10;
                        avatar.Position.Z += (float) (rand.NextDouble()*2 - 1);

                        if (rand.NextDouble() < OddsOfCrosser)
                        {
                            float xspot = ((float) rand.NextDouble() - 0.5f);

                            avatar.ActionQueue.Enqueue(new MoveToAction(avatar, new Vector3(xspot, 0, avatar.Position.Z), running));

                            // again, this is the bit which is sort of supposed to make the walker go cross the street
                            avatar.ActionQueue.Enqueue(new MoveToAction(avatar, new Vector3(xspot, 0, -10), running));
                        }
                        else
                        {
                            avatar.ActionQueue.Enqueue(new MoveToAction(avatar, new Vector3(10, 0, avatar.Position.Z), running));
                        }
                    }
                }

                walkers.Add(avatar);
            }
        }

        /// <summary>
        /// Moves RainAmount toward RainTarget by the elapsed seconds, so a full change from 0 to 1
        /// takes one second. Crossing 0.25, 0.5 or 0.75 sets off sound and walker changes. For
        /// example, at 60 frames per second each step is about 0.0167, so rising from 0.24 to
        /// 0.2567 crosses 0.25 on exactly one frame and starts thunder and light rain.
        /// </summary>
        private void UpdateRain(GameTime gameTime)
        {
            // oldRain keeps the level before this frame's step, so each threshold triggers only on
            // the frame the level passes through it.
            float oldRain = RainAmount;

            if (RainTarget < RainAmount)
            {
                RainAmount -= (float) gameTime.ElapsedGameTime.TotalSeconds;
                // Clamps so the step never overshoots the target.
                if (RainAmount < RainTarget)
                {
                    RainAmount = RainTarget;
                }

                // get out of the rain cues & back to normal
                if (oldRain > 0.25f && RainAmount < 0.25f)
                {
                    if (rain1Cue != null && rain1Cue.IsPlaying)
                    {
                        rain1Cue.Stop(AudioStopOptions.Immediate);
                    }

                    soundBank.PlayCue("Birds");

                    RelaxAfterRain();
                }
                // Lightning and thunder state is cleared only if the heavy rain cue is still
                // playing at that moment.
                if (oldRain > 0.5f && RainAmount < 0.5f)
                {
                    if (rain2Cue != null && rain2Cue.IsPlaying)
                    {
                        rain2Cue.Stop(AudioStopOptions.Immediate);
                        timeToLighting = TimeSpan.Zero;
                        boltCount = 0;
                        timeToThunder = TimeSpan.Zero;
                    }
                }

            }
            else if (RainTarget > RainAmount)
            { 
                RainAmount += (float) gameTime.ElapsedGameTime.TotalSeconds;
                if (RainAmount > RainTarget)
                {
                    RainAmount = RainTarget;
                }

                if (oldRain < 0.25f && RainAmount > 0.25f)
                {
                    soundBank.PlayCue("ThunderStart");
                    rain1Cue = soundBank.GetCue("BeginRain");
                    rain1Cue.Play();

                    MakeWalkersAwareOfRain();
                }
                if (oldRain < 0.5f && RainAmount > 0.5f)
                {
                    rain2Cue = soundBank.GetCue("HeavyRain");
                    rain2Cue.Play();

                    // The first flash comes 0 to 5 seconds after heavy rain starts; DoLightning
                    // schedules the later ones.
                    timeToLighting = TimeSpan.FromSeconds(rand.NextDouble() * 5);
                }
                if (oldRain < 0.75f && RainAmount > 0.75f)
                {
                    MakeWalkersRunFromRain();
                }

            }
        }
        protected override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            // The audio engine updates before the pause check, so sound keeps being serviced while
            // the game is paused.
            engine.Update();


            // vibration updates
            if (vibrateLeftTime > TimeSpan.Zero)
            {
                vibrateLeftTime -= gameTime.ElapsedGameTime;
                if (vibrateLeftTime <= TimeSpan.Zero)
                {
                    vibrateLeftTime = TimeSpan.Zero;
                    leftVibrate = 0.0f;
                    // Resends the right motor's current strength, so stopping the left motor
                    // leaves the right one running.
                    GamePad.SetVibration(_activePlayer, 0f, rightVibrate);
                }
            }
            if (vibrateRightTime > TimeSpan.Zero)
            {
                vibrateRightTime -= gameTime.ElapsedGameTime;
                if (vibrateRightTime <= TimeSpan.Zero)
                {
                    vibrateRightTime = TimeSpan.Zero;
                    rightVibrate = 0.0f;
                    GamePad.SetVibration(_activePlayer, leftVibrate, 0f);
                }
            }

            // Skipped until the first Draw, so the first frame always updates even if the window
            // is not yet active.
            if (_firstFrame)
            {        
                // When focus is lost, pauses the Default audio category and returns early. Rain,
                // spawning, walkers, cars and input then stay frozen until focus returns.
                if (!IsActive && !_isPaused)
                {
                    // Pausing
                    _isPaused = true;
                    AudioCategory category = engine.GetCategory("Default");
                    category.Pause();

                    return;
                }
                else if (IsActive && _isPaused)
                {
                    // Unpausing
                    _isPaused = false;
                    AudioCategory category = engine.GetCategory("Default");
                    category.Resume();
                }

                if (_isPaused)
                {
                    return;
                }
            }

            UpdateRain(gameTime);

            // Counts down while the timer is positive. Once it reaches zero or below, this Update
            // spawns and SpawnWalker starts a new countdown.
            if (nextSpawn.TotalSeconds > 0) 
                nextSpawn -= gameTime.ElapsedGameTime;
            else SpawnWalker();

            SpawnCar();

            HandleInput(gameTime);

            // Finished walkers are collected and removed after the loop, because a List cannot
            // change while foreach walks it. They then go back to the pool.
            List<Walker> removeThese = new List<Walker>();

            foreach (Walker avatar in walkers)
            {
                avatar.Update(gameTime);
                if (avatar.CurrentAction == null) removeThese.Add(avatar);
            }
            if (Street1Car != null)
            {
                Street1Car.Update(gameTime);
                // A car with no action left has finished its drive; clearing the lane lets
                // SpawnCar send the next one on a later frame.
                if (Street1Car.CurrentAction == null)
                    Street1Car = null;
            }
            if (Street2Car != null)
            {
                Street2Car.Update(gameTime);
                if (Street2Car.CurrentAction == null)
                    Street2Car = null;
            }
            foreach (Walker remove in removeThese)
            {
                walkers.Remove(remove);
                walkerQueue.Enqueue(remove);
            }

            // Runs after movement, so collisions and inCrossWalk use this frame's positions before
            // Draw picks the traffic light colour.
            CheckForCollisions();

            DoLightning(gameTime);
        }

        /// <summary>
        /// Schedules lightning and thunder in bursts and advances the rain scroll phases. Bolts 1
        /// and 2 each have a 50% chance of a follow-up 0.1 to 0.35 seconds later. Otherwise, or
        /// after a third bolt, the next burst waits 4 to 8 seconds, so a burst has one to three
        /// flashes. Thunder follows the same pattern with at most three cracks, and only the first
        /// two rumble the controller.
        /// </summary>
        private void DoLightning(GameTime gameTime)
        {
            // Cleared on every call, so Draw shows the white overlay only on the frame a countdown
            // expires.
            _showLightning = false;
            if (timeToLighting > TimeSpan.Zero)
            {
                timeToLighting -= gameTime.ElapsedGameTime;

                if (timeToLighting < TimeSpan.Zero)
                {
                    _showLightning = true;

                    // A flash schedules thunder only when none is pending, so flashes inside a
                    // thunder burst do not restart it.
                    if (timeToThunder == TimeSpan.Zero)
                    {
                        timeToThunder = TimeSpan.FromSeconds(rand.NextDouble() * 2);
                    }

                    boltCount++;
                    if ((boltCount == 1) || (boltCount == 2))
                    {
                        if (rand.NextDouble() < 0.5)
                        {
                            timeToLighting = TimeSpan.FromSeconds(rand.NextDouble() / 4f + 0.1f);
                        }
                        else
                        {
                            boltCount = 3;
                        }
                    }
                    if (boltCount == 3)
                    {
                        timeToLighting = TimeSpan.FromSeconds(rand.NextDouble() * 4 + 4);
                        boltCount = 0;
                    }
                }
            }

            if (timeToThunder > TimeSpan.Zero)
            {
                timeToThunder -= gameTime.ElapsedGameTime;
                if (timeToThunder < TimeSpan.Zero)
                {
                    soundBank.PlayCue("ThunderCrack");

                    clapCount++;
                    // Cracks 1 and 2 rumble both motors and may each schedule a quick extra crack.
                    // Setting the counter to 3 ends the burst at once.
                    if ((clapCount == 1) || (clapCount == 2))
                    {
                        rightVibrate = 1.0f;
                        leftVibrate = 1.0f;

                        vibrateLeftTime = TimeSpan.FromSeconds(.5);
                        // The right motor runs a quarter second longer than the left.
                        vibrateRightTime = TimeSpan.FromSeconds(.75);

                        GamePad.SetVibration(_activePlayer, leftVibrate, rightVibrate);

                        if (rand.NextDouble() < 0.5)
                        {
                            timeToThunder = TimeSpan.FromSeconds(rand.NextDouble() / 4f + 0.1f);
                        }
                        else
                        {
                            clapCount = 3;
                        }
                    }
                    if (clapCount == 3)
                    {
                        // The burst is over; the next crack waits until a flash schedules one.
                        timeToThunder = TimeSpan.Zero;
                        clapCount = 0;
                    }
                }
            }

            // The first rain layer scrolls two tile widths per second sideways and eight tile
            // heights per second downward. Wrapping each phase at 1 keeps the offset within a
            // single tile.
            rainBlender.X += (float) gameTime.ElapsedGameTime.TotalSeconds * 2f;
            rainBlender.Y += (float) gameTime.ElapsedGameTime.TotalSeconds * 8f;

            if (rainBlender.X >= 1)
            {
                rainBlender.X = 0;
            }
            if (rainBlender.Y >= 1)
            {
                rainBlender.Y = 0;
            }

            // The second rain layer moves at half the speed of the first, which separates the two
            // sheets visually.
            rainBlender2.X += (float)gameTime.ElapsedGameTime.TotalSeconds;
            rainBlender2.Y += (float)gameTime.ElapsedGameTime.TotalSeconds * 4f;

            if (rainBlender2.X >= 1)
            {
                rainBlender2.X = 0;
            }
            if (rainBlender2.Y >= 1)
            {
                rainBlender2.Y = 0;
            }
        }


        /// <summary>
        /// Queues a route heading back the way the walker came, after anything already in its
        /// queue. The direction comes from FacingVector. A walker moving mostly in depth (|Z| &gt;
        /// 0.1) heads to Z = -10 if it faced +Z. If it faced -Z, it heads to a random spot in the
        /// far sidewalk band and then off at a random X edge. Any other walker heads to the X edge
        /// opposite the way it faces.
        /// </summary>
        public void ReverseWalker(Walker walker)
        {
            // Keeps the walker's pace, so a runner's new moves also run.
            bool running = walker.CurrentAnimation == AnimationID.Running;

            if (Math.Abs(walker.FacingVector.Z) > 0.1f)
            { // had been walking in depth direction, change to x axis
                if (walker.FacingVector.Z > 0)
                {
                    walker.ActionQueue.Enqueue(new MoveToAction(walker, new Vector3(walker.Position.X, 0, -10), running));
                }
                else
                {
                    float newZ = (float)(rand.NextDouble() * 2 - 1);
                    walker.ActionQueue.Enqueue(new MoveToAction(walker, new Vector3(walker.Position.X, 0, newZ), running));

                    if (0.5 <= rand.NextDouble())
                    {
                        walker.ActionQueue.Enqueue(new MoveToAction(walker, new Vector3(10, 0, newZ), running));
                    }
                    else
                    {
                        walker.ActionQueue.Enqueue(new MoveToAction(walker, new Vector3(-10, 0, newZ), running));
                    }
                }
            }
            else
            {
                // changing direction along the z axis
                if (walker.FacingVector.X > 0)
                {
                    walker.ActionQueue.Enqueue(new MoveToAction(walker, new Vector3(-10, 0, walker.Position.Z), running));
                }
                else
                {
                    walker.ActionQueue.Enqueue(new MoveToAction(walker, new Vector3(10, 0, walker.Position.Z), running));
                }
            }
        }

        /// <summary>
        /// Returns the angle in radians, from 0 to π, as the arc cosine of the dot product of the
        /// two unit vectors. Vector3 is a struct passed by value, so normalizing here leaves the
        /// caller's vectors untouched. For (1,0,0) and (0,0,2) the unit dot is 0 and the result is
        /// π/2.
        /// </summary>
        public static float AngleBetween(Vector3 v1, Vector3 v2)
        {
            v1.Normalize();
            v2.Normalize();

            float dot = Vector3.Dot(v1, v2);
            return (float) Math.Acos(dot);
        }

        /// <summary>
        /// Queues num animation steps. Each is picked uniformly, with repeats allowed, from the 14
        /// options below.
        /// </summary>
        private void RandomActions(Walker w, int num)
        {
            List<AnimationID> options = new List<AnimationID>();
            
            options.Add(AnimationID.Angry);
            options.Add(AnimationID.Celebrate);
            options.Add(AnimationID.Clap);
            options.Add(AnimationID.Confused);
            options.Add(AnimationID.Cry);
            options.Add(AnimationID.Idle0);
            options.Add(AnimationID.Idle1);
            options.Add(AnimationID.Idle2);
            options.Add(AnimationID.Idle3);
            options.Add(AnimationID.Laugh);
            options.Add(AnimationID.Shocked);
            options.Add(AnimationID.Wave);
            options.Add(AnimationID.Yawn);

            options.Add(AnimationID.Stand);

            for (int x = 0; x < num; x++)
            {
                w.ActionQueue.Enqueue(new PlayAnimationAction(w, options[rand.Next(options.Count)]));
            }

        }

        private void BuildInteraction(Walker wa, Walker wb)
        {
            // Both walkers get the same number of animations, from 0 to 3 (rand.Next(4)); with 0
            // they only turn back.
            int length = rand.Next(4);

            RandomActions(wa, length);
            RandomActions(wb, length);
        }

        /// <summary>
        /// Knocks a walker down if it lies within 1 unit in depth and 0.1 unit in X of the car's
        /// position. Walkers already falling or getting up are skipped, so a walker lying in the
        /// car's path is not hit again. A hit plays a thud, turns the walker along X, rumbles the
        /// left motor for 0.2 seconds and injects fall, get-up, angry and a move back to the spot
        /// of the hit.
        /// </summary>
        private void CheckCarPedCollision(Car car, Walker w)
        {
            if (w.CurrentAnimation != AnimationID.Fall && w.CurrentAnimation != AnimationID.Getup)
            {
                Vector3 diff = w.Position - car.Position;

                // Example: a walker at (0.05, 0, -3.0) with the lane 1 car at (0, 0, -3.3) gives
                // dz = 0.3 and dx = 0.05, which counts as a hit.
                if (Math.Abs(diff.Z) < 1f && Math.Abs(diff.X) < 0.1f)
                {
                    soundBank.PlayCue("Thud");

                    // A walker on the +X side of the car is turned toward X = -10; one on the -X
                    // side, or level with it, is turned toward X = 10.
                    if (diff.X > 0)
                    {
                        w.PointTowards(new Vector3(-10, w.Position.Y, w.Position.Z));
                    }
                    else
                    {
                        w.PointTowards(new Vector3(10, w.Position.Y, w.Position.Z));
                    }

                    // Only the left motor is raised; the right keeps whatever strength thunder
                    // gave it.
                    leftVibrate = 1;
                    vibrateLeftTime = TimeSpan.FromSeconds(.2);
                    GamePad.SetVibration(_activePlayer, leftVibrate, rightVibrate);

                    // w.Position is read now, so the final move returns the walker to where it was
                    // hit. The fall animation gets the car's Z velocity, negated.
                    w.InjectActions(
                        new PlayAnimationAction(w, AnimationID.Fall, new Vector3(0, 0, -car.Velocity.Z)),
                        new PlayAnimationAction(w, AnimationID.Getup),
                        new PlayAnimationAction(w, AnimationID.Angry),
                        new MoveToAction(w, w.Position, false));
                }
            }
        }

        /// <summary>
        /// Each frame this marks whether any walker is in the road band (Z &lt; -2) and checks
        /// every walker against the car present. Unless rain is above 0.75, it also checks each
        /// unordered pair of walkers once for a head-on meeting. It ends by either stopping the
        /// lane car before the crosswalk or releasing a car that is waiting.
        /// </summary>
        private void CheckForCollisions()
        {
            inCrossWalk = false;
            // for all walkers, check for other avatars
            for (int x = 0; x < walkers.Count; x++)
            {
                Walker wa = walkers[x];

                // check for crosswalk
                if (wa.Position.Z < -2)
                {
                    inCrossWalk = true;
                }
                // check for cars
                if (Street1Car != null)
                {
                    CheckCarPedCollision(Street1Car, wa);
                }
                if (Street2Car != null)
                {
                    CheckCarPedCollision(Street2Car, wa);
                }

                // check for walkers (not when it's super rainy though)
                if (RainAmount < 0.75f)
                {
                    // Starting at x + 1 visits each pair once; with three walkers the pairs are
                    // (0,1), (0,2) and (1,2).
                    for (int y = x + 1; y < walkers.Count; y++)
                    {
                        Walker wb = walkers[y];

                        // check to see if they are facing the other walker
                        Vector3 aToB = wb.Position - wa.Position;
                        Vector3 bToA = -aToB;

                        float aAngle = MathHelper.ToDegrees(AngleBetween(wa.FacingVector, aToB));
                        float bAngle = MathHelper.ToDegrees(AngleBetween(wb.FacingVector, bToA));

                        const float WalkerInteractionAngle = 10f; // in degrees: 10 degrees has them definitely facing each other.

                        // A meeting needs both walkers within 1 unit, both walking or running,
                        // each facing within 10 degrees of the other, and a 20% roll. The roll
                        // repeats every frame they stay in range, so over 10 frames the chance of
                        // no meeting is 0.8^10, about 11%.
                        if (Vector3.Distance(wa.Position, wb.Position) < 1)
                        {
                            if (wa.CurrentAnimation == AnimationID.Walking || wa.CurrentAnimation == AnimationID.Running)
                            {
                                if (wb.CurrentAnimation == AnimationID.Walking || wb.CurrentAnimation == AnimationID.Running)
                                {
                                    if (rand.NextDouble() < 0.2f && aAngle < WalkerInteractionAngle
                                        && bAngle < WalkerInteractionAngle)
                                    {
                                        // they're gonna interact! drop what they were doing.
                                        wa.ActionQueue.Clear();
                                        wb.ActionQueue.Clear();

                                        // The interaction animations are queued first, then the
                                        // return route. Both are queued before EndCurrentAction,
                                        // so ReverseWalker still reads the facing and pace the
                                        // walkers had when they met.
                                        BuildInteraction(wa, wb);

                                        ReverseWalker(wa);
                                        ReverseWalker(wb);

                                        // Ending the current move makes each walker start the new
                                        // queue at once instead of finishing its old step.
                                        wa.EndCurrentAction();
                                        wb.EndCurrentAction();
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // if there's a cross-walk, pause traffic
            if (inCrossWalk && !runOver)
            {
                // Lane 1 drives toward -X, so X > 1 means the car has not yet reached the stop
                // line at X = 1; a car already past it keeps going. Its actions are replaced with
                // a drive to the line, a wait for the flag and a drive off to X = -10.
                if (Street1Car != null && Car1Wait == null && Street1Car.Position.X > 1)
                {
                    Car1Wait = new WaitForFlagAction(Street1Car);
                    Street1Car.ResetActions();
                    Street1Car.ActionQueue.Enqueue(new DriveToAction(Street1Car, new Vector3(1, 0, Street1Depth), 2));
                    Street1Car.ActionQueue.Enqueue(Car1Wait);
                    Street1Car.ActionQueue.Enqueue(new DriveToAction(Street1Car, new Vector3( -10, 0, Street1Depth), 6));
                }
                // Mirror of lane 1 for lane 2, which drives toward +X and stops at X = -1.
                if (Street2Car != null && Car2Wait == null && Street2Car.Position.X < -1)
                {
                    Car2Wait = new WaitForFlagAction(Street2Car);
                    Street2Car.ResetActions();
                    Street2Car.ActionQueue.Enqueue(new DriveToAction(Street2Car, new Vector3(-1, 0, Street2Depth), 2));
                    Street2Car.ActionQueue.Enqueue(Car2Wait);
                    Street2Car.ActionQueue.Enqueue(new DriveToAction(Street2Car, new Vector3(10, 0, Street2Depth), 6));
                }
            }
            else
            {
                // With the road band clear, or the override held, a waiting car is released. Its
                // wait marker is cleared so a later crossing can stop it again.
                if (Street1Car != null && Street1Car.IsWaiting)
                {
                    Street1Car.StopWaiting();
                    Car1Wait = null;
                }
                if (Street2Car != null && Street2Car.IsWaiting)
                {
                    Street2Car.StopWaiting();
                    Car2Wait = null;
                }
            }
        }

        /// <summary>
        /// Runs on the frame the horn starts. Each walker in the road band that is not already
        /// playing an animation reacts. With rand.Next(12) &lt; 8, a two-in-three chance, it faces
        /// the car and plays one of eight reactions chosen uniformly. Otherwise, if it is moving,
        /// it switches to running.
        /// </summary>
        private void FaceAvatars(Car car)
        {
            foreach (Walker avatar in walkers)
            {
                if (avatar.Position.Z < -2)
                {
                    if (!(avatar.CurrentAction is PlayAnimationAction))
                    {
                        // play a random animation
                        AnimationID anim = AnimationID.Angry;
                        if (rand.Next(12) < 8)
                        {
                            int num = rand.Next(8);
                            switch (num)
                            {
                                case 0: anim = AnimationID.Clap;
                                    break;
                                case 1: anim = AnimationID.Wave;
                                    break;
                                case 2: anim = AnimationID.Celebrate;
                                    break;
                                case 3: anim = AnimationID.Angry;
                                    break;
                                case 4: anim = AnimationID.Confused;
                                    break;
                                case 5: anim = AnimationID.Laugh;
                                    break;
                                case 6: anim = AnimationID.Cry;
                                    break;
                                case 7: anim = AnimationID.Shocked;
                                    break;

                            }
                            avatar.PointTowards(car.Position);
                            avatar.InjectAction(new PlayAnimationAction(avatar, anim));
                        }
                        else
                        {
                            if (avatar.CurrentAction is MoveToAction)
                            {
                                avatar.CurrentAnimation = AnimationID.Running;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// So Yeah This needs special handling in the trial vs. release version!
        /// </summary>
        /// <param name="gameTime"></param>
        private void HandleInput(GameTime gameTime)
        {
            // RainTarget drops back to 0 every frame unless the play branch below sets it from the
            // trigger. Rain therefore eases away on the menu, on the upsell screen and in trial
            // mode.
            RainTarget = 0f;

            // A new array each call, so assigning it to _lastState at every exit hands over the
            // whole snapshot without a copy.
            GamePadState[] _currentState = new GamePadState[4];

            for (int x=0; x < 4; x++)
            {
                PlayerIndex player = ((PlayerIndex) x);
                _currentState[x] = GamePad.GetState(player);
            }

            // The upsell screen is checked before the menu and returns early, so while it shows,
            // nothing else reacts to input. Here and on the menu all four pads are read.
            if (_showUpsell)
            {
                // In trial mode Back closes the upsell screen, B quits and Start opens the
                // marketplace. In the full version Back quits and Start closes the screen. Each
                // acts only on the frame its button goes down.
                if (Guide.IsTrialMode)
                {
                    for (int x=0; x < 4; x++)
                    {
                        if (_currentState[x].Buttons.Back == ButtonState.Pressed)
                        {
                            // closing upsell (so, they don't want to upgrade)
                            if (_lastState[x].Buttons.Back == ButtonState.Released)
                            {
                                soundBank.PlayCue("Bell");
                                _showUpsell = false;
                            }
                        }
                        if (_currentState[x].Buttons.B == ButtonState.Pressed)
                        {
                            if (_lastState[x].Buttons.B == ButtonState.Released)
                            {
                                Exit();
                            }
                        }
                        if (_currentState[x].Buttons.Start == ButtonState.Pressed)
                        {
                            if (_lastState[x].Buttons.Start == ButtonState.Released)
                            {
                                ShowMarketPlace((PlayerIndex)x);
                            }
                        }
                    }
                }
                else
                {
                    for (int x=0; x < 4; x++)
                    {
                        if (_currentState[x].Buttons.Back == ButtonState.Pressed)
                        {
                            if (_lastState[x].Buttons.Back == ButtonState.Released)
                            {
                                Exit();
                            }
                        }

                        if (_currentState[x].Buttons.Start == ButtonState.Pressed)
                        {
                            // closing upsell
                            if (_lastState[x].Buttons.Start == ButtonState.Released)
                            {
                                soundBank.PlayCue("Bell");
                                _showUpsell = false;
                            }
                        }
                    }
                }
                _lastState = _currentState;
                return;
            }
            else if (_showMenu)
            {
                // maybe an exit?
                for (int x=0; x < 4; x++)
                {
                    // Back on the menu opens the upsell screen; the break stops the remaining pads
                    // being read this frame.
                    if (_currentState[x].Buttons.Back == ButtonState.Pressed)
                    {
                        if (_lastState[x].Buttons.Back == ButtonState.Released)
                        {
                            soundBank.PlayCue("Bell");
                            _showUpsell =  true;
                            break;
                        }
                    }
                    if (_currentState[x].Buttons.Y == ButtonState.Pressed)
                    {
                        if (_lastState[x].Buttons.Y == ButtonState.Released && Guide.IsTrialMode)
                        {
                            ShowMarketPlace((PlayerIndex)x);
                        }
                    }
                    // Start or A on any pad closes the menu and makes that pad the active player.
                    // All later gameplay input comes from that pad alone.
                    if ((_currentState[x].Buttons.Start == ButtonState.Pressed &&
                         _lastState[x].Buttons.Start == ButtonState.Released) ||
                        (_currentState[x].Buttons.A == ButtonState.Pressed &&
                         _lastState[x].Buttons.A == ButtonState.Released))
                    {
                        soundBank.PlayCue("Bell");
                        _activePlayer = (PlayerIndex)x;
                        _showMenu = false;
                    }
                }
                _lastState = _currentState;
                return;
            }

            // From here on only the active player's pad counts.
            GamePadState state = _currentState[(int)_activePlayer];
            GamePadState lastState = _lastState[(int)_activePlayer];

            // look for the marketplace screen
            if (state.Buttons.Y == ButtonState.Pressed)
            {
                if (lastState.Buttons.Y == ButtonState.Released)
                {
                    if (Guide.IsTrialMode)
                    {
                        ShowMarketPlace(_activePlayer);
                    }
                }
            }

            // back to the menu
            if (state.Buttons.Start == ButtonState.Pressed)
            {
                if (lastState.Buttons.Start == ButtonState.Released)
                {
                    soundBank.PlayCue("Bell");
                    _showMenu = true;
                    _lastState = _currentState;
                    return;
                }
            }

            // Unlike Start, Back acts whenever it is held, not only on the frame it goes down.
            if (state.Buttons.Back == ButtonState.Pressed)
            {
                soundBank.PlayCue("Bell");
                _showMenu = true;
                _lastState = _currentState;
                return;
            }

            // rain
            if (!Guide.IsTrialMode)
            {
                // The right trigger, from 0 to 1, sets the rain target in the full version, and
                // UpdateRain eases the level toward it.
                RainTarget = state.Triggers.Right;
            }

            // cross-walk
            runOver = false;
            // runOver is cleared every play frame and set only while B is held with a car on
            // screen. In trial mode B only plays a sound on the press.
            if (Street1Car != null || Street2Car != null)
            {
                if (state.Buttons.B == ButtonState.Pressed)
                {
                    // not with the kids in tow!
                    if (Guide.IsTrialMode)
                    {
                        if (lastState.Buttons.B == ButtonState.Released)
                        {
                            soundBank.PlayCue("Dong");
                        }
                    }
                    else
                    {
                        runOver = true;
                    }
                }
            }

            // handle horn control
            if (waveBank.IsPrepared)
            {
                if (state.Buttons.A == ButtonState.Pressed)
                {
                    if (Street1Car != null || Street2Car != null)
                    {
                        // Holding A cuts off any tail of the previous horn's end cue.
                        hornEnd.Stop(AudioStopOptions.Immediate);

                        // While A is held, the middle segment is replayed whenever the start and
                        // middle cues have both finished. Each replay gets a fresh cue, so the
                        // horn sustains as long as A is down.
                        if (startHorn)
                        {
                            if (!hornStart.IsPlaying && !hornMid.IsPlaying)
                            {
                                hornMid = soundBank.GetCue("HornMid");
                                hornMid.Play();
                            }
                        }
                        else if (_lastState[(int)_activePlayer].Buttons.A == ButtonState.Released)
                        {
                            if (!hornStart.IsPlaying)
                            {
                                hornStart = soundBank.GetCue("HornStart");
                                hornStart.Play();
                            }
                            startHorn = true;
                            if (Street1Car != null)
                            {
                                FaceAvatars(Street1Car);
                            }
                            if (Street2Car != null)
                            {
                                FaceAvatars(Street2Car);
                            }
                        }
                    }            }
                else
                {
                    // Releasing A plays the end cue and cuts the start and middle cues. If the
                    // horn never started, this only clears the flag.
                    if (startHorn) // take care of movement prior to finish
                    {
                        hornEnd = soundBank.GetCue("HornEnd");
                        hornEnd.Play();
                        hornMid.Stop(AudioStopOptions.Immediate);
                        hornStart.Stop(AudioStopOptions.Immediate);
                    }
                    startHorn = false;
                }

            }

            _lastState = _currentState;
        }

        /// <summary>
        /// Opens the marketplace for this pad when a gamer signed in there may buy content.
        /// Otherwise it opens a one-pane, online-only sign-in prompt. Both calls are skipped while
        /// the Guide is already open.
        /// </summary>
        private void ShowMarketPlace(PlayerIndex player)
        {
            SignedInGamer gamer = Gamer.SignedInGamers[player];
            if (gamer != null && gamer.Privileges.AllowPurchaseContent)
            {
                if (!Guide.IsVisible)
                {
                    Guide.ShowMarketplace(player);
                }
            }
            else
            {
                if (!Guide.IsVisible)
                {
                    Guide.ShowSignIn(1, true);
                }
            }
        }

        /// <summary>
        /// Scales the menu image as if it were made for a 1920-wide 16:9 screen, centres it
        /// horizontally and puts its top at the top of the title-safe area. At 1280x720, menuWidth
        /// is 1280 and a 1920x1080 image becomes 1280x720 at offsetX 0. At 640x480, menuWidth is
        /// 853, so that image is 853 wide at offsetX (640 - 853) / 2 = -106, overhanging both
        /// sides.
        /// </summary>
        private void DrawMenu()
        {
            int width = GraphicsDevice.Viewport.Width;
            int height = GraphicsDevice.Viewport.Height;

            Rectangle safeRect = GraphicsDevice.Viewport.TitleSafeArea;
            
            // stretch to width w/ 16:9 AR
            const float menuAR = 16.0f / 9.0f;
            int menuWidth = (int)(menuAR * height);

            Texture2D whichMenu = Guide.IsTrialMode ? trialMenu : fullMenu;
            if (_showUpsell)
            {
                // While the upsell screen shows, trial mode uses upsellMenu and the full version
                // uses upsellAA.
                whichMenu = Guide.IsTrialMode ? upsellMenu : upsellAA;
            }

            int trueWidth = (whichMenu.Width * menuWidth) / 1920;
            int trueHeight = (whichMenu.Height * menuWidth) / 1920;

            int offsetX = (width - trueWidth) / 2;

            spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Immediate, SaveStateMode.SaveState);
            spriteBatch.Draw(whichMenu, new Rectangle(offsetX,safeRect.Top,trueWidth,trueHeight), Color.White);
            spriteBatch.End();
        }

        /// <summary>
        /// Runs when rain falls below 0.25. Runners slow to walking, about half the walkers
        /// celebrate or clap at even odds, and every queued move switches to walking.
        /// </summary>
        private void RelaxAfterRain()
        {
            foreach (Walker avatar in walkers)
            {
                if (avatar.CurrentAnimation == AnimationID.Running)
                {
                    avatar.CurrentAnimation = AnimationID.Walking;
                }

                if (rand.NextDouble() < 0.5)
                {
                    // do the happy dance
                    if (rand.NextDouble() < 0.5)
                    {
                        avatar.InjectAction(new PlayAnimationAction(avatar, AnimationID.Celebrate));
                    }
                    else
                    {
                        avatar.InjectAction(new PlayAnimationAction(avatar, AnimationID.Clap));
                    }
                }

                foreach (Action da in avatar.ActionQueue)
                {
                    if (da is MoveToAction)
                    {
                        MoveToAction mva = (MoveToAction)da;
                        mva.Running = false;
                    } 
                }
            }
        }

        /// <summary>
        /// Runs when rain rises past 0.25. Each walker that is moving gets a confused or shocked
        /// reaction injected, at even odds.
        /// </summary>
        private void MakeWalkersAwareOfRain()
        {
            foreach (Walker avatar in walkers)
            {
                if (avatar.CurrentAction is MoveToAction)
                {
                    if (rand.NextDouble() < 0.5)
                    {
                        // confusion
                        avatar.InjectAction(new PlayAnimationAction(avatar, AnimationID.Confused));
                    }
                    else
                    {
                        // awareness
                        avatar.InjectAction(new PlayAnimationAction(avatar, AnimationID.Shocked));
                    }
                }
            }
        }

        /// <summary>
        /// Runs when rain rises past 0.75. Walkers switch to running and end any animation in
        /// progress except getting up. Each queue is cut down to its moves, all set to running, so
        /// queued reactions and interaction animations are dropped.
        /// </summary>
        private void MakeWalkersRunFromRain()
        {
            foreach (Walker avatar in walkers)
            {
                if (avatar.CurrentAnimation == AnimationID.Walking)
                {
                    avatar.CurrentAnimation = AnimationID.Running;
                }
                if (avatar.CurrentAction is PlayAnimationAction)
                {
                    PlayAnimationAction pwa = (PlayAnimationAction)avatar.CurrentAction;
                    if (pwa.Animation != AnimationID.Getup)
                    {
                        avatar.EndCurrentAction();
                    }
                }

                // The rebuilt queue keeps the moves in their original order.
                Queue<Action> newActions = new Queue<Action>();

                foreach (Action da in avatar.ActionQueue)
                {
                    if (da is MoveToAction)
                    {
                        MoveToAction mva = (MoveToAction)da;
                        mva.Running = true;
                        newActions.Enqueue(mva);
                    }
                }

                avatar.ActionQueue = newActions;
            }
        }

        /// <summary>
        /// Draws far to near so nearer sprite layers cover farther 3D content. The order is
        /// background, far-sidewalk walkers (Z &gt; -2), layer1, lane 1 car, walkers between Z -2
        /// and -4.5, layer2 with traffic lights, lane 2 car, walkers nearer than -4.5, then
        /// darkening or lightning, rain and finally the menu.
        /// </summary>
        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(Color.CornflowerBlue);

            Rectangle safeRect = GraphicsDevice.Viewport.TitleSafeArea;

            int width = GraphicsDevice.Viewport.Width;
            int height = GraphicsDevice.Viewport.Height;

            // Widens the backdrop by the ratio of its height to the viewport height. At 1920x1080
            // with a 1080-tall image, offsetWidth is 0. At 1280x720 it is 1280 * 1080 / 720 - 1280
            // = 640, so the image is drawn 1920 wide starting at X = -320.
            int offsetWidth = ((width * backGround.Height) / height) - width;

            int offsetX = offsetWidth / 2;

            spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Immediate, SaveStateMode.SaveState);
            spriteBatch.Draw(backGround, new Rectangle(-offsetX,0,width+offsetWidth,height), new Rectangle(0,0,backGround.Width,backGround.Height), Color.White);
            spriteBatch.End();

            // 50-degree vertical field of view with near and far planes at 0.01 and 200.
            projection =
                Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(FieldOfView), GraphicsDevice.Viewport.AspectRatio, 0.01f, 200f);
            view = Matrix.CreateLookAt(new Vector3(0.0f, CameraHeight, CameraDistance), new Vector3(0.0f, TargetHeight, 0.0f), Vector3.Up);

            // In each depth band, shadows are drawn before the avatars so the avatars sit on top
            // of them. Each shadow mesh is placed at its walker's position.
            foreach (Walker avatar in walkers)
            {
                if (avatar.Position.Z > -2.0f)
                {
                    foreach (ModelMesh mesh in _shadowModel.Meshes)
                    {
                        foreach (BasicEffect be in mesh.Effects)
                        {
                            be.EnableDefaultLighting();
                            be.World = Matrix.CreateTranslation(avatar.Position);
                            be.View = view;
                            be.Projection = projection;
                        }
                        mesh.Draw();

                    }
                }
            }

            foreach (Walker avatar in walkers)
            {
                if (avatar.Position.Z > -2.0f)
                {
                    avatar.Draw(GraphicsDevice, view, projection);
                }
            }

            // draw the first layer
            spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Immediate, SaveStateMode.SaveState);
            spriteBatch.Draw(layer1, new Rectangle(-offsetX, 0, width + offsetWidth, height), new Rectangle(0, 0, backGround.Width, backGround.Height), Color.White);
	        spriteBatch.End();
            // The sprite batch restores the saved device state at End, so alpha blending is set
            // explicitly before the 3D car is drawn.
            GraphicsDevice.RenderState.AlphaBlendEnable = true;
            GraphicsDevice.RenderState.SourceBlend = Blend.SourceAlpha;
            GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;

            if (Street1Car != null)
            {
                Street1Car.Draw(GraphicsDevice, view, projection);
            }

            GraphicsDevice.RenderState.AlphaBlendEnable = true;
            GraphicsDevice.RenderState.SourceBlend = Blend.SourceAlpha;
            GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;

            foreach (Walker avatar in walkers)
            {
                // The band around lane 1 (Z = -3.3). These walkers appear in front of layer1 and
                // behind layer2.
                if (avatar.Position.Z <= -2.0f && avatar.Position.Z >= -4.5f)
                {
                   foreach (ModelMesh mesh in _shadowModel.Meshes)
                    {
                        foreach (BasicEffect be in mesh.Effects)
                        {
                            be.EnableDefaultLighting();
                            be.TextureEnabled = true;
                            be.World = Matrix.CreateTranslation(avatar.Position);
                            be.View = view;
                            be.Projection = projection;
                        }
                        mesh.Draw();

                    }
                }
            }
            foreach (Walker avatar in walkers)
            {
                if (avatar.Position.Z <= -2.0f && avatar.Position.Z >= -4.5f)
                {
                    avatar.Draw(GraphicsDevice, view, projection);
                }
            }

            spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Immediate, SaveStateMode.SaveState);
            spriteBatch.Draw(layer2, new Rectangle(-offsetX, 0, width + offsetWidth, height), new Rectangle(0, 0, backGround.Width, backGround.Height), Color.White);
            // The red lights show exactly when CheckForCollisions is holding traffic. The lights
            // texture height is scaled from 1080 to the viewport height.
            if (inCrossWalk && !runOver)
            {
                spriteBatch.Draw(redLights,
                                    new Rectangle(-offsetX, 0, width + offsetWidth, (redLights.Height * height) / 1080),
                                    new Rectangle(0, 0, redLights.Width, redLights.Height), Color.White);
            }
            else
            {
                spriteBatch.Draw(greenLights,
                                 new Rectangle(-offsetX, 0, width + offsetWidth, (greenLights.Height * height) / 1080),
                                 new Rectangle(0, 0, greenLights.Width, greenLights.Height), Color.White);
            }
            spriteBatch.End();

             if (Street2Car != null)
            {
                Street2Car.Draw(GraphicsDevice, view, projection);
            }

            GraphicsDevice.RenderState.AlphaBlendEnable = true;
            GraphicsDevice.RenderState.SourceBlend = Blend.SourceAlpha;
            GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;

            foreach (Walker avatar in walkers)
            {
                // The nearest band, around lane 2 (Z = -6.3) and the camera side. It is drawn
                // after every layer except the overlays.
                if (avatar.Position.Z <= -4.5)
                {
               
                    foreach (ModelMesh mesh in _shadowModel.Meshes)
                    {
                        foreach (BasicEffect be in mesh.Effects)
                        {
                            be.EnableDefaultLighting();
                            be.TextureEnabled = true;
                            be.World = Matrix.CreateTranslation(avatar.Position);
                            be.View = view;
                            be.Projection = projection;
                        }
                        mesh.Draw();

                    }
                }
            }

            foreach (Walker avatar in walkers)
            {
                if (avatar.Position.Z <= -4.5)
                {
                    avatar.Draw(GraphicsDevice, view, projection);
                }
            }
            spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Immediate, SaveStateMode.SaveState);
            {
                Color rainMod;
                // A lightning frame tints the whole screen with 25% white. Otherwise black is laid
                // over at RainAmount / 1.5 alpha, so a rain level of 0.75 gives 0.5.
                if (_showLightning)
                {
                    rainMod = new Color(1, 1, 1, 0.25f);
                }
                else
                {
                    rainMod = new Color(0, 0, 0, RainAmount / 1.5f);
                }

                spriteBatch.Draw(solid, new Rectangle(0, 0, width, height), rainMod);
                
                // Shifts the tiling left and down by the current phase fraction of one tile.
                Vector2 offset = new Vector2(-rainBlender.X * rain.Width, rainBlender.Y * rain.Height);

                // Tiling starts one tile before the screen edge, so the scroll offset never
                // exposes an empty strip.
                for (int y = -rain.Height; y <= height + rain.Width; y += rain.Height)
                {
                    for (int x = -rain.Width; x <= width + rain.Height; x += rain.Width)
                    {
                        // The first layer's alpha is twice the rain level, capped at 1. A level of
                        // 0.25 draws it half transparent, and 0.5 or more draws it fully opaque.
                        spriteBatch.Draw(rain, new Vector2(x,y) + offset, new Color(1, 1, 1, Math.Min(1, RainAmount * 2)));
                    }
                }

                // The second, slower layer is added only in heavy rain, with alpha equal to the
                // rain level.
                if (RainAmount > 0.5f)
                {
                    offset = new Vector2(-rainBlender2.X * rain.Width, rainBlender2.Y * rain.Height);
                    for (int y = -rain.Height; y <= height + rain.Width; y += rain.Height)
                    {
                        for (int x = -rain.Width; x <= width + rain.Height; x += rain.Width)
                        {
                            spriteBatch.Draw(rain, new Vector2(x, y) + offset, new Color(1, 1, 1, Math.Min(1, RainAmount)));
                        }
                    }
                }

                spriteBatch.End();
                // The menu is drawn last, over the rain and darkening.
                if (_showMenu)
                {
                    DrawMenu();
                }

                // Marks that a frame has been drawn, which turns on pause handling in Update.
                _firstFrame = true;
                // base.Draw draws the game components, including the gamer services component.
                base.Draw(gameTime);
            }
        }
    }
}
