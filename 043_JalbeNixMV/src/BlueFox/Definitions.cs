/*
 * Holds the lists of selectable hardware options for Bayer conversion, shutter mode and color
 * processing, each option a numeric hardware constant paired with a display name, and exposes them
 * through one shared instance. The private constructor fills the Bayer and color processing lists
 * once, so every caller reading Instance sees the same entries.
 */
using JalbeNix.Vision.Contracts;
using JalbeNix.Vision.Data;

namespace JalbeNix.MV.BlueFox;

/// <summary>
/// Contains definitions for the BlueFox model
/// </summary>
public class Definitions : IDeviceDefinitions
{
    private static Definitions instance;

    /// <summary>
    /// Created on first access and reused afterwards; the ??= assignment runs the constructor, and
    /// so the AddElement calls, only while instance is still null.
    /// </summary>
    public static Definitions Instance => instance ??= new Definitions();

    public HardwareDefinitions BayerDefinitions { get; set; } = new();

    /// <summary>
    /// Hardware related definitions on the shutter mode which should be used
    /// </summary>
    public HardwareDefinitions ShutterModeDefinitions { get; set; } = new();

    /// <summary>
    /// Hardware related definitions on the color processing which should be used
    /// </summary>
    public HardwareDefinitions ColorProcessingDefinitions { get; set; } = new();


    private Definitions()
    {
        AddBayerDefinitions();
        AddColorProcessingDefinitions();
    }

    /// <summary>
    /// Entries are added in this order, so the list keeps it; the constants are not consecutive and
    /// are passed to the hardware exactly as given.
    /// </summary>
    private void AddBayerDefinitions()
    {
        BayerDefinitions.AddElement(new HardwareDefinitionEntry {
            HardwareConstant = 0,
            DisplayName = "Simple (faster)" });
        BayerDefinitions.AddElement(new HardwareDefinitionEntry {
            HardwareConstant = 1,
            DisplayName = "Sharp Edges (fast)" });
        BayerDefinitions.AddElement(new HardwareDefinitionEntry {
            HardwareConstant = 5,
            DisplayName = "Sharp Edges+ (slow)" });
        BayerDefinitions.AddElement(new HardwareDefinitionEntry {
            HardwareConstant = 6,
            DisplayName = "Directed (very slow)" });
    }

    private void AddColorProcessingDefinitions()
    {
        ColorProcessingDefinitions.AddElement(new HardwareDefinitionEntry {
            HardwareConstant = 1,
            DisplayName = "Direct (very fast)" });
        ColorProcessingDefinitions.AddElement(new HardwareDefinitionEntry {
            HardwareConstant = 2,
            DisplayName = "" });
    }
}
