using System;

namespace AvatarCityScreenSaver
{
    /// <summary>
    /// Something an actor does: started, done a bit each update until it says it is done, then ended.
    /// </summary>
    public abstract class Action
    {
        Actor _actor;

        protected Action(Actor actor)
        {
            _actor = actor;
        }

        public Actor Actor
        {
            get { return _actor; }
        }

        public abstract void StartAction();

        /// <summary>
        /// Returns true when the action is done.
        /// </summary>
        public abstract bool DoAction(TimeSpan elapsed);

        public abstract void EndAction();
    }
}
