/*
 * Holds a desired size, an allocated size, and whether allocation has happened.
 */
using System.Windows;
using System.Windows.Controls;

namespace ValteNor.Toolkit.Controls
{
    public struct ArrangeSize
    {
        public Size desiredSize;
        public Size allocatedSize;
        public bool allocated;
    }
}
