namespace MILEVAN.ViewModels
{
    /// <summary>
    /// Binding context of the item pages; nothing shown binds to it.
    /// </summary>
    public class ItemDetailViewModel
    {
    }
}
