namespace BrivoRia.Shared.Models
{
    /// <summary>
    /// The barcode format a project scans.
    /// </summary>
    public enum BarcodeType
    {
        Normal,
        UPC,
        EAN,
        LiquidCrystal
    }
}
