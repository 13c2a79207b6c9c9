/*
 * Lists the avatar animations, grouped as idle, emotion, locomotion and miscellaneous; each value
 * takes the default sequential integer, so Stand is 0, Clap 1 and so on.
 */
#region Using Statements

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using CustomAvatarAnimation;
#endregion

namespace AvatarCityScreenSaver
{
    /// <summary>
    /// All of the avatar's animations.
    /// </summary>
    public enum AnimationID
    {
        //Idle Animations
        Stand,
        Clap,
        Wave,
        Celebrate,

        Idle0,
        Idle1,
        Idle2,
        Idle3,

        //Emotions
        Angry,
        Confused,
        Laugh,
        Cry,
        Shocked,
        Yawn,

        //Locomotion
        Walking,
        Running, 

        // Misc.
        Faint,
        Fall,
        Getup,
    };
}
