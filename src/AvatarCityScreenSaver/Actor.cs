using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace AvatarCityScreenSaver
{
    /// <summary>
    /// Something in the street that moves and works through a queue of actions.
    /// </summary>
    public class Actor
    {
        public Vector3 Position;

        /// <summary>
        /// Units a second in the actor's own space: forward is -Z.
        /// </summary>
        public Vector3 Velocity;

        public Quaternion Rotation = Quaternion.Identity;
        public Vector3 Scale = Vector3.One;

        Queue<Action> _actionQueue = new Queue<Action>();
        Action _currentAction;

        public Queue<Action> ActionQueue
        {
            get { return _actionQueue; }
            set { _actionQueue = value; }
        }

        /// <summary>
        /// The action being done; null only when nothing is left to do.
        /// </summary>
        public Action CurrentAction
        {
            get { return _currentAction; }
        }

        public Vector3 FacingVector
        {
            get { return Vector3.Transform(Vector3.Forward, Rotation); }
        }

        public Matrix LocalToParent
        {
            get { return Matrix.CreateScale(Scale) * Matrix.CreateFromQuaternion(Rotation) * Matrix.CreateTranslation(Position); }
        }

        public void Update(GameTime gameTime)
        {
            OnUpdate(gameTime);
        }

        protected virtual void OnUpdate(GameTime gameTime)
        {
            if (_currentAction == null)
            {
                StartNextAction();
            }
            if (_currentAction != null && _currentAction.DoAction(gameTime.ElapsedGameTime))
            {
                EndCurrentAction();
                StartNextAction();
            }

            Position += Vector3.Transform(Velocity, Rotation) * (float)gameTime.ElapsedGameTime.TotalSeconds;
        }

        void StartNextAction()
        {
            _currentAction = _actionQueue.Count > 0 ? _actionQueue.Dequeue() : null;
            if (_currentAction != null)
            {
                _currentAction.StartAction();
            }
        }

        /// <summary>
        /// Ends the current action; the next starts with the next update, so that the queue can still be changed.
        /// </summary>
        public void EndCurrentAction()
        {
            if (_currentAction != null)
            {
                _currentAction.EndAction();
            }
            _currentAction = null;
        }

        public void InjectAction(Action action)
        {
            InjectActions(action);
        }

        /// <summary>
        /// Starts the given actions now, in order; the interrupted action starts again after them.
        /// </summary>
        public void InjectActions(params Action[] actions)
        {
            Queue<Action> queue = new Queue<Action>(actions);
            if (_currentAction != null)
            {
                queue.Enqueue(_currentAction);
            }
            foreach (Action action in _actionQueue)
            {
                queue.Enqueue(action);
            }
            _actionQueue = queue;
            StartNextAction();
        }

        public void ResetActions()
        {
            _actionQueue.Clear();
            _currentAction = null;
        }

        /// <summary>
        /// Turns about the up axis to face the target on the ground.
        /// </summary>
        public void PointTowards(Vector3 target)
        {
            Vector3 direction = target - Position;
            if (direction.X == 0 && direction.Z == 0)
            {
                return;
            }
            Rotation = Quaternion.CreateFromAxisAngle(Vector3.Up, (float)Math.Atan2(-direction.X, -direction.Z));
        }

        public virtual void Draw(GraphicsDevice graphicsDevice, Matrix view, Matrix projection)
        {
        }
    }
}
