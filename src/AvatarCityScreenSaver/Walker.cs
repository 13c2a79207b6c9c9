using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;

namespace AvatarCityScreenSaver
{
    /// <summary>
    /// A random avatar that walks the street, playing animations from the animation manager's pools.
    /// </summary>
    public class Walker : Actor
    {
        const float WalkingSpeed = 1.2f;
        const float RunningSpeed = 3f;

        AvatarAnimationManager _animationManager;
        AvatarRenderer _renderer;
        bool _male;
        AnimationID _currentAnimation;
        AvatarAnimator _animator;

        /// <summary>
        /// Holds no avatar or animation yet; MakeRandom must run before Update, Draw or
        /// AnimationLength.
        /// </summary>
        public Walker(AvatarAnimationManager animationManager)
        {
            _animationManager = animationManager;
        }

        /// <summary>
        /// Gives the walker a new random avatar, standing still with nothing to do.
        /// </summary>
        public void MakeRandom()
        {
            // Stand is shared by both body types, so it is kept across the change of avatar.
            CurrentAnimation = AnimationID.Stand;

            AvatarDescription description = AvatarDescription.CreateRandom();
            // _male changes only after the old animator has gone back to the pool under the old
            // body type. The Stand just fetched can serve either body because its pool is shared.
            _male = description.BodyType == AvatarBodyType.Male;
            if (_renderer != null)
            {
                // Frees the previous avatar's renderer; on the first call there is none.
                _renderer.Dispose();
            }
            _renderer = new AvatarRenderer(description);
            ResetActions();
        }

        /// <summary>
        /// The animation played; walking and running move the walker forward, any other stands it still.
        /// </summary>
        public AnimationID CurrentAnimation
        {
            get { return _currentAnimation; }
            set
            {
                if (_animator != null)
                {
                    // Returned under the animation and body type it was fetched with, before
                    // _currentAnimation changes.
                    _animationManager.RecycleAnimation(_currentAnimation, _male, _animator);
                }
                _currentAnimation = value;
                _animator = _animationManager.GetAnimation(value, _male);
                // A pooled animator may be partway through play, so it starts again.
                _animator.Restart();

                float speed = 0;
                if (value == AnimationID.Walking)
                {
                    speed = WalkingSpeed;
                }
                else if (value == AnimationID.Running)
                {
                    speed = RunningSpeed;
                }
                // Negative Z is forward: one second of walking moves Z by -1.2.
                Velocity = new Vector3(0, 0, -speed);
            }
        }

        public TimeSpan AnimationLength
        {
            get { return _animator.Length; }
        }

        protected override void OnUpdate(GameTime gameTime)
        {
            _animator.Update(gameTime.ElapsedGameTime);
            base.OnUpdate(gameTime);
        }

        public override void Draw(GraphicsDevice graphicsDevice, Matrix view, Matrix projection)
        {
            _renderer.World = LocalToParent;
            _renderer.View = view;
            _renderer.Projection = projection;
            _renderer.Draw(_animator.BoneTransforms, _animator.Expression);
        }
    }
}
