#pragma warning disable 1591

namespace ShowMeTheXAML {
    
    
    /// <summary>
    /// XamlDictionary
    /// </summary>
    public static class XamlDictionary {
        static XamlDictionary()
        {
        }
    }
}
#pragma warning restore 1591
