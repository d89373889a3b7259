namespace BrivoRia.Shared.Models
{
    /// <summary>
    /// The barcode format a project scans.
    /// </summary>
    public enum BarcodeType
    {
        Normal,
        /// <summary>
        /// Scanned with the camera; the same kind as Normal.
        /// </summary>
        UPC = Normal,
        EAN,
        /// <summary>
        /// Typed in NewBarcodePage; the same kind as EAN.
        /// </summary>
        LiquidCrystal = EAN
    }
}
