// Stand-in for the XNA Framework's content manager: it opens <RootDirectory>/<name>.<any extension> in the title's
// folder, where the placeholder content is: a texture is a PNG that gives its size, a model is blank but for the
// bones it lists, a font has nothing to read, and any other type is read from XML. Not the XNA Framework; see README.
using System;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework.Content
{
    public class ContentManager
    {
        public string RootDirectory { get; set; } = "";

        public T Load<T>(string assetName)
        {
            string path = Directory.GetFiles(RootDirectory).FirstOrDefault(file => Path.GetFileNameWithoutExtension(file) == assetName)
                ?? throw new FileNotFoundException("no content " + assetName + " in " + Path.GetFullPath(RootDirectory));
            object asset;
            if (typeof(T) == typeof(Texture2D))
            {
                // A PNG's width and height stand big-endian at bytes 16 and 20.
                byte[] png = File.ReadAllBytes(path);
                asset = new Texture2D(assetName, BigEndian(png, 16), BigEndian(png, 20));
            }
            else if (typeof(T) == typeof(Model))
            {
                asset = new Model(assetName, File.ReadAllLines(path).Where(line => line.Trim().Length > 0));
            }
            else if (typeof(T) == typeof(SpriteFont))
            {
                asset = new SpriteFont();
            }
            else
            {
                using (FileStream file = File.OpenRead(path))
                {
                    asset = new XmlSerializer(typeof(T)).Deserialize(file);
                }
            }
            return (T)asset;
        }

        static int BigEndian(byte[] bytes, int at)
        {
            return bytes[at] << 24 | bytes[at + 1] << 16 | bytes[at + 2] << 8 | bytes[at + 3];
        }
    }
}
