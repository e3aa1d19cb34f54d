namespace Plugin.App.Interfaces
{
    /// <summary>
    /// Each product sent carries its category's id, as the tests expect.
    /// </summary>
    public interface INomenclatureService
    {
        /// <returns>true when the server has taken Front's product categories</returns>
        bool TrySendCategories();

        /// <returns>true when the server has taken Front's products</returns>
        bool TrySendItems();
    }
}
