/*
 * Keeps pools of avatar animators, keyed by animation id and gender, so callers can reuse
 * animators instead of building new ones. The constructor prebuilds one animator per slot.
 * GetAnimation hands out a pooled animator, or builds a fresh one through LoadAnimation when the
 * pool is empty, and RecycleAnimation returns an animator to its pool. Body and movement ids use
 * one queue object for both genders, while expression ids have separate male and female queues.
 * The queue is chosen only from the id and gender passed in, so callers should recycle under the
 * same pair they requested with.
 */
using CustomAvatarAnimation;
using Microsoft.Xna.Framework.GamerServices;
using System;
using System.Collections.Generic;
namespace AvatarCityScreenSaver
{
    public class AvatarAnimationManager
    {
        /// <summary>
        /// Source data for the custom animators. LoadAnimation reads indexes 0, 1 and 2, so
        /// building Walking, Running, Faint, Fall or Getup throws unless the list holds at least
        /// three entries.
        /// </summary>
        IList<CustomAvatarAnimationData> _animDatas;
        /// <summary>
        /// One queue per animation id, indexed by the id's integer value. The slots are filled in
        /// the constructor and never replaced afterwards; only their contents change.
        /// </summary>
        Queue<AvatarAnimator>[] maleQueues;
        Queue<AvatarAnimator>[] femaleQueues;
        public AvatarAnimationManager(IList<CustomAvatarAnimationData> animDatas)
		{
            _animDatas = animDatas;
           
			// The constructor below fills 9 shared and 10 gender-specific slots, 19 per array. Any
			// slot not assigned below stays null, so GetAnimation and RecycleAnimation work only
			// for the ids the constructor fills.
			maleQueues = new Queue<AvatarAnimator>[19];
            femaleQueues = new Queue<AvatarAnimator>[19];
            //shared for all genders
            femaleQueues[(int)AnimationID.Stand] = maleQueues[(int)AnimationID.Stand] = new Queue<AvatarAnimator>(new AvatarAnimator[] { LoadAnimation(AnimationID.Stand, true) });
            // For these shared ids, the chained assignment stores one Queue object in both arrays,
            // so an animator recycled for a male walker can later be handed to a female one. They
            // are built with male set to true, which has no effect because LoadAnimation's outer
            // switch returns before the gender check.
            femaleQueues[(int)AnimationID.Clap] = maleQueues[(int)AnimationID.Clap] = new Queue<AvatarAnimator>(new AvatarAnimator[] { LoadAnimation(AnimationID.Clap, true) });
            femaleQueues[(int)AnimationID.Wave] = maleQueues[(int)AnimationID.Wave] = new Queue<AvatarAnimator>(new AvatarAnimator[] { LoadAnimation(AnimationID.Wave, true) });
            femaleQueues[(int)AnimationID.Celebrate] = maleQueues[(int)AnimationID.Celebrate] = new Queue<AvatarAnimator>(new AvatarAnimator[] { LoadAnimation(AnimationID.Celebrate, true) });
            femaleQueues[(int)AnimationID.Walking] = maleQueues[(int)AnimationID.Walking] = new Queue<AvatarAnimator>(new AvatarAnimator[] { LoadAnimation(AnimationID.Walking, true) });
            femaleQueues[(int)AnimationID.Running] = maleQueues[(int)AnimationID.Running] = new Queue<AvatarAnimator>(new AvatarAnimator[] { LoadAnimation(AnimationID.Running, true) });
            femaleQueues[(int)AnimationID.Faint] = maleQueues[(int)AnimationID.Faint] = new Queue<AvatarAnimator>(new AvatarAnimator[] { LoadAnimation(AnimationID.Faint, true) });
            femaleQueues[(int)AnimationID.Fall] = maleQueues[(int)AnimationID.Fall] = new Queue<AvatarAnimator>(new AvatarAnimator[] { LoadAnimation(AnimationID.Fall, true) });
            femaleQueues[(int)AnimationID.Getup] = maleQueues[(int)AnimationID.Getup] = new Queue<AvatarAnimator>(new AvatarAnimator[] { LoadAnimation(AnimationID.Getup, true) });
            //male expressions
            maleQueues[(int)AnimationID.Idle0] = new Queue<AvatarAnimator>(new AvatarAnimator[] { LoadAnimation(AnimationID.Idle0, true) });
            // Expression ids need separate queues because LoadAnimation picks a gendered preset
            // for them. For example, Idle1 yields MaleIdleLookAround here and FemaleIdleLookAround
            // in the female array.
            maleQueues[(int)AnimationID.Idle1] = new Queue<AvatarAnimator>(new AvatarAnimator[] { LoadAnimation(AnimationID.Idle1, true) });
            maleQueues[(int)AnimationID.Idle2] = new Queue<AvatarAnimator>(new AvatarAnimator[] { LoadAnimation(AnimationID.Idle2, true) });
            maleQueues[(int)AnimationID.Idle3] = new Queue<AvatarAnimator>(new AvatarAnimator[] { LoadAnimation(AnimationID.Idle3, true) });
            maleQueues[(int)AnimationID.Angry] = new Queue<AvatarAnimator>(new AvatarAnimator[] { LoadAnimation(AnimationID.Angry, true) });
            maleQueues[(int)AnimationID.Confused] = new Queue<AvatarAnimator>(new AvatarAnimator[] { LoadAnimation(AnimationID.Confused, true) });
            maleQueues[(int)AnimationID.Laugh] = new Queue<AvatarAnimator>(new AvatarAnimator[] { LoadAnimation(AnimationID.Laugh, true) });
            maleQueues[(int)AnimationID.Cry] = new Queue<AvatarAnimator>(new AvatarAnimator[] { LoadAnimation(AnimationID.Cry, true) });
            maleQueues[(int)AnimationID.Shocked] = new Queue<AvatarAnimator>(new AvatarAnimator[] { LoadAnimation(AnimationID.Shocked, true) });
            maleQueues[(int)AnimationID.Yawn] = new Queue<AvatarAnimator>(new AvatarAnimator[] { LoadAnimation(AnimationID.Yawn, true) });
            //female expressions
            femaleQueues[(int)AnimationID.Idle0] = new Queue<AvatarAnimator>(new AvatarAnimator[] { LoadAnimation(AnimationID.Idle0, false) });
            // Built with male false, so LoadAnimation skips the male switch and reaches the female
            // presets.
            femaleQueues[(int)AnimationID.Idle1] = new Queue<AvatarAnimator>(new AvatarAnimator[] { LoadAnimation(AnimationID.Idle1, false) });
            femaleQueues[(int)AnimationID.Idle2] = new Queue<AvatarAnimator>(new AvatarAnimator[] { LoadAnimation(AnimationID.Idle2, false) });
            femaleQueues[(int)AnimationID.Idle3] = new Queue<AvatarAnimator>(new AvatarAnimator[] { LoadAnimation(AnimationID.Idle3, false) });
            femaleQueues[(int)AnimationID.Angry] = new Queue<AvatarAnimator>(new AvatarAnimator[] { LoadAnimation(AnimationID.Angry, false) });
            femaleQueues[(int)AnimationID.Confused] = new Queue<AvatarAnimator>(new AvatarAnimator[] { LoadAnimation(AnimationID.Confused, false) });
            femaleQueues[(int)AnimationID.Laugh] = new Queue<AvatarAnimator>(new AvatarAnimator[] { LoadAnimation(AnimationID.Laugh, false) });
            femaleQueues[(int)AnimationID.Cry] = new Queue<AvatarAnimator>(new AvatarAnimator[] { LoadAnimation(AnimationID.Cry, false) });
            femaleQueues[(int)AnimationID.Shocked] = new Queue<AvatarAnimator>(new AvatarAnimator[] { LoadAnimation(AnimationID.Shocked, false) });
            femaleQueues[(int)AnimationID.Yawn] = new Queue<AvatarAnimator>(new AvatarAnimator[] { LoadAnimation(AnimationID.Yawn, false) });
		}
        /// <summary>
        /// Gets an animation from the pool of existing animations.
        /// </summary>
        public AvatarAnimator GetAnimation(AnimationID id, Boolean male)
        {
            // Gender only selects the array. For shared ids both arrays hold the same queue, so
            // the flag changes nothing there.
            Queue<AvatarAnimator>[] qs = male ? maleQueues : femaleQueues;

            Queue<AvatarAnimator> q = qs[(int)id];
            // An empty queue means every pooled instance is checked out, and a new animator is
            // built instead, so the pool never caps how many are in use. Example: the first Wave
            // request takes the prebuilt animator, and a second request before any recycle gets a
            // new one that joins the pool only when recycled.
            if (q.Count > 0)
            {
                return q.Dequeue();
            }

            return LoadAnimation(id, male);
        }

