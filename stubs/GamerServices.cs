// Stand-in for XNA's GamerServices on an Xbox 360: the Guide (sign-in and marketplace), signed-in gamers, the trial
// mode and the avatars. The store answers unpaid: the title runs as a trial, and only a test's own call may switch it
// to the full version. Avatars are random descriptions whose renderer prints where it draws. Only the members that the
// game calls. Not the XNA Framework; see README.
using System;
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.GamerServices
{
    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game) : base(game) { }
    }

    public static class Guide
    {
        /// <summary>True: the title is not bought. Only tests set it (as XNA's own SimulateTrialMode).</summary>
        internal static bool SimulateTrialMode = true;

        public static bool IsTrialMode { get { return SimulateTrialMode; } }

        public static bool IsVisible { get; private set; }

        /// <summary>Player One signs in with a local profile, which may purchase.</summary>
        public static void ShowSignIn(int paneCount, bool onlineOnly)
        {
            IsVisible = true;
            Host.Say("Guide shows sign-in; player One signs in");
            // Signs in at once and ignores both arguments; XNA's Guide returns before the user
            // acts.
            Gamer.SignedInGamers[PlayerIndex.One] = new SignedInGamer();
        }

        /// <summary>The marketplace never completes a purchase here.</summary>
        public static void ShowMarketplace(PlayerIndex player)
        {
            IsVisible = true;
            Host.Say("Guide shows the marketplace to player " + player + "; nothing is bought");
        }

        internal static void Close()
        {
            if (IsVisible)
            {
                IsVisible = false;
                Host.Say("Guide closes");
            }
        }
    }

    public class GamerPrivileges
    {
        /// <summary>
        /// Always true here; in XNA it depends on the signed-in profile.
        /// </summary>
        public bool AllowPurchaseContent { get { return true; } }
    }

    public class Gamer
    {
        public static SignedInGamerCollection SignedInGamers { get; } = new SignedInGamerCollection();
    }

    public class SignedInGamer : Gamer
    {
        public GamerPrivileges Privileges { get; } = new GamerPrivileges();
    }

    public class SignedInGamerCollection
    {
        SignedInGamer[] _gamers = new SignedInGamer[4];

        /// <summary>The gamer signed in on that pad, or null.</summary>
        public SignedInGamer this[PlayerIndex index]
        {
            get { return _gamers[(int)index]; }
            internal set { _gamers[(int)index] = value; }
        }
    }

    public enum AvatarBodyType { Female, Male }

    public class AvatarDescription
    {
        static readonly Random random = new Random();

        public AvatarBodyType BodyType { get; private set; }

        public static AvatarDescription CreateRandom()
        {
            // Only the body type is random here; XNA's random avatar varies its whole look.
            return new AvatarDescription { BodyType = random.Next(2) == 0 ? AvatarBodyType.Female : AvatarBodyType.Male };
        }
    }

    /// <summary>A face; the stand-in has only the neutral one.</summary>
    public struct AvatarExpression { }

    public enum AvatarAnimationPreset
    {
        Stand0, Clap, Wave, Celebrate,
        MaleIdleStretch, MaleIdleLookAround, MaleIdleShiftWeight, MaleIdleCheckHand,
        MaleAngry, MaleConfused, MaleLaugh, MaleCry, MaleSurprised, MaleYawn,
        FemaleIdleCheckNails, FemaleIdleLookAround, FemaleIdleShiftWeight, FemaleIdleFixShoe,
        FemaleAngry, FemaleConfused, FemaleLaugh, FemaleCry, FemaleShocked, FemaleYawn,
    }

    /// <summary>A preset animation: two seconds long, blank bones and a neutral expression.</summary>
    public class AvatarAnimation
    {
        public AvatarAnimation(AvatarAnimationPreset preset) { }

        public TimeSpan Length { get { return TimeSpan.FromSeconds(2); } }
        public TimeSpan CurrentPosition { get; set; }
        public IList<Matrix> BoneTransforms { get; } = Array.AsReadOnly(Array.ConvertAll(new int[AvatarRenderer.BoneCount], bone => Matrix.Identity));
        public AvatarExpression Expression { get { return new AvatarExpression(); } }

        public void Update(TimeSpan elapsedAnimationTime, bool loop)
        {
            TimeSpan position = CurrentPosition + elapsedAnimationTime;
            CurrentPosition = loop ? TimeSpan.FromTicks(position.Ticks % Length.Ticks) : (position < Length ? position : Length);
        }
    }

    public class AvatarRenderer : IDisposable
    {
        public const int BoneCount = 71;

        /// <summary>Renderers made and not yet disposed: what holds graphics resources on the console.</summary>
        internal static int Live;

        AvatarBodyType _bodyType;
        bool _disposed;

        public AvatarRenderer(AvatarDescription description)
        {
            _bodyType = description.BodyType;
            Live++;
        }

        public void Dispose()
        {
            if (!_disposed)
            {
                _disposed = true;
                Live--;
            }
        }

        public Matrix World { get; set; }
        public Matrix View { get; set; }
        public Matrix Projection { get; set; }

        public void Draw(IList<Matrix> bones, AvatarExpression expression)
        {
            Host.Show(null, "avatar " + _bodyType + " at " + Host.Text(World.Translation) + " facing " + Host.Text(World.Forward));
        }
    }
}
