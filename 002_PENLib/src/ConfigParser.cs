/*
 * Parses a line-based template into a head text, a tail text, a label and a key-to-value lookup,
 * with TRACE defined so the parse-failure report via Trace.TraceError is compiled in. The
 * text-taking constructor parses that text first and, if it fails, parses a string from Resources2
 * and sets the fallback flag. Parse sorts trimmed lines by four prefixes from StringDecoder and
 * pairs keys with values by position.
 */
#define TRACE
using System;
using System.Collections.Generic;
using System.Diagnostics;

internal sealed class ConfigParser {
    /// <summary>
    /// True only when the text given to the constructor failed to parse and the resource text was
    /// parsed instead.
    /// </summary>
    private readonly bool fallback;
    /// <summary>
    /// Stays null until a parse finds both a key list and a value list; GetLookup hands out an
    /// empty dictionary in that case.
    /// </summary>
    private Dictionary<String, String> lookup;
    private String tail = String.Empty;
    private String head = String.Empty;
    private String label = String.Empty;
    public ConfigParser(String templateText) {
        if (Parse(templateText)) {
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
    private Boolean Parse(String text) {
        if (String.IsNullOrEmpty(text)) {
            return false;
        }
        Boolean inHead = true;
        // Splits on Environment.NewLine only, so where that is "\r\n", lines separated by a bare
        // "\n" stay together as one line.
        String[] lines = text.Split(new String[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
        String[] values = null, keys = null;
        foreach (String rawLine in lines) {
            String line = rawLine.Trim();
            if (line.StartsWith(StringDecoder.DecodeString(-1679855171))) {
                continue;
            }
            if (line.StartsWith(StringDecoder.DecodeString(-1679855179))) {
                label = line.Substring(StringDecoder.DecodeString(-1679855179).Length);
                continue;
            }
            if (line.StartsWith(StringDecoder.DecodeString(-1679855226))) {
                values = SplitList(line.Substring(StringDecoder.DecodeString(-1679855226).Length), false);
                inHead = false;
                continue;
            }
            if (line.StartsWith(StringDecoder.DecodeString(-1679855255))) {
                keys = SplitList(line.Substring(StringDecoder.DecodeString(-1679855255).Length), true);
                inHead = false;
                continue;
            }
            // Lines seen before any key or value list go to head, all later ones to tail,
            // concatenated with no separator.
            if (inHead) {
                head += line;
                continue;
            }
            tail += line;
        }
        if (keys == null || values == null) {
            return false;
        }
        // Pairs are matched by index and the shorter list wins, so 5 keys and 3 values give 3
        // pairs and the last two keys are dropped.
        Int32 pairCount = values.Length > keys.Length ? keys.Length : values.Length;
        lookup = new Dictionary<String, String>(pairCount);
        try {
            for (Int32 i = 0; i < pairCount; i++) {
                // Empty keys are skipped, and for a repeated key the first value is kept.
                if (String.IsNullOrEmpty(keys[i]) || lookup.ContainsKey(keys[i])) {
                    continue;
                }
                lookup.Add(keys[i], values[i]);
            }
        }
        catch (ArgumentException ex) {
            Trace.TraceError(StringDecoder.DecodeString(-1679855235) + ex);
            return false;
        }
        // Parsing only counts as a success if at least one pair was stored.
        return lookup.Count != 0;
    }
    /// <summary>
    /// Key lists have three substrings removed before splitting on commas, while value lists are
    /// split as they are; neither is trimmed.
    /// </summary>
    private static String[] SplitList(String list, Boolean isKeyList) {
        if (isKeyList) {
            list = list.Replace(StringDecoder.DecodeString(-1679855276), String.Empty);
            list = list.Replace(StringDecoder.DecodeString(-1679855316), String.Empty);
            list = list.Replace(StringDecoder.DecodeString(-1679855324), String.Empty);
        }
        return list.Split(new[] { ',' });
    }
}
