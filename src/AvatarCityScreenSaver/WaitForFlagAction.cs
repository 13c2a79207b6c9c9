/*
 * Stops the actor on start and then reports done on the first update after other code sets the
 * public Done flag. This class never clears Done, so an instance whose flag is already set ends on
 * its first update.
 */
using System;
using Microsoft.Xna.Framework;

namespace AvatarCityScreenSaver
{
    /// <summary>
    /// Holds the actor still until Done is set.
    /// </summary>
    public class WaitForFlagAction : Action
    {
        public bool Done;

        public WaitForFlagAction(Actor actor)
            : base(actor)
        {
        }

        public override void StartAction()
        {
            Actor.Velocity = Vector3.Zero;
        }

        public override bool DoAction(TimeSpan elapsed)
        {
            return Done;
        }

        public override void EndAction()
        {
        }
    }
}
