/*
 * Bit-flag enums for scene build options, traversal packet widths and mesh update modes; values
 * combine with bitwise OR, and each Static value, being zero, sets no bit.
 */
using System;
using Microsoft.Xna.Framework;

namespace Autodesk.Geometry3D
{
    [Flags]
    public enum SceneFlags
    {
        Static = 0,
        Dynamic = 1 << 0,
        Compact = 1 << 8,
        Coherent = 1 << 9,
        Incoherent = 1 << 10,
        HighQuality = 1 << 11,
        /// <summary>
        /// 0x00010000 is 1 &lt;&lt; 16.
        /// </summary>
        Robust = 0x00010000,
    };

    [Flags]
    public enum TraversalFlags
    {
        Single = 1 << 0,
        Packet4 = 1 << 1,
        Packet8 = 1 << 2,
        Packet16 = 1 << 3,
    };

    [Flags]
    public enum MeshFlags
    {
        Static = 0,
        Deformable = 1 << 0,
        Dynamic = 1 << 1,
    };
}
