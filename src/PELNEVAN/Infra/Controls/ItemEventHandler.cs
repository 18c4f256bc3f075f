/*
 * Event signature that hands over the affected item itself instead of EventArgs.
 */
namespace PELNEVAN.Infra.Controls
{
    public delegate void ItemEventHandler<T>(object sender, T item);
}
