/*
 * Parses a conversation index string, given as hex or Base64, into a header timestamp, a GUID and
 * a list of child blocks. The constructor normalizes the text and detects its encoding, converting
 * Base64 to hex. It then reads the header from the first 44 hex characters and treats each
 * following group of 10 as one child. All parsing works on that hex string, and invalid input
 * makes the constructor throw, so any constructed object has a parsed header.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;


namespace RalreRen.Conversation_Index_Parser
{
    public class ConversationIndex
    {
        #region Fields and Properties

        //Properties
        public string OriginalConversationIndexString { get; private set; }
        public string NormalizedConversationIndexString { get; private set; }
        public ConversationIndexEncoding OriginalEncoding { get; private set; }

        public DateTime HeaderDate { get; private set; }
        public Guid HeaderGUID { get; private set; }

        /// <summary>
        /// Returns the internal list itself, so callers that modify its ChildBlock objects change
        /// this index's data, as ResultsWindow does.
        /// </summary>
        public List<ChildBlock> Children
        {
            get
            {
                return _children;
            }
        }
        public int NumberOfChildren { get; private set; }

        //Fields
        private string _conversationIndexString = string.Empty;
        private List<ChildBlock> _children = new List<ChildBlock>();

        public enum ConversationIndexEncoding { Hex, Base64, Unknown }

        #endregion

        #region Constructor
        public ConversationIndex(string ConversationIndexString)
        {
            OriginalConversationIndexString = ConversationIndexString;
            NormalizedConversationIndexString = CleanConversationIndexString(ConversationIndexString);
            OriginalEncoding = DetectEncoding(NormalizedConversationIndexString);

            if (OriginalEncoding == ConversationIndexEncoding.Hex)
            {
                _conversationIndexString = NormalizedConversationIndexString;
            }
            else if (OriginalEncoding == ConversationIndexEncoding.Base64)
            {
                _conversationIndexString = Base64toHex(NormalizedConversationIndexString);
            }
            else
            {
                throw new Exception("Invalid Conversation Index");
            }

            parseHeader(_conversationIndexString);
            // Integer division drops a trailing partial group: 64 hex characters give (64 - 44) /
            // 10 = 2 children, and 68 characters also give 2. A string shorter than 44 characters
            // already fails in parseHeader.
            NumberOfChildren = (_conversationIndexString.Length - 44) / 10;
            if (NumberOfChildren > 0)
            {
                populateChildren(_conversationIndexString);
            }
            

        }
        #endregion

        #region Methods
        private void parseHeader(string ConversationIndexString)
        {
            //Parse the first 44 characters of the conversation index
            HeaderDate = DateTime.FromFileTimeUtc(Convert.ToInt64(ConversationIndexString.Substring(0, 12).PadRight(16, '0'), 16));
            // A header earlier than 1980 is treated as a sign that the input is not a real index.
            if (HeaderDate < new DateTime(1980, 1, 1))
            {
                throw new Exception("Invalid Conversation Index");
            }
            // Characters 12 to 43 are passed to the Guid constructor as a 32-digit hex string.
            HeaderGUID = new Guid(ConversationIndexString.Substring(12, 32));
        }

        private void populateChildren(string ConversationIndexString)
        {
            for (int p = 0; p < NumberOfChildren; p++)
            {
                ChildBlock MyChild = new ChildBlock();
                MyChild.ChildNo = p + 1;
                // Each child is 10 hex characters (40 bits). Padding the binary form to 40 digits
                // keeps leading zero bits, so fixed positions can be sliced: bit 0 is the mode,
                // bits 1-31 the time difference, bits 32-35 the random number and bits 36-39 the
                // sequence count.
                string MyChildBinary = Convert.ToString(Convert.ToInt64(ConversationIndexString.Substring(44 + (10 * p), 10), 16), 2).PadLeft(40, '0');
                MyChild.Mode = Convert.ToInt32(MyChildBinary.Substring(0, 1));
                MyChild.RandomNo = Convert.ToInt32(MyChildBinary.Substring(32, 4), 2);
                MyChild.SequenceCount = Convert.ToInt32(MyChildBinary.Substring(36, 4), 2);
                string BinaryChildTime = string.Empty;

                //Calculate the amount of time to add
                if (MyChild.Mode == 0)
                {
                    // Mode 0 puts 18 zero bits after the 31-bit field in a 64-bit value, so a
                    // field value of 1 is 262144 ticks of 100 ns, about 26 ms.
                    BinaryChildTime = new string('0', 15) + MyChildBinary.Substring(1, 31) + new string('0', 18);
                }
                else if (MyChild.Mode == 1)
                {
                    // Mode 1 shifts by 23 bits instead, so a field value of 1 is 8388608 ticks,
                    // about 0.84 seconds, which trades precision for range.
                    BinaryChildTime = new string('0', 10) + MyChildBinary.Substring(1, 31) + new string('0', 23);
                }
                else
                {
                    throw new Exception("Unexpected child mode");
                }

                // Subtracting the FILETIME epoch turns the tick count into a TimeSpan of that many
                // 100 ns ticks.
                MyChild.TimeDifference = DateTime.FromFileTimeUtc(Convert.ToInt64(BinaryChildTime, 2)) - DateTime.FromFileTimeUtc(0);
                _children.Add(MyChild);
            }
        }

        private string CleanConversationIndexString(string ConversationIndexString)
        {
            //Remove spaces
            string NormalizedConversationString = ConversationIndexString.Replace(" ", string.Empty);

            //Remove leading and trailing whitespace
            NormalizedConversationString = NormalizedConversationString.Trim();

            return NormalizedConversationString;
        }

        private ConversationIndexEncoding DetectEncoding(string ConversationIndexString)
        {
            ConversationIndexEncoding returnEncoding = ConversationIndexEncoding.Unknown;

            //Check for hex values first since they are easier to identify.
            if (ConversationIndexString.Length >= 44 && (ConversationIndexString.Length - 44) % 10 == 0)
            {
                if (Regex.IsMatch(ConversationIndexString, @"\A\b[0-9a-fA-F]+\b\Z")
)
                {
                    returnEncoding = ConversationIndexEncoding.Hex;
                    return returnEncoding;
                }
            }

            //If the data is a multiple of 4 long, we should be good to check for base64 data.
            if (ConversationIndexString.Length % 4 == 0 && Regex.IsMatch(ConversationIndexString, "^[a-zA-Z0-9\\+/]*={0,3}$"))
            {
                returnEncoding = ConversationIndexEncoding.Base64;
            }

            return returnEncoding;

        }

        private string Base64toHex(string Base64String)
        {
            //this function does not check for errors
            string returnstring = string.Empty;
            // Decoding errors surface as exceptions from Convert.FromBase64String and propagate
            // out of the constructor.
            Byte[] bytearray = Convert.FromBase64String(Base64String);
            foreach (Byte b in bytearray)
            {
                // Each byte becomes two uppercase hex digits, so n bytes give 2n characters and
                // the same header and child offsets apply as for hex input.
                returnstring += b.ToString("X2");
            }

            return returnstring;
        }

        #endregion
    }
}
