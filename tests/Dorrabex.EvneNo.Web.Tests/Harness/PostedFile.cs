/*
 * Feeds an upload action a file held in memory: a name and its bytes, reported as a length, read
 * as a stream, or written out by SaveAs.
 */
using System.IO;
using System.Web;

namespace Dorrabex.EvneNo.Web.Tests
{
    /// <summary>An uploaded file, as MVC hands it to an action.</summary>
    public class PostedFile : HttpPostedFileBase
    {
        private readonly string name;
        private readonly byte[] data;

        public PostedFile(string name, byte[] data)
        {
            this.name = name;
            this.data = data;
        }

        /// <summary>
        /// Text is kept as its UTF-8 bytes, so ContentLength counts bytes: "é" gives 2.
        /// </summary>
        public PostedFile(string name, string text)
            : this(name, System.Text.Encoding.UTF8.GetBytes(text))
        {
        }

        public override string FileName { get { return name; } }
        public override int ContentLength { get { return data.Length; } }
        /// <summary>
        /// Each read gets a new stream at position zero, so an action can read the file more than
        /// once.
        /// </summary>
        public override Stream InputStream { get { return new MemoryStream(data); } }
        public override void SaveAs(string filename) { File.WriteAllBytes(filename, data); }
    }
}
