/*
 * Declares a handler signature that takes a sender object and an EkUDFEventArgs.
 */
namespace EkFunc
{
    public delegate void EkUDFOnCalculate(
        object Sender,
        EkUDFEventArgs e
        );
}
