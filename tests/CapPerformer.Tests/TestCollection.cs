using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading.Tasks;
using CapPerformer.Other;
using Xunit;

// The tests share the program's settings file, kernel and messenger, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CapPerformer.Tests
{
    /// <summary>
    /// A collection folder tree made on disk for one test, and removed after it.
    /// </summary>
    internal sealed class TestCollection : IDisposable
    {
        public TestCollection()
        {
            // As App.App_OnStartup does before anything is saved.
            Directory.CreateDirectory(Configuration.CapPerformerInfoTempDir);
            Root = Path.Combine(Path.GetTempPath(), "caps-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Root);
        }

        public string Root { get; }

        public void Dispose()
        {
            Directory.Delete(Root, true);
        }

        public string Folder(params string[] names)
        {
            var path = Path.Combine(Root, Path.Combine(names));
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>
        /// A small PNG; its shade makes its content, and so its MD5, differ from other shades.
        /// </summary>
        public static string Image(string folder, string name, int shade)
        {
            var path = Path.Combine(folder, name);
            using (var bitmap = new Bitmap(4, 4))
            {
                bitmap.SetPixel(0, 0, Color.FromArgb(shade, 0, 0));
                bitmap.Save(path, ImageFormat.Png);
            }
            return path;
        }

        public static async Task WaitUntil(Func<bool> condition)
        {
            for (var i = 0; i < 100 && !condition(); i++)
            {
                await Task.Delay(50);
            }
            Assert.True(condition());
        }
    }
}
