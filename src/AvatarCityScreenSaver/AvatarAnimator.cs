using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;

namespace AvatarCityScreenSaver
{
    /// <summary>
    /// An animation a walker plays: it loops as it is updated and gives the bones and the expression
    /// that the avatar renderer draws with.
    /// </summary>
    public abstract class AvatarAnimator
    {
        /// <summary>
        /// How long one pass plays; both animators shown loop back to the start once play passes
        /// it.
        /// </summary>
        public abstract TimeSpan Length { get; }

        public abstract IList<Matrix> BoneTransforms { get; }

        public abstract AvatarExpression Expression { get; }

        /// <summary>
        /// Moves play on by elapsed, wrapping at Length so the animation loops.
        /// </summary>
        public abstract void Update(TimeSpan elapsed);

        /// <summary>
        /// Starts again from the beginning.
        /// </summary>
        public abstract void Restart();
    }
}
