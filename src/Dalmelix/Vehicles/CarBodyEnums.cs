/*
 * Defines the car body enums: a flags set of wheels, paintable properties, texture channels and
 * task states.
 */
using System;

namespace Dalmelix.Vehicles
{
    /// <summary>
    /// Each wheel is its own bit, so wheels combine into one value; FL | BR is 1 + 8 = 9.
    /// </summary>
    [Flags]
    public enum WheelIdentifier
    {
        None = 0,
        FL = 1 << 0,
        FR = 1 << 1,
        BL = 1 << 2,
        BR = 1 << 3
    }

    public enum PaintableProperty
    {
        Non,
        RustRemoved,
        DentsFilled,
        DirtCleaned,
        /// <summary>
        /// No member has the value 4, and the members after FillPolish count on from 5, so
        /// MetalVisible is 12.
        /// </summary>
        FillPolish = 5,
        PaintPolish,
        PaintCoverage,
        RustCoverage,
        DirtCoverage,
        FillCoverage,
        FreshPaintCoverage,
        MetalVisible,

        Total = 999
    }
    
    public enum PaintableTexture
    {
        Color, Normals, Mask, Displacement, 
        Details, Progress, Masking, Coverage, Paint
    }

    public enum TaskState
    {
        InProgress,
        Completed,
        MessCompleted,
        Failed
    }
}
