namespace SoltaVex.Services.Debugging
{
    /// <summary>
    /// The services' logging, passed on to Unity's console.
    /// </summary>
    public static class Debug
    {
        public static void LogError(string message)
        {
            UnityEngine.Debug.LogError(message);
        }
    }
}
