namespace LANNOLOR.Amelia.Tools.InterpolationEngine
{
    /// <summary>
    ///     The network info.
    /// </summary>
    public class NetworkInfo
    {
    }
}
