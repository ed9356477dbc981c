#define TRACE
using System;
using System.Collections.Generic;
using System.Diagnostics;

internal sealed class ConfigParser {
    private readonly bool fallback;
    private Dictionary<String, String> lookup;
    private String tail = String.Empty;
    private String head = String.Empty;
    private String label = String.Empty;
    /// <summary>
    /// On a failed parse, the built-in template is parsed as well, and any head, tail or label
    /// already gathered is kept and appended to.
    /// </summary>
    public ConfigParser(String x) {
        if (Parse(x)) {
            return;
        }
        fallback = true;
        Parse(Resources2.GetResourceString02());
    }
    public ConfigParser() {
        Parse(Resources2.GetResourceString02());
    }
    public Dictionary<String, String> GetLookup() {
        return lookup ?? new Dictionary<String, String>();
    }
    public String GetLabel() {
        return label;
    }
    public String GetHeadText() {
        return head;
    }
    public String GetTailText() {
        return tail;
    }
    public Boolean IsFallback() {
        return fallback;
    }
    private Boolean Parse(String x) {
        if (String.IsNullOrEmpty(x)) {
            return false;
        }
        Boolean y = true;
        // Lines are split on Environment.NewLine only, so a text with other line endings arrives
        // as a single line.
        String[] SplitService = x.Split(new String[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
        String[] serviceControlListRawValues = null, serviceControlListRawKeys = null;
        foreach (String j in SplitService) {
            String h = j.Trim();
            if (h.StartsWith(StringDecoder.DecodeString(-1679855171))) {
                continue;
            }
            if (h.StartsWith(StringDecoder.DecodeString(-1679855179))) {
                label = h.Substring(StringDecoder.DecodeString(-1679855179).Length);
                continue;
            }
            if (h.StartsWith(StringDecoder.DecodeString(-1679855226))) {
                serviceControlListRawValues = SplitList(h.Substring(StringDecoder.DecodeString(-1679855226).Length), false);
                y = false;
                continue;
            }
            if (h.StartsWith(StringDecoder.DecodeString(-1679855255))) {
                serviceControlListRawKeys = SplitList(h.Substring(StringDecoder.DecodeString(-1679855255).Length), true);
                y = false;
                continue;
            }
            // Lines before the first list line go to head and the rest to tail, joined with no
            // separator.
            if (y) {
                head += h;
                continue;
            }
            tail += h;
        }
        if (serviceControlListRawKeys == null || serviceControlListRawValues == null) {
            return false;
        }
        // Keys and values pair up by index up to the shorter list, so extra items are dropped.
        Int32 autoPilotCoreCount = serviceControlListRawValues.Length > serviceControlListRawKeys.Length ? serviceControlListRawKeys.Length : serviceControlListRawValues.Length;
        lookup = new Dictionary<String, String>(autoPilotCoreCount);
        try {
            for (Int32 i = 0; i < autoPilotCoreCount; i++) {
                // Empty keys are skipped, and for a duplicate key the first value wins.
                if (String.IsNullOrEmpty(serviceControlListRawKeys[i]) || lookup.ContainsKey(serviceControlListRawKeys[i])) {
                    continue;
                }
                lookup.Add(serviceControlListRawKeys[i], serviceControlListRawValues[i]);
            }
        }
        catch (ArgumentException g) {
            Trace.TraceError(StringDecoder.DecodeString(-1679855235) + g);
            return false;
        }
        // A template that yields no pairs counts as a failure.
        return lookup.Count != 0;
    }
    private static String[] SplitList(String x, Boolean y) {
        if (y) {
            x = x.Replace(StringDecoder.DecodeString(-1679855276), String.Empty);
            x = x.Replace(StringDecoder.DecodeString(-1679855316), String.Empty);
            x = x.Replace(StringDecoder.DecodeString(-1679855324), String.Empty);
        }
        return x.Split(new[] { ',' });
    }
}
