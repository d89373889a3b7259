/*
 * Plain data for one file: name, extension and path, integer read and write flags, created and
 * modified times kept as strings, and size.
 */
namespace BrivoRia.Models
{
    public class Attributes
    {
        public string Name { get; set; }
        public string Extension { get; set; }
        public string Path { get; set; }
        public int Readable { get; set; }
        public int Writable { get; set; }
        public string Created { get; set; }
        public string Modified { get; set; }
        public long Size { get; set; }
    }
}
