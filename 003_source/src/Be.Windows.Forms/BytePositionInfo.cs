/*
 * Holds a byte's place as an immutable pair: a 64-bit Index and a 32-bit CharacterPosition, both
 * set only by the constructor; LayoutKind.Auto lets the runtime arrange the fields in any order.
 */
using System.Runtime.InteropServices;
using System;

namespace Be.Windows.Forms
{
    [StructLayout(LayoutKind.Auto)]
    internal struct BytePositionInfo
    {
        public BytePositionInfo(Int64 index, Int32 characterPosition)
        {
            _index = index;
            _characterPosition = characterPosition;
        }

        public Int32 CharacterPosition
        {
            get { return _characterPosition; }
        }

        public Int64 Index
        {
            get { return _index; }
        }

        Int32 _characterPosition;
        Int64 _index;
    }
}
