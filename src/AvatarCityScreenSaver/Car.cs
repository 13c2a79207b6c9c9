/*
 * Drives a car model as an Actor: each update turns its four named wheel bones by the distance
 * covered along Z, then moves it back to X = 10 once it passes X = -10. Draw combines the model's
 * absolute bone transforms with the actor's LocalToParent matrix. Waiting at a signal is read from
 * the current action. It counts as waiting only while that action is an unfinished
 * WaitForFlagAction, and StopWaiting ends such a wait by setting Done.
 */
#region Using Statements
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

using CustomAvatarAnimation;
#endregion

namespace AvatarCityScreenSaver
{
    /// <summary>
    /// A car model whose wheels turn as it drives.
    /// </summary>
    public class Car : Actor
    {
        Model _carModel;

        ModelBone[] wheels;

        float _wheelDiameter = 0.527f;
        /// <summary>
        /// Sign multiplier for the wheel spin, set from the constructor so models whose wheels face
        /// the other way can still roll forward.
        /// </summary>
        float _wheelDirection = 1f;

        /// <summary>
        /// Returns true if this car is waiting at a traffic signal.
        /// </summary>
        public bool IsWaiting
        {
            get
            {
                if (CurrentAction is WaitForFlagAction)
                {
                    WaitForFlagAction wfa = (WaitForFlagAction)CurrentAction;
                    return !wfa.Done;
                }
                return false;
            }
        }

        /// <summary>
        /// Has no effect unless the current action is a WaitForFlagAction; marking it Done makes
        /// IsWaiting return false.
        /// </summary>
        public void StopWaiting()
        {
            if (CurrentAction is WaitForFlagAction)
            {
                WaitForFlagAction wfa = (WaitForFlagAction)CurrentAction;
                wfa.Done = true;
            }
        }

        public Car(Model model, float wheelDirection)
        {
            _wheelDirection = wheelDirection;

            _carModel = model;

            try
            {
                // Order is front and rear of one side, then front and rear of the other; the
                // update treats all four alike.
                wheels = new ModelBone[4]
                {
                    _carModel.Bones["FDWheel"],
                    _carModel.Bones["RDWheel"],
                    _carModel.Bones["FPWheel"],
                    _carModel.Bones["RPWheel"]
                };
            }
            catch
            {
                // If looking up any wheel bone throws, the car keeps no wheels and OnUpdate simply
                // skips the spin.
                wheels = new ModelBone[0];
            }

            // Cars start moving at 2 units per second toward negative Z.
            Velocity = new Vector3(0, 0, -2);
        }

        protected override void OnUpdate(GameTime gameTime)
        {
            // Rotates the wheels based on the velocity.
            float wheelRotationAmount = _wheelDirection * (float)(Velocity.Z * gameTime.ElapsedGameTime.TotalSeconds * 2 * Math.PI / (_wheelDiameter * Math.PI));

            foreach (ModelBone wheel in wheels)
            {
                // Multiplying on the left spins the wheel about its own X axis before its existing
                // transform, and the turn builds up from frame to frame.
                wheel.Transform = Matrix.CreateRotationX(wheelRotationAmount) * wheel.Transform;
            }

            // Need to reset the car if it's hit the edge of the screen.

            if (Position.X < -10)
                Position.X = 10;

            base.OnUpdate(gameTime);
        }

        public override void Draw(GraphicsDevice graphicsDevice, Matrix view, Matrix projection)
        {
            graphicsDevice.RenderState.AlphaBlendEnable = false;

            // Copy all of the necessary bone transforms (which were updated in OnUpdate).
            Matrix[] transforms = new Matrix[_carModel.Bones.Count];
            // Absolute transforms fold each bone's parents into it, so the wheel rotations set in
            // OnUpdate reach the wheel meshes.
            _carModel.CopyAbsoluteBoneTransformsTo(transforms);


            foreach (ModelMesh mesh in _carModel.Meshes)
            {
                foreach (BasicEffect effect in mesh.Effects)
                {
                    effect.EnableDefaultLighting();

                    // Local to Parent
                    effect.World = transforms[mesh.ParentBone.Index] * this.LocalToParent;

                    effect.View = view;
                    effect.Projection = projection;
                }

                mesh.Draw();
            }
        }
    }
}
