/*
 * Tests build conversation indexes from known parts and check that ConversationIndex decodes them
 * back, from both hex text and base64. MakeIndex assembles a header time, the GUID and two child
 * blocks, and AssertParsed checks every decoded field against those same inputs. Other tests cover
 * refused input and parsing under a culture with a non-Gregorian calendar.
 */
using System;
using System.Globalization;
using RalreRen.Conversation_Index_Parser;
using Xunit;

public class ConversationIndexTests
{
    // A header time whose low 16 bits are zero, since the index keeps only the top 6 bytes.
    static readonly long HeaderFileTime = (new DateTime(2026, 12, 13, 10, 20, 30, DateTimeKind.Utc).ToFileTimeUtc() >> 16) << 16;
    static readonly Guid HeaderGuid = new Guid("5d1f3a2b-9c4e-4f6a-8b7d-0e1f2a3b4c5d");

    // Child bits: mode (1), time delta (31), random number (4), sequence count (4).
    static string Child(long Mode, long Delta, long RandomNo, long SequenceCount)
    {
        // The 40 bits print as ten hex digits; for example Child(0, 1000, 5, 3) is 1000·256 + 5·16
        // + 3 = 256083, which gives "000003E853".
        return ((Mode << 39) | (Delta << 8) | (RandomNo << 4) | SequenceCount).ToString("X10");
    }

    static string MakeIndex(long FileTime)
    {
        // The layout is 12 hex digits of time, 32 digits of the GUID in "N" form, then two
        // ten-digit child blocks, with spaces that the hex path must ignore.
        return FileTime.ToString("X16").Substring(0, 12) + " " + HeaderGuid.ToString("N") + " " + Child(0, 1000, 5, 3) + " " + Child(1, 7, 9, 12);
    }

    static void AssertParsed(ConversationIndex MyConvIndex)
    {
        Assert.Equal(DateTime.FromFileTimeUtc(HeaderFileTime), MyConvIndex.HeaderDate);
        Assert.Equal(HeaderGuid, MyConvIndex.HeaderGUID);
        Assert.Equal(2, MyConvIndex.NumberOfChildren);
        Assert.Equal(2, MyConvIndex.Children.Count);

        ChildBlock First = MyConvIndex.Children[0];
        Assert.Equal(new[] { 1, 0, 5, 3 }, new[] { First.ChildNo, First.Mode, First.RandomNo, First.SequenceCount });
        // Mode 0 scales the delta by 2^18 ticks, while the mode 1 child below expects 2^23, so the
        // mode picks the shift; ChildNo counts from 1.
        Assert.Equal(TimeSpan.FromTicks(1000L << 18), First.TimeDifference);

        ChildBlock Second = MyConvIndex.Children[1];
        Assert.Equal(new[] { 2, 1, 9, 12 }, new[] { Second.ChildNo, Second.Mode, Second.RandomNo, Second.SequenceCount });
        Assert.Equal(TimeSpan.FromTicks(7L << 23), Second.TimeDifference);
    }

    [Fact]
    public void ParsesHexWithSpaces()
    {
        // Leading spaces and a trailing CRLF around the hex are accepted.
        ConversationIndex MyConvIndex = new ConversationIndex("  " + MakeIndex(HeaderFileTime) + "\r\n");

        Assert.Equal(ConversationIndex.ConversationIndexEncoding.Hex, MyConvIndex.OriginalEncoding);
        AssertParsed(MyConvIndex);
        string NewLine = Environment.NewLine;
        Assert.Equal("Child No: 1" + NewLine + "Time Difference: " + TimeSpan.FromTicks(1000L << 18) + NewLine + "Mode: 0" + NewLine
            + "Random No: 5" + NewLine + "Sequence Count: 3" + NewLine, MyConvIndex.Children[0].ToString());
    }

    [Fact]
    public void ParsesBase64()
    {
        // The spaces are removed first because Convert.FromHexString accepts only hex digits.
        string Base64 = Convert.ToBase64String(Convert.FromHexString(MakeIndex(HeaderFileTime).Replace(" ", "")));

        ConversationIndex MyConvIndex = new ConversationIndex(Base64);

        Assert.Equal(ConversationIndex.ConversationIndexEncoding.Base64, MyConvIndex.OriginalEncoding);
        AssertParsed(MyConvIndex);
    }

    [Fact]
    public void RefusesBadInput()
    {
        Assert.Equal("Invalid Conversation Index", Assert.Throws<Exception>(() => new ConversationIndex("not an index!")).Message);
        long FileTime1970 = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).ToFileTimeUtc();
        // A well-formed index whose header time is in 1970 is refused with the same message as
        // text that is not an index at all.
        Assert.Equal("Invalid Conversation Index", Assert.Throws<Exception>(() => new ConversationIndex(MakeIndex(FileTime1970))).Message);
        // Malformed base64 and an empty box also throw, so the main window shows a message.
        Assert.Throws<FormatException>(() => new ConversationIndex("AAAAA==="));
        Assert.ThrowsAny<Exception>(() => new ConversationIndex(""));
    }

    [Fact]
    public void HeaderCheckIgnoresCulture()
    {
        CultureInfo OriginalCulture = CultureInfo.CurrentCulture;
        try
        {
            // fa-IR uses the Persian calendar by default, and the decoded fields must still match.
            CultureInfo.CurrentCulture = new CultureInfo("fa-IR");
            AssertParsed(new ConversationIndex(MakeIndex(HeaderFileTime)));
        }
        finally
        {
            // The culture is restored in finally so that later tests on this thread keep the
            // original culture.
            CultureInfo.CurrentCulture = OriginalCulture;
        }
    }
}
