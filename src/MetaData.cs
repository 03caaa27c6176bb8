using System;
using System.Collections.Generic;
using System.Drawing;

namespace EmfProcessor
{
    /// <summary>
    /// What one opened file has told so far: its frame, bounds and resolution, and the objects
    /// its records have created, by GDI handle and by EMF+ object ID.
    /// </summary>
    public class MetaData
    {
        public Rectangle Frame;
        public Rectangle Bounds;
        public PointF Resolution;
        public Dictionary<uint, Tuple<string, string>> NativeHandles = new Dictionary<uint, Tuple<string, string>>();
        public Dictionary<byte, Tuple<string, string>> CommentHandles = new Dictionary<byte, Tuple<string, string>>();
    }
}
