// Stand-in for the XNA Framework's graphics device and renderer: nothing is rendered; what is drawn is listed,
// in order, as the picture that Game.Run prints. Only the members that the game calls. Not the XNA Framework; see README.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>Only the alpha is kept: it is what the printed picture shows.</summary>
    public struct Color
    {
        public Color(float r, float g, float b, float a) : this()
        {
            // Red, green and blue are dropped here, while XNA's Color keeps all four channels.
            A = (byte)Math.Round(Math.Clamp(a, 0, 1) * 255);
        }

        internal byte A { get; private set; }

        public static Color White { get { return new Color(1, 1, 1, 1); } }
        public static Color CornflowerBlue { get { return new Color(100 / 255f, 149 / 255f, 237 / 255f, 1); } }
    }

    public enum Blend { SourceAlpha, InverseSourceAlpha }
    public enum SpriteBlendMode { AlphaBlend }
    public enum SpriteSortMode { Immediate }
    public enum SaveStateMode { SaveState }

    public struct Viewport
    {
        public int Width, Height;

        public float AspectRatio { get { return (float)Width / Height; } }

        /// <summary>The part of a television picture that is sure to be seen: the middle 80 percent.</summary>
        public Rectangle TitleSafeArea { get { return new Rectangle(Width / 10, Height / 10, Width * 8 / 10, Height * 8 / 10); } }
    }

    public class RenderState
    {
        public bool AlphaBlendEnable { get; set; }
        public Blend SourceBlend { get; set; }
        public Blend DestinationBlend { get; set; }
    }

    public class GraphicsDevice
    {
        internal GraphicsDevice(int width, int height)
        {
            Viewport = new Viewport { Width = width, Height = height };
        }

        public Viewport Viewport { get; private set; }
        public RenderState RenderState { get; } = new RenderState();

        /// <summary>
        /// The colour is ignored here, while XNA fills the whole render target with it.
        /// </summary>
        public void Clear(Color color)
        {
            Host.ClearScreen();
        }
    }

    public class Texture2D
    {
        internal Texture2D(string name, int width, int height)
        {
            Name = name;
            Width = width;
            Height = height;
        }

        internal string Name { get; private set; }
        public int Width { get; private set; }
        public int Height { get; private set; }
    }

    public class SpriteFont { }

    public class SpriteBatch
    {
        public SpriteBatch(GraphicsDevice graphicsDevice) { }

        /// <summary>
        /// Begin and End do nothing here, while XNA's SpriteBatch applies its blend and sort
        /// settings on Begin and draws its queued sprites on End.
        /// </summary>
        public void Begin(SpriteBlendMode blendMode, SpriteSortMode sortMode, SaveStateMode stateMode) { }
        public void End() { }

        public void Draw(Texture2D texture, Rectangle destination, Color color)
        {
            Draw(texture, destination, null, color);
        }

        /// <summary>
        /// The source rectangle is ignored here, while XNA draws only that part of the texture.
        /// </summary>
        public void Draw(Texture2D texture, Rectangle destination, Rectangle? source, Color color)
        {
            Host.Show(texture.Name + " " + color.A, "sprite " + texture.Name + " at (" + destination.X + ", " + destination.Y + ") "
                + destination.Width + "x" + destination.Height + " alpha " + color.A);
        }

        public void Draw(Texture2D texture, Vector2 position, Color color)
        {
            Draw(texture, new Rectangle((int)position.X, (int)position.Y, texture.Width, texture.Height), null, color);
        }
    }

    public class BasicEffect
    {
        public Matrix World { get; set; }
        public Matrix View { get; set; }
        public Matrix Projection { get; set; }
        public bool TextureEnabled { get; set; }

        /// <summary>
        /// This does nothing here, while XNA's BasicEffect turns on its three default directional
        /// lights.
        /// </summary>
        public void EnableDefaultLighting() { }
    }

    public class ModelBone
    {
        internal ModelBone(string name, int index)
        {
            Name = name;
            Index = index;
            Transform = Matrix.Identity;
        }

        internal string Name { get; private set; }
        public int Index { get; private set; }
        public Matrix Transform { get; set; }
    }

    public class ModelBoneCollection : ReadOnlyCollection<ModelBone>
    {
        internal ModelBoneCollection(IList<ModelBone> bones) : base(bones) { }

        public ModelBone this[string name]
        {
            get { return this.FirstOrDefault(bone => bone.Name == name) ?? throw new KeyNotFoundException("no bone " + name); }
        }
    }

    public class ModelMesh
    {
        string _name;

        internal ModelMesh(string name, ModelBone parentBone)
        {
            _name = name;
            ParentBone = parentBone;
        }

        public ModelBone ParentBone { get; private set; }
        public List<BasicEffect> Effects { get; } = new List<BasicEffect> { new BasicEffect() };

        public void Draw()
        {
            foreach (BasicEffect effect in Effects)
            {
                Host.Show(null, "mesh " + _name + " at " + Host.Text(effect.World.Translation) + " up " + Host.Text(effect.World.Up));
            }
        }
    }

    /// <summary>
    /// A blank model: a root bone with a mesh named by its asset, and under it a bone with a mesh for each name
    /// that its placeholder file lists (a car's wheels).
    /// </summary>
    public class Model
    {
        internal Model(string name, IEnumerable<string> boneNames)
        {
            List<ModelBone> bones = new List<ModelBone> { new ModelBone("Root", 0) };
            foreach (string boneName in boneNames)
            {
                bones.Add(new ModelBone(boneName, bones.Count));
            }
            Bones = new ModelBoneCollection(bones);
            Meshes = bones.Select(bone => new ModelMesh(bone.Index == 0 ? name : name + " " + bone.Name, bone)).ToList();
        }

        public ModelBoneCollection Bones { get; private set; }
        public List<ModelMesh> Meshes { get; private set; }

        public void CopyAbsoluteBoneTransformsTo(Matrix[] transforms)
        {
            // every bone but the root is its child
            transforms[0] = Bones[0].Transform;
            for (int i = 1; i < Bones.Count; i++)
            {
                transforms[i] = Bones[i].Transform * Bones[0].Transform;
            }
        }
    }
}
