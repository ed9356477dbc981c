[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
internal sealed class Resources2 {
    
    private static global::System.Resources.ResourceManager resourceMan;
    
    private static global::System.Globalization.CultureInfo resourceCulture;
    
    internal static System.Resources.ResourceManager GetResourceManager() {
        if (object.ReferenceEquals(resourceMan, null)) {
            System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager(StringDecoder.DecodeString(-1679860516), typeof(Resources2).Assembly);
            resourceMan = temp;
        }
        return resourceMan;
    }
    internal static System.Globalization.CultureInfo GetResourceCulture() {
        return resourceCulture;
    }
    internal static void SetResourceCulture(global::System.Globalization.CultureInfo x) {
        resourceCulture = x;
    }
    internal static string GetResourceString01() {
        return GetResourceManager().GetString(StringDecoder.DecodeString(-1679860558), resourceCulture);
    }
    internal static string GetResourceString02() {
        return GetResourceManager().GetString(StringDecoder.DecodeString(-1679860596), resourceCulture);
    }
    internal static string GetResourceString03() {
        return GetResourceManager().GetString(StringDecoder.DecodeString(-1679860592), resourceCulture);
    }
    internal static string GetResourceString04() {
        return GetResourceManager().GetString(StringDecoder.DecodeString(-1679860611), resourceCulture);
    }
    internal static string GetResourceString05() {
        return GetResourceManager().GetString(StringDecoder.DecodeString(-1679860643), resourceCulture);
    }
    internal static string GetResourceString06() {
        return GetResourceManager().GetString(StringDecoder.DecodeString(-1679860699), resourceCulture);
    }
    internal static string GetResourceString07() {
        return GetResourceManager().GetString(StringDecoder.DecodeString(-1679860268), resourceCulture);
    }
    internal static string GetResourceString08() {
        return GetResourceManager().GetString(StringDecoder.DecodeString(-1679860427), resourceCulture);
    }
    internal static string GetResourceString09() {
        return GetResourceManager().GetString(StringDecoder.DecodeString(-1679860002), resourceCulture);
    }
    internal static string GetResourceString10() {
        return GetResourceManager().GetString(StringDecoder.DecodeString(-1679860181), resourceCulture);
    }
    internal static string GetResourceString11() {
        return GetResourceManager().GetString(StringDecoder.DecodeString(-1679859748), resourceCulture);
    }
    internal static string GetResourceString12() {
        return GetResourceManager().GetString(StringDecoder.DecodeString(-1679859865), resourceCulture);
    }
    internal static string GetResourceString13() {
        return GetResourceManager().GetString(StringDecoder.DecodeString(-1679859889), resourceCulture);
    }
    internal static string GetResourceString14() {
        return GetResourceManager().GetString(StringDecoder.DecodeString(-1679859886), resourceCulture);
    }
    internal static string GetResourceString15() {
        return GetResourceManager().GetString(StringDecoder.DecodeString(-1679867678), resourceCulture);
    }
    internal static string GetResourceString16() {
        return GetResourceManager().GetString(StringDecoder.DecodeString(-1679867704), resourceCulture);
    }
    internal static string GetResourceString17() {
        return GetResourceManager().GetString(StringDecoder.DecodeString(-1679867683), resourceCulture);
    }
    internal static string GetResourceString18() {
        return GetResourceManager().GetString(StringDecoder.DecodeString(-1679867741), resourceCulture);
    }
    internal static string GetResourceString19() {
        return GetResourceManager().GetString(StringDecoder.DecodeString(-1679867716), resourceCulture);
    }
    internal static string GetResourceString20() {
        return GetResourceManager().GetString(StringDecoder.DecodeString(-1679867770), resourceCulture);
    }
    internal static string GetResourceString21() {
        return GetResourceManager().GetString(StringDecoder.DecodeString(-1679867794), resourceCulture);
    }
    internal static string GetResourceString22() {
        return GetResourceManager().GetString(StringDecoder.DecodeString(-1679867788), resourceCulture);
    }
    internal static string GetResourceString23() {
        return GetResourceManager().GetString(StringDecoder.DecodeString(-1679867818), resourceCulture);
    }
    internal static string GetResourceString24() {
        return GetResourceManager().GetString(StringDecoder.DecodeString(-1679867844), resourceCulture);
    }
    internal static string GetResourceString25() {
        return GetResourceManager().GetString(StringDecoder.DecodeString(-1679867880), resourceCulture);
    }
    internal static string GetResourceString26() {
        return GetResourceManager().GetString(StringDecoder.DecodeString(-1679867421), resourceCulture);
    }
    internal static string GetResourceString27() {
        return GetResourceManager().GetString(StringDecoder.DecodeString(-1679867402), resourceCulture);
    }
    internal static string GetResourceString28() {
        return GetResourceManager().GetString(StringDecoder.DecodeString(-1679867425), resourceCulture);
    }
    internal static string GetResourceString29() {
        return GetResourceManager().GetString(StringDecoder.DecodeString(-1679867476), resourceCulture);
    }
    internal static string GetResourceString30() {
        return GetResourceManager().GetString(StringDecoder.DecodeString(-1679867510), resourceCulture);
    }
    internal static string GetResourceString31() {
        return GetResourceManager().GetString(StringDecoder.DecodeString(-1679867541), resourceCulture);
    }
    internal static string GetResourceString32() {
        return GetResourceManager().GetString(StringDecoder.DecodeString(-1679867574), resourceCulture);
    }
    internal static string GetResourceString33() {
        return GetResourceManager().GetString(StringDecoder.DecodeString(-1679867606), resourceCulture);
    }
    internal static string GetResourceString34() {
        return GetResourceManager().GetString(StringDecoder.DecodeString(-1679867594), resourceCulture);
    }
    internal static string GetResourceString35() {
        return GetResourceManager().GetString(StringDecoder.DecodeString(-1679867626), resourceCulture);
    }
    internal static string GetResourceString36() {
        return GetResourceManager().GetString(StringDecoder.DecodeString(-1679867140), resourceCulture);
    }
    internal static string GetResourceString37() {
        return GetResourceManager().GetString(StringDecoder.DecodeString(-1679867173), resourceCulture);
    }
    internal static string GetResourceString38() {
        return GetResourceManager().GetString(StringDecoder.DecodeString(-1679867227), resourceCulture);
    }
    internal static string GetResourceString39() {
        return GetResourceManager().GetString(StringDecoder.DecodeString(-1679867252), resourceCulture);
    }
    internal static string GetResourceString40() {
        return GetResourceManager().GetString(StringDecoder.DecodeString(-1679867246), resourceCulture);
    }
    internal static string GetResourceString41() {
        return GetResourceManager().GetString(StringDecoder.DecodeString(-1679867268), resourceCulture);
    }
    internal static string GetResourceString42() {
        return GetResourceManager().GetString(StringDecoder.DecodeString(-1679867314), resourceCulture);
    }
    internal static string GetResourceString43() {
        return GetResourceManager().GetString(StringDecoder.DecodeString(-1679867352), resourceCulture);
    }
    internal static string GetResourceString44() {
        return GetResourceManager().GetString(StringDecoder.DecodeString(-1679867383), resourceCulture);
    }
    internal static string GetResourceString45() {
        return GetResourceManager().GetString(StringDecoder.DecodeString(-1679867374), resourceCulture);
    }
    internal static string GetResourceString46() {
        return GetResourceManager().GetString(StringDecoder.DecodeString(-1679866907), resourceCulture);
    }
    internal static string GetResourceString47() {
        return GetResourceManager().GetString(StringDecoder.DecodeString(-1679866932), resourceCulture);
    }
    internal static string GetResourceString48() {
        return GetResourceManager().GetString(StringDecoder.DecodeString(-1679866966), resourceCulture);
    }
    internal static string GetResourceString49() {
        return GetResourceManager().GetString(StringDecoder.DecodeString(-1679866960), resourceCulture);
    }
    internal static string GetResourceString50() {
        return GetResourceManager().GetString(StringDecoder.DecodeString(-1679866978), resourceCulture);
    }
    internal static string GetResourceString51() {
        return GetResourceManager().GetString(StringDecoder.DecodeString(-1679867009), resourceCulture);
    }
    internal static string GetResourceString52() {
        return GetResourceManager().GetString(StringDecoder.DecodeString(-1679867044), resourceCulture);
    }
    internal static string GetResourceString53() {
        return GetResourceManager().GetString(StringDecoder.DecodeString(-1679867074), resourceCulture);
    }
    internal static string GetResourceString54() {
        return GetResourceManager().GetString(StringDecoder.DecodeString(-1679867112), resourceCulture);
    }
    internal static string GetResourceString55() {
        return GetResourceManager().GetString(StringDecoder.DecodeString(-1679866644), resourceCulture);
    }
}
