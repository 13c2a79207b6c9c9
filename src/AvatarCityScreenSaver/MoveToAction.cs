/*
 * Turns a walker toward a fixed end point under a walking or running animation until it is within
 * 0.1 units of that point. StartAction picks the animation and aims once, then each DoAction call
 * re-aims and reports whether the point is reached.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using CustomAvatarAnimation;
namespace AvatarCityScreenSaver
{
    public class MoveToAction : WalkerAction
    {
        Vector3 EndPoint;


        Boolean _running;
        /// <summary>
        /// Read only in StartAction, so changing it after the action starts does not switch the
        /// animation here.
        /// </summary>
        public Boolean Running
        {
            get
            {
                return _running;
            }

            set
            {
                _running = value;
            }

        }

        public MoveToAction(Walker w,Vector3 endPoint,Boolean running):base(w)
        {
            _running = running;
            EndPoint = endPoint;
        }

        public override void StartAction()
        {
            if (_running)
            {
                Walker.CurrentAnimation = AnimationID.Running;
            }
            else
            {
                Walker.CurrentAnimation = AnimationID.Walking;
            }

            SetRotation();
        }

        Boolean SetRotation()
        {
            // Returns true, meaning done, once the distance falls below 0.1, and skips re-aiming
            // at that point.
            if ((EndPoint - Walker.Position).Length() < 0.1f)
            {
                return true;
            }
            Actor.PointTowards(EndPoint);
            return false;

        }

        public override bool DoAction(TimeSpan time)
        {
            return SetRotation();
        }

        public override void EndAction()
        {
        }
    }
}
