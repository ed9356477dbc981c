/// <summary>
///   A strongly-typed resource class, for looking up localized strings, etc.
/// </summary>
[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
internal sealed class StringResources {
    
    private static global::System.Resources.ResourceManager resourceMan;
    
    private static global::System.Globalization.CultureInfo resourceCulture;
    
    /// <summary>
    ///   Returns the cached ResourceManager instance used by this class.
    /// </summary>
    internal static global::System.Resources.ResourceManager GetResourceManager() {
        if (object.ReferenceEquals(resourceMan, null)) {
            global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("sessioninterfaces.StringResources", typeof(StringResources).Assembly);
            resourceMan = temp;
        }
        return resourceMan;
    }
    
    internal static global::System.Globalization.CultureInfo GetCulture() {
        return resourceCulture;
    }
    
    internal static void SetCulture(global::System.Globalization.CultureInfo value) {
        resourceCulture = value;
    }
    
    internal static string ResourceText01() {
        return GetResourceManager().GetString("ResourceText01", resourceCulture);
    }
    
    internal static string ResourceText02() {
        return GetResourceManager().GetString("ResourceText02", resourceCulture);
    }
    
    internal static string ResourceText03() {
        return GetResourceManager().GetString("ResourceText03", resourceCulture);
    }
    
    internal static string ResourceText04() {
        return GetResourceManager().GetString("ResourceText04", resourceCulture);
    }
    
    internal static string ResourceText05() {
        return GetResourceManager().GetString("ResourceText05", resourceCulture);
    }
    
    internal static string ResourceText06() {
        return GetResourceManager().GetString("ResourceText06", resourceCulture);
    }
    
    internal static string ResourceText07() {
        return GetResourceManager().GetString("ResourceText07", resourceCulture);
    }
    
    internal static string ResourceText08() {
        return GetResourceManager().GetString("ResourceText08", resourceCulture);
    }
    
    internal static global::System.Drawing.Bitmap ResourceImage01() {
        object obj = GetResourceManager().GetObject("ResourceImage01", resourceCulture);
        return ((global::System.Drawing.Bitmap)(obj));
    }
    
    internal static string ResourceText09() {
        return GetResourceManager().GetString("ResourceText09", resourceCulture);
    }
    
    internal static string ResourceText10() {
        return GetResourceManager().GetString("ResourceText10", resourceCulture);
    }
    
    internal static string ResourceText11() {
        return GetResourceManager().GetString("ResourceText11", resourceCulture);
    }
    
    internal static string ResourceText12() {
        return GetResourceManager().GetString("ResourceText12", resourceCulture);
    }
    
    internal static string ResourceText13() {
        return GetResourceManager().GetString("ResourceText13", resourceCulture);
    }
    
    internal static string ResourceText14() {
        return GetResourceManager().GetString("ResourceText14", resourceCulture);
    }
    
    internal static global::System.Drawing.Bitmap ResourceImage02() {
        object obj = GetResourceManager().GetObject("ResourceImage02", resourceCulture);
        return ((global::System.Drawing.Bitmap)(obj));
    }
    
    internal static string ResourceText15() {
        return GetResourceManager().GetString("ResourceText15", resourceCulture);
    }
    
    internal static string ResourceText16() {
        return GetResourceManager().GetString("ResourceText16", resourceCulture);
    }
    
    internal static string ResourceText17() {
        return GetResourceManager().GetString("ResourceText17", resourceCulture);
    }
    
    internal static string ResourceText18() {
        return GetResourceManager().GetString("ResourceText18", resourceCulture);
    }
    
    internal static string ResourceText19() {
        return GetResourceManager().GetString("ResourceText19", resourceCulture);
    }
    
    internal static string ResourceText20() {
        return GetResourceManager().GetString("Enterprise_Manager_msgScheduleServiceCannotBeStarted", resourceCulture);
    }
    
    internal static string ResourceText21() {
        return GetResourceManager().GetString("ResourceText21", resourceCulture);
    }
    
    internal static string ResourceText22() {
        return GetResourceManager().GetString("ResourceText22", resourceCulture);
    }
    
    internal static string ResourceText23() {
        return GetResourceManager().GetString("ResourceText23", resourceCulture);
    }
    
    internal static global::System.Drawing.Bitmap ResourceImage03() {
        object obj = GetResourceManager().GetObject("ResourceImage03", resourceCulture);
        return ((global::System.Drawing.Bitmap)(obj));
    }
    
    internal static string ResourceText24() {
        return GetResourceManager().GetString("ResourceText24", resourceCulture);
    }
    
    internal static string ResourceText25() {
        return GetResourceManager().GetString("ResourceText25", resourceCulture);
    }
    
    internal static global::System.Drawing.Bitmap ResourceImage04() {
        object obj = GetResourceManager().GetObject("ResourceImage04", resourceCulture);
        return ((global::System.Drawing.Bitmap)(obj));
    }
    
    internal static string ResourceText26() {
        return GetResourceManager().GetString("ResourceText26", resourceCulture);
    }
}
