using System;
using Microsoft.Xna.Framework;

namespace AvatarCityScreenSaver
{
    /// <summary>
    /// Drives a car forward to a target at a speed, stopping there and never past it.
    /// </summary>
    public class DriveToAction : Action
    {
        Vector3 _target;
        float _speed;

        public DriveToAction(Car car, Vector3 target, float speed)
            : base(car)
        {
            _target = target;
            _speed = speed;
        }

        public override void StartAction()
        {
            Actor.PointTowards(_target);
            Actor.Velocity = new Vector3(0, 0, -_speed);
        }

        public override bool DoAction(TimeSpan elapsed)
        {
            // arrives in this update when the rest of the way is no more than its step
            if (Vector3.Distance(Actor.Position, _target) <= _speed * (float)elapsed.TotalSeconds)
            {
                Actor.Position = _target;
                Actor.Velocity = Vector3.Zero;
                return true;
            }
            return false;
        }

        public override void EndAction()
        {
        }
    }
}
