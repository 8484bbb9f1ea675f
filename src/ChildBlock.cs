/*
 * Holds the values decoded from one child block of a conversation index and renders them as
 * labelled lines for display and export.
 */
using System;
using System.Text;

public class ChildBlock
{
    public int ChildNo;
    public TimeSpan TimeDifference;
    public int Mode;
    public int RandomNo;
    public int SequenceCount;

    /// <summary>
    /// Every line ends with AppendLine's newline, so callers can append more text straight after
    /// the last line.
    /// </summary>
    public override string ToString()
    {
        StringBuilder returnStringBuilder = new StringBuilder();
        returnStringBuilder.AppendLine("Child No: " + ChildNo);
        returnStringBuilder.AppendLine("Time Difference: " + TimeDifference.ToString());
        returnStringBuilder.AppendLine("Mode: " + Mode);
        returnStringBuilder.AppendLine("Random No: " + RandomNo);
        returnStringBuilder.AppendLine("Sequence Count: " + SequenceCount);
        return returnStringBuilder.ToString();
    }
}
