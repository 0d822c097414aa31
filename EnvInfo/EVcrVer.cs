namespace EnvInfo
{
    /// <summary>
    /// The Visual C++ Runtime family that DetectVCR found.
    /// </summary>
    public enum EVcrVer
    {
        none,
        v2015,
        v2017,
        v2019_or_newer
    }
}
