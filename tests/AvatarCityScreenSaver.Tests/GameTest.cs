using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Xunit;

// The game and the stand-in host share the console, the working folder and the Guide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AvatarCityScreenSaver.Tests
{
    /// <summary>
    /// Runs Game1 as the program does, player One's pad lines on standard input, what it prints caught.
    /// Each test starts in the trial, signed out, with the game's odds as shipped and its dice seeded.
    /// </summary>
    public abstract class GameTest
    {
        /// <summary>
        /// xUnit builds a new instance of the test class for each test, so every test gets its own
        /// Game1.
        /// </summary>
        protected readonly Game1 Game = new Game1();
        readonly StringWriter output = new StringWriter();

        protected GameTest()
        {
            // These are static and outlive a test, so each test resets them. Tests change the
            // odds, and with parallel runs off they would carry into the next test.
            Guide.SimulateTrialMode = true;
            Gamer.SignedInGamers[PlayerIndex.One] = null;
            Game1.OddsOfCrosser = 0.20f;
            Game1.OddsOfRunner = 0.10f;
            // The seeded dice make a run repeat exactly, so a test may count on one outcome of
            // chance.
            Set("rand", new Random(7));
        }

        protected string Printed
        {
            get { return output.ToString(); }
        }

        /// <summary>The pictures printed, one a pad line.</summary>
        protected string[] Pictures
        {
            // Skip(1) drops what is printed before the first frame marker. Pictures[i] is then the
            // picture after the i-th pad line.
            get { return Printed.Split("--- frame").Skip(1).ToArray(); }
        }

        protected string Play(params string[] lines)
        {
            return Play(lines, Game.Run);
        }

        /// <summary>Lines may come from an iterator, which can look at the game between them.</summary>
        protected string Play(IEnumerable<string> lines, System.Action run)
        {
            // Both are put back in the finally block. A failing assertion inside an iterator
            // throws out of run(), and it must not leave later tests on the redirected console.
            TextReader stdin = Console.In;
            TextWriter stdout = Console.Out;
            Console.SetIn(new LineReader(lines.GetEnumerator()));
            Console.SetOut(output);
            try
            {
                run();
            }
            finally
            {
                Console.SetIn(stdin);
                Console.SetOut(stdout);
            }
            // The output writer is never cleared, so this holds all that this test has printed so
            // far, not just this call.
            return Printed;
        }

        protected T Get<T>(string field)
        {
            return (T)typeof(Game1).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Game);
        }

        protected void Set(string field, object value)
        {
            typeof(Game1).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(Game, value);
        }

        protected Car CarOnScreen
        {
            get { return Get<Car>("Street1Car") ?? Get<Car>("Street2Car"); }
        }

        /// <summary>Takes a walker from the game's pool and sets it in the street as SpawnWalker does.</summary>
        protected Walker AddWalker(Vector3 position, Func<Walker, Action> action, int count = 1)
        {
            // Dequeue throws once the pool is empty. The pool size caps how many walkers a test
            // can add.
            Walker walker = Get<Queue<Walker>>("walkerQueue").Dequeue();
            walker.MakeRandom();
            walker.Position = position;
            for (int i = 0; i < count; i++)
            {
                // The factory is called once for each action, so every queued action is its own
                // instance.
                walker.ActionQueue.Enqueue(action(walker));
            }
            Get<List<Walker>>("walkers").Add(walker);
            return walker;
        }

        class LineReader : TextReader
        {
            IEnumerator<string> _lines;

            public LineReader(IEnumerator<string> lines)
            {
                _lines = lines;
            }

            public override string ReadLine()
            {
                // MoveNext runs the test's iterator up to its next yield, inside the game's read.
                // Returning null after the last line tells the game that input has ended.
                return _lines.MoveNext() ? _lines.Current : null;
            }
        }
    }
}
