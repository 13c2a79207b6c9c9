using System;
using CustomAvatarAnimation;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace AvatarCityScreenSaver.Tests
{
    /// <summary>
    /// The rules of actors and their actions that traffic, walkers, meetings and rain rest on.
    /// </summary>
    public class ActorTests
    {
        static void Update(Actor actor, double seconds)
        {
            actor.Update(new GameTime(TimeSpan.FromSeconds(seconds)));
        }

        [Fact]
        public void Actions_RunInTurn_InjectedOnesFirst_DrivingArrivesWithoutOvershoot_WaitingHoldsStill()
        {
            // A model with no bones, so the car has no wheels to turn.
            Car car = new Car(new Model("Car1", new string[0]), 1);
            WaitForFlagAction last = new WaitForFlagAction(car);
            car.ActionQueue.Enqueue(new DriveToAction(car, new Vector3(-10, 0, 0), 5));
            car.ActionQueue.Enqueue(last);

            Update(car, 1);
            // One second at 5 per second from the origin.
            Assert.Equal(-5, car.Position.X, 3);

            // An injected action runs ahead of the interrupted drive, so the car stays at -5.
            car.InjectAction(new WaitForFlagAction(car));
            Update(car, 1);
            Assert.True(car.IsWaiting);
            Assert.Equal(-5, car.Position.X, 3);

            // the wait ends and the interrupted drive starts again in the same update
            car.StopWaiting();
            Update(car, 0.5);
            // Half a second at 5 per second takes -5 to -7.5.
            Assert.Equal(-7.5, car.Position.X, 3);

            // 2.5 left and a step of 5: it stops on the target
            Update(car, 1);
            Assert.Equal(-10, car.Position.X);
            // The queued wait follows the finished drive.
            Assert.Same(last, car.CurrentAction);

            // an action ended from outside leaves the next to the next update
            car.EndCurrentAction();
            Assert.Null(car.CurrentAction);
        }

        [Fact]
        public void PointTowards_FacesTheTargetOnTheGroundAndForwardVelocityGoesThere()
        {
            Actor actor = new Actor();
            // From the origin the target's height is ignored: (3, 4) on the ground has length 5,
            // so facing is (0.6, 0.8).
            actor.PointTowards(new Vector3(3, 5, 4));
            actor.Velocity = new Vector3(0, 0, -2);
            Update(actor, 1);

            Assert.Equal(0.6f, actor.FacingVector.X, 3);
            Assert.Equal(0.8f, actor.FacingVector.Z, 3);
            Assert.Equal(1.2f, actor.Position.X, 3);
            // A forward speed of 2 for 1 s along (0.6, 0.8) moves 1.2 in X and 1.6 in Z.
            Assert.Equal(1.6f, actor.Position.Z, 3);
        }

        [Fact]
        public void Walker_WalksAndRunsForward_StandsForOtherAnimations_PlaysAnAnimationOnceThrough()
        {
            CustomAvatarAnimationData data = new CustomAvatarAnimationData { Length = TimeSpan.FromSeconds(1.5) };
            Walker walker = new Walker(new AvatarAnimationManager(new[] { data, data, data }));
            walker.MakeRandom();

            walker.CurrentAnimation = AnimationID.Walking;
            Update(walker, 1);
            Assert.Equal(-1.2f, walker.Position.Z, 3);
            walker.CurrentAnimation = AnimationID.Running;
            Update(walker, 1);
            // After walking to -1.2, one second at the running speed of 3 reaches -4.2.
            Assert.Equal(-4.2f, walker.Position.Z, 3);
            walker.CurrentAnimation = AnimationID.Clap;
            Update(walker, 1);
            // Clap stands the walker still.
            Assert.Equal(-4.2f, walker.Position.Z, 3);

            // a fall is the faint from half a second: one second, pushed backwards
            walker.ActionQueue.Enqueue(new PlayAnimationAction(walker, AnimationID.Fall, new Vector3(0, 0, 2)));
            Update(walker, 0.5);
            // Half a second into the one-second fall, it is still playing.
            Assert.Equal(AnimationID.Fall, walker.CurrentAnimation);
            Update(walker, 0.5);
            Assert.Null(walker.CurrentAction);
            // A push of 2 a second for one second takes -4.2 to -2.2.
            Assert.Equal(-2.2f, walker.Position.Z, 3);
        }
    }
}