        private AvatarAnimator LoadAnimation(AnimationID id, Boolean male)
        {
            // Movement and body ids are matched first and ignore the gender flag. Every other id
            // falls to the default branch, which resolves expression presets by gender.
            switch (id)
            {
                case AnimationID.Stand:
                    return new StockAvatarAnimator(AvatarAnimationPreset.Stand0);
                case AnimationID.Clap:
                    return new StockAvatarAnimator(AvatarAnimationPreset.Clap);
                case AnimationID.Wave:
                    return new StockAvatarAnimator(AvatarAnimationPreset.Wave);
                case AnimationID.Celebrate:
                    return new StockAvatarAnimator(AvatarAnimationPreset.Celebrate);
                // Walking and Running read the first two custom data entries, and Faint, Fall and
                // Getup all share the third.
                case AnimationID.Walking:
                    return new CustomAvatarAnimator(_animDatas[0]);
                case AnimationID.Running:
                    return new CustomAvatarAnimator(_animDatas[1]);
                case AnimationID.Faint:
                    return new CustomAvatarAnimator(_animDatas[2]);
                case AnimationID.Fall:
                    // Fall and Getup reuse Faint's data but pass an explicit TimeSpan and flag,
                    // 0.5 seconds with false and zero with true, so one data set yields three
                    // differently configured animators.
                    return new CustomAvatarAnimator(_animDatas[2], TimeSpan.FromSeconds(0.5f),false);
                case AnimationID.Getup:
                    return new CustomAvatarAnimator(_animDatas[2], TimeSpan.FromSeconds(0f), true);
                default:
                    //male expression overrides
                    if (male)
                    {
                        // A male id matched here returns at once. An unmatched id leaves this
                        // switch and continues into the female switch below.
                        switch (id)
                        {
                            case AnimationID.Idle0:
                                return new StockAvatarAnimator(AvatarAnimationPreset.MaleIdleStretch);
                            case AnimationID.Idle1:
                                return new StockAvatarAnimator(AvatarAnimationPreset.MaleIdleLookAround);
                            case AnimationID.Idle2:
                                return new StockAvatarAnimator(AvatarAnimationPreset.MaleIdleShiftWeight);
                            case AnimationID.Idle3:
                                return new StockAvatarAnimator(AvatarAnimationPreset.MaleIdleCheckHand);
                            case AnimationID.Angry:
                                return new StockAvatarAnimator(AvatarAnimationPreset.MaleAngry);
                            case AnimationID.Confused:
                                return new StockAvatarAnimator(AvatarAnimationPreset.MaleConfused);
                            case AnimationID.Laugh:
                                return new StockAvatarAnimator(AvatarAnimationPreset.MaleLaugh);
                            case AnimationID.Cry:
                                return new StockAvatarAnimator(AvatarAnimationPreset.MaleCry);
                            case AnimationID.Shocked:
                                return new StockAvatarAnimator(AvatarAnimationPreset.MaleSurprised);
                            case AnimationID.Yawn:
                                return new StockAvatarAnimator(AvatarAnimationPreset.MaleYawn);
                        }
                    }

                    //female expression overrides
                        switch (id)
                        {
                            // Reached by every female request and by male requests the switch
                            // above did not match. Both switches list the same ten ids, so a male
                            // id arriving here is not matched either.
                            case AnimationID.Idle0:
                                return new StockAvatarAnimator(AvatarAnimationPreset.FemaleIdleCheckNails);
                            case AnimationID.Idle1:
                                return new StockAvatarAnimator(AvatarAnimationPreset.FemaleIdleLookAround);
                            case AnimationID.Idle2:
                                return new StockAvatarAnimator(AvatarAnimationPreset.FemaleIdleShiftWeight);
                            case AnimationID.Idle3:
                                return new StockAvatarAnimator(AvatarAnimationPreset.FemaleIdleFixShoe);
                            case AnimationID.Angry:
                                return new StockAvatarAnimator(AvatarAnimationPreset.FemaleAngry);
                            case AnimationID.Confused:
                                return new StockAvatarAnimator(AvatarAnimationPreset.FemaleConfused);
                            case AnimationID.Laugh:
                                return new StockAvatarAnimator(AvatarAnimationPreset.FemaleLaugh);
                            case AnimationID.Cry:
                                return new StockAvatarAnimator(AvatarAnimationPreset.FemaleCry);
                            case AnimationID.Shocked:
                                return new StockAvatarAnimator(AvatarAnimationPreset.FemaleShocked);
                            case AnimationID.Yawn:
                                return new StockAvatarAnimator(AvatarAnimationPreset.FemaleYawn);
                        }

                    // Any id outside the nine shared and ten expression ids ends here with an
                    // exception rather than a null result.
                    throw new ApplicationException("Unhandled Animation");
            }
        }

        /// <summary>
        /// Recycles an existing animation into the pool of reusable animations.
        /// </summary>
        public void RecycleAnimation(AnimationID id, Boolean male, AvatarAnimator animation)
        {
            // The animator is queued under whatever id and gender are passed. Passing an id other
            // than the one used in GetAnimation places it where a later request for that id
            // receives it, and enqueueing one instance twice lets two later requests get the same
            // object.
            Queue<AvatarAnimator>[] qs = male ? maleQueues : femaleQueues;

            Queue<AvatarAnimator> q = qs[(int)id];
            q.Enqueue(animation);
        }
    }
}
