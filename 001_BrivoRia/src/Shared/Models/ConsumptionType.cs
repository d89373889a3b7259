namespace BrivoRia.Shared.Models
{
    /// <summary>
    /// How a project collects what members consume or buy.
    /// </summary>
    public enum ConsumptionType
    {
        Consumption,
        Cigaret,
        SimpleClick,
        Survey,
        Purchase,
        Diary,
        Process,
        ProofOfPurchase,
        ConsumptionJournal,
        PurchasedBasedBarcode,
        PurchasedBasedPhoto
    }
}
