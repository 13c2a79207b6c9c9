/*
 * Tests for the animation pools and for custom animation playback. The first test checks that
 * AvatarAnimationManager hands recycled animators back, in some cases whatever its boolean
 * argument is and in others only for the same value. The second test checks that each bone of a
 * CustomAvatarAnimator takes its latest keyframe at or before the current time, after a start
 * offset or while playing backwards.
 */
using System;
using CustomAvatarAnimation;
using Microsoft.Xna.Framework;
using Xunit;

namespace AvatarCityScreenSaver.Tests
{
    /// <summary>
    /// The rules of the animation pools and of custom animation play.
    /// </summary>
    public class AnimationTests
    {
        [Fact]
        public void Manager_SharesSomePoolsByBodyType_HandsRecycledAnimatorsOut_MakesNewOnesWhenEmpty()
        {
            CustomAvatarAnimationData data = new CustomAvatarAnimationData { Length = TimeSpan.FromSeconds(1) };
            // Every custom entry gets the same one-second data, so only the pooling is under test
            // here.
            AvatarAnimationManager manager = new AvatarAnimationManager(new[] { data, data, data });

            AvatarAnimator stand = manager.GetAnimation(AnimationID.Stand, true);
            // With the pool empty, the manager makes a new animator.
            Assert.NotSame(stand, manager.GetAnimation(AnimationID.Stand, false));
            manager.RecycleAnimation(AnimationID.Stand, true, stand);
            // Stand uses one pool for both values of the flag, so an animator recycled under true
            // comes back for a request with false.
            Assert.Same(stand, manager.GetAnimation(AnimationID.Stand, false));

            AvatarAnimator angry = manager.GetAnimation(AnimationID.Angry, true);
            manager.RecycleAnimation(AnimationID.Angry, true, angry);
            // Angry keeps a separate pool for each value of the flag, so the recycled animator
            // comes back only for true.
            Assert.NotSame(angry, manager.GetAnimation(AnimationID.Angry, false));
            Assert.Same(angry, manager.GetAnimation(AnimationID.Angry, true));
        }

        [Fact]
        public void CustomAnimator_BonesTakeTheirLatestKeyframe_FromTheStartOffset_OrBackwards()
        {
            Matrix a = Matrix.CreateTranslation(new Vector3(1, 0, 0));
            Matrix b = Matrix.CreateTranslation(new Vector3(2, 0, 0));
            Matrix c = Matrix.CreateTranslation(new Vector3(3, 0, 0));
            CustomAvatarAnimationData data = new CustomAvatarAnimationData { Length = TimeSpan.FromSeconds(2) };
            data.Keyframes.Add(new Keyframe { Bone = 1, Time = TimeSpan.Zero, Transform = a });
            data.Keyframes.Add(new Keyframe { Bone = 1, Time = TimeSpan.FromSeconds(0.5), Transform = b });
            data.Keyframes.Add(new Keyframe { Bone = 2, Time = TimeSpan.FromSeconds(1), Transform = c });

            CustomAvatarAnimator forward = new CustomAvatarAnimator(data);
            // At 0.25 seconds, bone 1's latest keyframe is the one at 0, which is a. Bone 2's
            // first keyframe, at 1, is not reached yet, so bone 2 stays at the identity.
            forward.Update(TimeSpan.FromSeconds(0.25));
            Assert.Equal(a, forward.BoneTransforms[1]);
            Assert.Equal(Matrix.Identity, forward.BoneTransforms[2]);
            // The time reaches 2.25, which wraps by the two-second length to 0.25, so bone 1 is at
            // a again.
            forward.Update(TimeSpan.FromSeconds(2));
            Assert.Equal(a, forward.BoneTransforms[1]);
            // At 0.75, bone 1's keyframe at 0.5 is the latest, so it takes b.
            forward.Update(TimeSpan.FromSeconds(0.5));
            Assert.Equal(b, forward.BoneTransforms[1]);

            // The 0.5 offset shortens the length to 2 - 0.5 = 1.5 and starts playback at 0.5, so b
            // applies at once.
            CustomAvatarAnimator fromHalf = new CustomAvatarAnimator(data, TimeSpan.FromSeconds(0.5), false);
            Assert.Equal(TimeSpan.FromSeconds(1.5), fromHalf.Length);
            Assert.Equal(b, fromHalf.BoneTransforms[1]);

            // Playing backwards starts at the end, time 2, where bone 2's keyframe at 1 is the
            // latest.
            CustomAvatarAnimator backwards = new CustomAvatarAnimator(data, TimeSpan.Zero, true);
            Assert.Equal(c, backwards.BoneTransforms[2]);
            // The time is 2 - 1.25 = 0.75, so bone 1 gets b. Bone 2 has no keyframe at or before
            // that time and falls back to the identity.
            backwards.Update(TimeSpan.FromSeconds(1.25));
            Assert.Equal(b, backwards.BoneTransforms[1]);
            Assert.Equal(Matrix.Identity, backwards.BoneTransforms[2]);
            // The time is 0.75 - 0.5 = 0.25, so only bone 1's keyframe at 0 remains.
            backwards.Update(TimeSpan.FromSeconds(0.5));
            Assert.Equal(a, backwards.BoneTransforms[1]);
        }
    }
}
