namespace MELRALIX.Progress
{
    /// <summary>
    /// Enumeration that represents different quality levels for textures or graphical components
    /// based on their resolution, performance, or visual quality.
    /// </summary>
    public enum QualityLevel
    {
        /// <summary>
        /// Represents the absence of a quality selection. Use this value to indicate
        /// that no specific quality level has been applied or selected.
        /// </summary>
        None = -1,

        /// <summary>
        /// Represents a low-quality texture setting, typically offering smaller resolutions
        /// for performance optimization on lower-end devices without strict memory constraints.
        /// </summary>
        Low = 0,

        /// <summary>
        /// Represents a medium-quality texture setting, balancing visual detail and performance
        /// suitable for a broad range of devices with moderate hardware capabilities.
        /// </summary>
        Medium = 1,

        /// <summary>
        /// Represents a high-quality texture setting, including higher resolutions suited
        /// for devices with better hardware. This is ideal for most gameplay scenarios
        /// requiring visual detail.
        /// </summary>
        High = 2,

        /// <summary>
        /// Represents the maximum quality texture setting, designed to provide the highest possible
        /// level of detail and visual fidelity. This option is typically targeted for high-end
        /// hardware and users seeking the best graphical experience.
        /// </summary>
        Ultra = 3,
    }
}
