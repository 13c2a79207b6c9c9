namespace AvatarCityScreenSaver
{
    /// <summary>
    /// An action of a walker.
    /// </summary>
    public abstract class WalkerAction : Action
    {
        protected WalkerAction(Walker walker)
            : base(walker)
        {
        }

        public Walker Walker
        {
            get { return (Walker)Actor; }
        }
    }
}
