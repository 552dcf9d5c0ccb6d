/*
 * Signature for handlers that receive RenameEventArgs from a sender.
 */
namespace PritaRo.Misc
{
    public delegate void RenameEventHandler(object sender, RenameEventArgs e);
}
