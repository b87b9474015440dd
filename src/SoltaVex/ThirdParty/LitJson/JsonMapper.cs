namespace SoltaVex.ThirdParty.LitJson
{
    /// <summary>
    /// The vendored name for the LitJson package's JsonMapper.
    /// </summary>
    public static class JsonMapper
    {
        public static string ToJson(object obj) { return global::LitJson.JsonMapper.ToJson(obj); }
    }
}
