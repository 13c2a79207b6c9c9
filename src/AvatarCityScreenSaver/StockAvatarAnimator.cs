/*
 * Wraps one of the console's preset avatar animations so that a walker can play it like any other
 * animator. Length, bones and expression come straight from the preset, Update moves it on in a
 * loop, and Restart rewinds it.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;

namespace AvatarCityScreenSaver
{
    /// <summary>
    /// Plays one of the avatar animations that come with the console.
    /// </summary>
    public class StockAvatarAnimator : AvatarAnimator
    {
        /// <summary>
        /// Each animator makes its own preset animation, so it keeps a play position of its own.
        /// </summary>
        AvatarAnimation _animation;

        public StockAvatarAnimator(AvatarAnimationPreset preset)
        {
            _animation = new AvatarAnimation(preset);
        }

        public override TimeSpan Length
        {
            get { return _animation.Length; }
        }

        public override IList<Matrix> BoneTransforms
        {
            get { return _animation.BoneTransforms; }
        }

        public override AvatarExpression Expression
        {
            get { return _animation.Expression; }
        }

        public override void Update(TimeSpan elapsed)
        {
            // The true argument makes the preset loop, so a position past its end wraps back to
            // the start.
            _animation.Update(elapsed, true);
        }

        public override void Restart()
        {
            _animation.CurrentPosition = TimeSpan.Zero;
        }
    }
}
