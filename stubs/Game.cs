// Stand-in for the XNA Framework's game loop on an Xbox 360. Player One's pad is read from standard input,
// a line at a time: "FRAMES [A] [B] [Y] [Back] [Start] [RT=0..1]" holds those for FRAMES frames of 1/60 s;
// after each line the last frame drawn is printed. Not the XNA Framework; see README.
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Microsoft.Xna.Framework
{
    public enum PlayerIndex { One, Two, Three, Four }

    public class GameTime
    {
        public GameTime(TimeSpan elapsedGameTime)
        {
            ElapsedGameTime = elapsedGameTime;
        }

        public TimeSpan ElapsedGameTime { get; private set; }
    }

    public class GameComponent
    {
        public GameComponent(Game game) { }
    }

    public class GraphicsDeviceManager
    {
        public GraphicsDeviceManager(Game game)
        {
            game.graphicsDeviceManager = this;
        }

        public int PreferredBackBufferWidth { get; set; } = 800;
        public int PreferredBackBufferHeight { get; set; } = 600;
        public bool PreferMultiSampling { get; set; }
    }

    public class Game
    {
        internal static readonly TimeSpan FrameTime = TimeSpan.FromTicks(TimeSpan.TicksPerSecond / 60);

        internal GraphicsDeviceManager graphicsDeviceManager;
        bool exiting;

        public List<GameComponent> Components { get; } = new List<GameComponent>();
        public ContentManager Content { get; } = new ContentManager();
        public GraphicsDevice GraphicsDevice { get; private set; }

        /// <summary>The game is inactive while the Guide shows.</summary>
        public bool IsActive { get { return !Guide.IsVisible; } }

        public void Exit()
        {
            exiting = true;
        }

        protected virtual void Initialize()
        {
            LoadContent();
        }

        protected virtual void LoadContent() { }
        protected virtual void UnloadContent() { }
        protected virtual void Update(GameTime gameTime) { }
        protected virtual void Draw(GameTime gameTime) { }

        public void Run()
        {
            // The title's folder is where its content is.
            Directory.SetCurrentDirectory(AppContext.BaseDirectory);
            Host.Frame = 0;
            GraphicsDevice = new GraphicsDevice(graphicsDeviceManager.PreferredBackBufferWidth, graphicsDeviceManager.PreferredBackBufferHeight);
            Initialize();

            string line;
            while (!exiting && (line = Console.ReadLine()) != null)
            {
                int frames;
                GamePadState pad;
                if (!GamePad.TryRead(line, out frames, out pad))
                {
                    Console.WriteLine("pad: cannot read \"" + line + "\"; expected FRAMES [A] [B] [Y] [Back] [Start] [RT=0..1]");
                    continue;
                }
                // The line is what the player does in the Guide, if it shows: then it closes.
                Guide.Close();
                for (int i = 0; i < frames && !exiting; i++)
                {
                    Tick(pad);
                }
                // The game runs on, inactive, while the Guide waits for the next line.
                if (Guide.IsVisible && !exiting)
                {
                    Tick(new GamePadState());
                }
                Host.PrintScreen();
            }
            Console.WriteLine(exiting ? "game exits" : "end of input");
            UnloadContent();
        }

        void Tick(GamePadState pad)
        {
            GamePad.PlayerOne = pad;
            Host.Frame++;
            GameTime time = new GameTime(FrameTime);
            Update(time);
            Draw(time);
        }
    }
}
