/*
 * Sets the walker's animation and velocity when started, then counts the walker's animation length
 * down by each update's elapsed time and reports done once it reaches zero. EndAction changes
 * nothing, so the walker keeps this velocity until the next action sets its own.
 */
using System;
using Microsoft.Xna.Framework;

namespace AvatarCityScreenSaver
{
    /// <summary>
    /// Plays an animation once through, the walker moving at the given velocity meanwhile.
    /// </summary>
    public class PlayAnimationAction : WalkerAction
    {
        AnimationID _animation;
        Vector3 _velocity;
        TimeSpan _timeLeft;

        public PlayAnimationAction(Walker w, AnimationID animation)
            : this(w, animation, Vector3.Zero)
        {
        }

        public PlayAnimationAction(Walker w, AnimationID animation, Vector3 velocity)
            : base(w)
        {
            _animation = animation;
            _velocity = velocity;
        }

        public AnimationID Animation
        {
            get { return _animation; }
        }

        public override void StartAction()
        {
            Walker.CurrentAnimation = _animation;
            Walker.Velocity = _velocity;
            _timeLeft = Walker.AnimationLength;
        }

        public override bool DoAction(TimeSpan elapsed)
        {
            // The overshoot is not carried into the next action: a 0.5 s animation with 0.2 s
            // updates leaves 0.3, then 0.1, then -0.1 s, so it is done on the third update, 0.1 s
            // late.
            _timeLeft -= elapsed;
            return _timeLeft <= TimeSpan.Zero;
        }

        public override void EndAction()
        {
        }
    }
}
