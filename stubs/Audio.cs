// Stand-in for XACT audio on an Xbox 360: nothing is heard; a cue's play and stop and a category's pause and resume
// are printed when they happen. The sound bank placeholder is a text file: a line a cue, its name and its length in
// seconds, or "loop" for one that plays until stopped. Only the members that the game calls. Not the XNA Framework; see README.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace Microsoft.Xna.Framework.Audio
{
    public enum AudioStopOptions { AsAuthored, Immediate }

    public class AudioEngine
    {
        internal readonly List<Cue> Playing = new List<Cue>();
        internal bool Paused;

        public AudioEngine(string settingsFile)
        {
            OpenTitleFile(settingsFile);
        }

        /// <summary>Opens a file of the title as the game names it, with Windows' backslashes.</summary>
        internal static string OpenTitleFile(string path)
        {
            return File.ReadAllText(path.Replace('\\', Path.DirectorySeparatorChar));
        }

        /// <summary>The game updates the engine once a frame: playing cues go on by a frame's time, unless paused.</summary>
        public void Update()
        {
            if (Paused)
            {
                return;
            }
            foreach (Cue cue in Playing.ToArray())
            {
                cue.Advance(Game.FrameTime);
            }
        }

        public AudioCategory GetCategory(string name)
        {
            return new AudioCategory(this, name);
        }
    }

    /// <summary>Every cue is in the one category the game asks for.</summary>
    public struct AudioCategory
    {
        AudioEngine _engine;
        string _name;

        internal AudioCategory(AudioEngine engine, string name)
        {
            _engine = engine;
            _name = name;
        }

        public void Pause()
        {
            _engine.Paused = true;
            Host.Say("sound category " + _name + " pauses");
        }

        public void Resume()
        {
            _engine.Paused = false;
            Host.Say("sound category " + _name + " resumes");
        }
    }

    public class WaveBank
    {
        public WaveBank(AudioEngine engine, string waveBankFile)
        {
            AudioEngine.OpenTitleFile(waveBankFile);
        }

        /// <summary>The waves are ready once the bank is loaded.</summary>
        public bool IsPrepared { get { return true; } }
    }

    public class SoundBank
    {
        AudioEngine _engine;
        Dictionary<string, TimeSpan> _lengths = new Dictionary<string, TimeSpan>();

        public SoundBank(AudioEngine engine, string soundBankFile)
        {
            _engine = engine;
            foreach (string line in AudioEngine.OpenTitleFile(soundBankFile).Split('\n'))
            {
                string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 2)
                {
                    _lengths[words[0]] = words[1] == "loop" ? TimeSpan.MaxValue : TimeSpan.FromSeconds(double.Parse(words[1], CultureInfo.InvariantCulture));
                }
            }
        }

        public Cue GetCue(string name)
        {
            TimeSpan length;
            if (!_lengths.TryGetValue(name, out length))
            {
                throw new InvalidOperationException("the sound bank has no cue " + name);
            }
            return new Cue(_engine, name, length);
        }

        public void PlayCue(string name)
        {
            GetCue(name).Play();
        }
    }

    public class Cue
    {
        AudioEngine _engine;
        string _name;
        TimeSpan _left;

        internal Cue(AudioEngine engine, string name, TimeSpan length)
        {
            _engine = engine;
            _name = name;
            _left = length;
        }

        public bool IsPlaying { get { return _engine.Playing.Contains(this); } }

        public void Play()
        {
            Host.Say("cue " + _name + " plays");
            _engine.Playing.Add(this);
        }

        public void Stop(AudioStopOptions options)
        {
            if (_engine.Playing.Remove(this))
            {
                Host.Say("cue " + _name + " stops");
            }
        }

        internal void Advance(TimeSpan elapsed)
        {
            if (_left == TimeSpan.MaxValue)
            {
                return;
            }
            _left -= elapsed;
            if (_left <= TimeSpan.Zero)
            {
                _engine.Playing.Remove(this);
            }
        }
    }
}
