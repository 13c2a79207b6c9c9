// Stand-in for the content type of the custom avatar animation sample (not served as a package): just what the
// game's CustomAvatarAnimator reads, a length and keyframes in time order, read from the XML content files.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace CustomAvatarAnimation
{
    public class CustomAvatarAnimationData
    {
        public TimeSpan Length;
        public List<Keyframe> Keyframes = new List<Keyframe>();
    }

    public class Keyframe
    {
        public int Bone;
        public TimeSpan Time;
        public Matrix Transform;
    }
}
