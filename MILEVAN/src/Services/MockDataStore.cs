namespace MILEVAN.Services
{
    /// <summary>
    /// Registered at start; nothing reads from it.
    /// </summary>
    public class MockDataStore
    {
    }
}
