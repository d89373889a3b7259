namespace BrivoRia.Shared.Models
{
    /// <summary>
    /// How a project collects what members consume or buy.
    /// </summary>
    public enum ConsumptionType
    {
        Consumption,
        Cigaret,
        Purchase,
        Diary,
        Process,
        ProofOfPurchase,
        ConsumptionJournal,
        PurchasedBasedBarcode,
        PurchasedBasedPhoto,
        /// <summary>
        /// A daily panel answered with one tap a day; the same kind as Cigaret.
        /// </summary>
        SimpleClick = Cigaret,
        /// <summary>
        /// A daily panel with a consumption question each day; the same kind as Consumption.
        /// </summary>
        Survey = Consumption
    }
}
