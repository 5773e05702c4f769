// Stand-in for Unity's UnityEngine: Resources, read from the Resources folder next to the running program
// (.txt as TextAsset, .png sheets cut into 16-pixel sprites, any other file as an animator controller).
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly Dictionary<string, Object[]> s_Cache = new Dictionary<string, Object[]>();
        static string Root => Path.Combine(AppContext.BaseDirectory, "Resources");

        /// <summary>The asset at path (without extension), or null when there is none of type T.</summary>
        public static T Load<T>(string path) where T : Object
        {
            foreach (Object o in LoadPath(path))
                if (o is T t) return t;
            return null;
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            List<T> list = new List<T>();
            foreach (Object o in LoadPath(path))
                if (o is T t) list.Add(t);
            return list.ToArray();
        }

        static Object[] LoadPath(string path)
        {
            if (s_Cache.TryGetValue(path, out Object[] cached)) return cached;
            List<Object> assets = new List<Object>();
            string full = Path.Combine(Root, path.Replace('/', Path.DirectorySeparatorChar));
            string dir = Path.GetDirectoryName(full);
            if (Directory.Exists(dir))
                foreach (string file in Directory.GetFiles(dir, Path.GetFileName(full) + ".*"))
                {
                    string ext = Path.GetExtension(file).ToLowerInvariant();
                    string name = Path.GetFileNameWithoutExtension(file);
                    if (ext == ".txt" || ext == ".json" || ext == ".csv")
                        assets.Add(new TextAsset { name = name, text = File.ReadAllText(file) });
                    else if (ext == ".png")
                        assets.AddRange(Sheet(file, name));
                    else if (ext != ".meta")
                        assets.Add(new RuntimeAnimatorController { name = name });
                }
            return s_Cache[path] = assets.ToArray();
        }

        /// <summary>The texture plus its 16-pixel sprites name_0, name_1 ... from the top-left, row by row.</summary>
        static List<Object> Sheet(string file, string name)
        {
            byte[] head = new byte[24];
            using (FileStream s = File.OpenRead(file)) s.ReadExactly(head, 0, 24);
            int width = head[16] << 24 | head[17] << 16 | head[18] << 8 | head[19];
            int height = head[20] << 24 | head[21] << 16 | head[22] << 8 | head[23];
            Texture2D texture = new Texture2D(width, height) { name = name };
            List<Object> list = new List<Object> { texture };
            int i = 0;
            for (int y = height - 16; y >= 0; y -= 16)
                for (int x = 0; x + 16 <= width; x += 16)
                {
                    Sprite sprite = Sprite.Create(texture, new Rect(x, y, 16, 16), new Vector2(0.5f, 0.5f), 16);
                    sprite.name = name + "_" + i++;
                    list.Add(sprite);
                }
            return list;
        }
    }
}
