using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using CustomAvatarAnimation;

namespace AvatarCityScreenSaver
{
    /// <summary>
    /// Plays the keyframes of a custom animation loaded from content.
    /// </summary>
    public class CustomAvatarAnimator : AvatarAnimator
    {
        CustomAvatarAnimationData _data;
        TimeSpan _start;
        bool _backwards;
        TimeSpan _position;
        /// <summary>
        /// One transform per avatar bone; a keyframe's Bone indexes this array, so it must lie in 0
        /// to BoneCount - 1.
        /// </summary>
        Matrix[] _bones = new Matrix[AvatarRenderer.BoneCount];

        public CustomAvatarAnimator(CustomAvatarAnimationData data)
            : this(data, TimeSpan.Zero, false)
        {
        }

        /// <param name="start">Where play starts, counted from the end it starts at.</param>
        /// <param name="backwards">Plays from the end to the beginning.</param>
        public CustomAvatarAnimator(CustomAvatarAnimationData data, TimeSpan start, bool backwards)
        {
            _data = data;
            _start = start;
            _backwards = backwards;
            Restart();
        }

        /// <summary>
        /// What is left to play after the start.
        /// </summary>
        public override TimeSpan Length
        {
            // For example, 2 s of data started at 0.5 s leaves 1.5 s.
            get { return _data.Length - _start; }
        }

        public override IList<Matrix> BoneTransforms
        {
            get { return _bones; }
        }

        public override AvatarExpression Expression
        {
            // Custom animations always give the neutral face.
            get { return new AvatarExpression(); }
        }

        public override void Update(TimeSpan elapsed)
        {
            _position += elapsed;
            // With a Length of zero or less play is never wrapped.
            if (Length > TimeSpan.Zero)
            {
                // For example, with Length 2 s a position of 2.25 s wraps to 0.25 s.
                _position = TimeSpan.FromTicks(_position.Ticks % Length.Ticks);
            }
            UpdateBones();
        }

        public override void Restart()
        {
            _position = TimeSpan.Zero;
            UpdateBones();
        }

        /// <summary>
        /// Every bone takes the transform of its latest keyframe at or before the time played; a bone with none keeps the identity.
        /// </summary>
        void UpdateBones()
        {
            // Backwards play counts down from the end: Length 2 s, start 0 and position 1.25 s
            // give time 0.75 s.
            TimeSpan time = _backwards ? _data.Length - _start - _position : _start + _position;

            for (int i = 0; i < _bones.Length; i++)
            {
                // Cleared on every call, so a bone not yet keyed at this time goes back to
                // identity instead of keeping an earlier pose.
                _bones[i] = Matrix.Identity;
            }
            // the keyframes are in time order
            foreach (Keyframe keyframe in _data.Keyframes)
            {
                // This early exit depends on time order; a keyframe after a later one would never
                // be reached.
                if (keyframe.Time > time)
                {
                    break;
                }
                _bones[keyframe.Bone] = keyframe.Transform;
            }
        }
    }
}
