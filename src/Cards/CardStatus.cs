/*
 * Lists three card states: alert, completed and unresolved.
 */
namespace Cards
{
    public enum CardStatus
    {
        Alert,
        Completed,
        Unresolved
    }
}
