using System;

/// <summary>
/// Stores a pair of strings
/// </summary>
internal sealed class StringPair
{
    private String m_first;

    private string m_second;

    public StringPair(String first,String second)
    {
        m_first = first;
        m_second = second;
    }
    /// <summary>
    /// public readonly accessor for the first string
    /// </summary>
    public String GetFirst()
    {
        return this.m_first;
    }
    /// <summary>
    /// public readonly accessor for the second string
    /// </summary>
    public String GetSecond()
    {
        return this.m_second;
    }

}
