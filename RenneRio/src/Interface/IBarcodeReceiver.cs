/*
 * Callback contract for a barcode result, shaped like an event handler that takes a sender and a
 * string.
 */
namespace RenneRio.Interface
{
    public interface IBarcodeReceiver
    {
        void BarcodePage_BarcodeResult(object sender, string e);
    }
}
