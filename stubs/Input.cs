// Stand-in for the Xbox 360 gamepads: player One's pad is what standard input says (see Game.Run), the other pads
// are idle; vibration is printed. Only the members that the game calls. Not the XNA Framework; see README.
using System;
using System.Globalization;

namespace Microsoft.Xna.Framework.Input
{
    public enum ButtonState { Released, Pressed }

    public struct GamePadButtons
    {
        public ButtonState A { get; internal set; }
        public ButtonState B { get; internal set; }
        public ButtonState Y { get; internal set; }
        public ButtonState Back { get; internal set; }
        public ButtonState Start { get; internal set; }
    }

    public struct GamePadTriggers
    {
        public float Right { get; internal set; }
    }

    public struct GamePadState
    {
        public GamePadButtons Buttons { get; internal set; }
        public GamePadTriggers Triggers { get; internal set; }
    }

    public static class GamePad
    {
        internal static GamePadState PlayerOne;

        public static GamePadState GetState(PlayerIndex playerIndex)
        {
            return playerIndex == PlayerIndex.One ? PlayerOne : new GamePadState();
        }

        /// <summary>
        /// This always returns true here, as if every pad were connected, while XNA returns false
        /// when the pad cannot take the request.
        /// </summary>
        public static bool SetVibration(PlayerIndex playerIndex, float leftMotor, float rightMotor)
        {
            Host.Say("pad " + playerIndex + " vibrates left " + Host.Text(leftMotor) + " right " + Host.Text(rightMotor));
            return true;
        }

        /// <summary>Reads a line "FRAMES [A] [B] [Y] [Back] [Start] [RT=0..1]".</summary>
        internal static bool TryRead(string line, out int frames, out GamePadState state)
        {
            state = new GamePadState();
            GamePadButtons buttons = new GamePadButtons();
            GamePadTriggers triggers = new GamePadTriggers();
            string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0 || !int.TryParse(words[0], out frames))
            {
                frames = 0;
                return false;
            }
            for (int i = 1; i < words.Length; i++)
            {
                float right;
                switch (words[i])
                {
                    case "A": buttons.A = ButtonState.Pressed; break;
                    case "B": buttons.B = ButtonState.Pressed; break;
                    case "Y": buttons.Y = ButtonState.Pressed; break;
                    case "Back": buttons.Back = ButtonState.Pressed; break;
                    case "Start": buttons.Start = ButtonState.Pressed; break;
                    default:
                        if (!words[i].StartsWith("RT=") || !float.TryParse(words[i].Substring(3), NumberStyles.Float, CultureInfo.InvariantCulture, out right))
                        {
                            return false;
                        }
                        triggers.Right = Math.Clamp(right, 0, 1);
                        break;
                }
            }
            state.Buttons = buttons;
            state.Triggers = triggers;
            return true;
        }
    }
}
