/*
 * Shows and saves a report on one parsed conversation index. The constructor keeps the index and
 * fills the window at once. PopulateReport writes the header fields to labels and one list entry
 * per child. ExportReport builds the same content as text and writes it to a file chosen through
 * Button_Click. Both walk the children in order, adding each TimeDifference to a running timestamp
 * that starts at HeaderDate. MenuItem_Click edits the shared index in place, so later views and
 * exports show the changed value.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Conversation_Index_Parser.Properties;
using RalreRen.Conversation_Index_Parser;
using System.IO;
using Microsoft.Win32;



namespace Conversation_Index_Parser
{
    /// <summary>
    /// Interaction logic for ResultsWindow.xaml
    /// </summary>
    public partial class ResultsWindow : Window
    {
        ConversationIndex _activeConversationIndex;

        public ResultsWindow(ConversationIndex ActiveConversationIndex)
        {
            InitializeComponent();
            _activeConversationIndex = ActiveConversationIndex;
            PopulateReport(this._activeConversationIndex);
        }

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (lvChildren.SelectedItems.Count > 0)
            {
                // The list's selected index is used directly as the Children index. This holds
                // because PopulateReport clears the list and adds one entry per child in Children
                // order.
                ChildBlock MyChild = this._activeConversationIndex.Children[lvChildren.SelectedIndex];
                // Flipping the sign turns a forward step into a backward one. For example, +2s
                // becomes -2s, which moves this child's calculated timestamp and every later one
                // 4s earlier.
                MyChild.TimeDifference = -MyChild.TimeDifference;
                PopulateReport(this._activeConversationIndex);
            }
        }

        private void PopulateReport(ConversationIndex MyConvIndex)
        {
            // The report date uses a 12-hour clock with AM/PM, unlike the 24-hour format with
            // seven fractional digits used for the index timestamps.
            lblReportDate.Text = DateTime.UtcNow.ToString("MM/dd/yyyy hh:mm:ss tt (UTC)");
            lblConversationIndex.Text = MyConvIndex.NormalizedConversationIndexString;
            lblHeaderTimestamp.Text = MyConvIndex.HeaderDate.ToString("MM/dd/yyyy HH:mm:ss.fffffff (UTC)");
            lblHeaderGUID.Text = MyConvIndex.HeaderGUID.ToString();
            lblNumberOfChildren.Text = MyConvIndex.NumberOfChildren.ToString();

            // Clearing first keeps list positions aligned with Children indexes each time the
            // report is rebuilt.
            lvChildren.Items.Clear();
            DateTime MyDateTime = MyConvIndex.HeaderDate;
            foreach (ChildBlock MyChild in MyConvIndex.Children)
            {
                // Timestamps are cumulative: with a header of 12:00:00 and differences of 1s then
                // 2s, the children show 12:00:01 and 12:00:03.
                MyDateTime = MyDateTime.Add(MyChild.TimeDifference);
                lvChildren.Items.Add(MyChild + "Calculated Timestamp: " + MyDateTime.ToString("MM/dd/yyyy HH:mm:ss.fffffff (UTC)" + Environment.NewLine));
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
            dlg.FileName = ""; // Default file name
            dlg.DefaultExt = ".txt"; // Default file extension
            dlg.Filter = "Text documents|*.txt"; // Filter files by extension
            // ShowDialog returns a nullable bool, so only an explicit true leads to a save; false
            // or null (cancel) does nothing.
            bool? result = dlg.ShowDialog();
            string fileName;
            if (result == true)
            {
                // Save document
                fileName = dlg.FileName;
                ExportReport(fileName);
            }
        }

        private void ExportReport(string ExportPath)
        {
            StringBuilder MyStringBuilder = new StringBuilder();
            MyStringBuilder.AppendLine("Report Date: " + DateTime.UtcNow.ToString("MM/dd/yyyy hh:mm:ss tt (UTC)"));
            MyStringBuilder.AppendLine("Conversation Index: " + this._activeConversationIndex.NormalizedConversationIndexString);
            MyStringBuilder.AppendLine("Header Timestamp: " + this._activeConversationIndex.HeaderDate.ToString("MM/dd/yyyy HH:mm:ss.fffffff (UTC)"));            
            MyStringBuilder.AppendLine("GUID: " + this._activeConversationIndex.HeaderGUID.ToString());
            MyStringBuilder.AppendLine("Number of Children: " + this._activeConversationIndex.NumberOfChildren.ToString());
            MyStringBuilder.AppendLine();            

            DateTime MyDateTime = this._activeConversationIndex.HeaderDate;
            foreach (ChildBlock MyChild in this._activeConversationIndex.Children)
            {
                MyDateTime = MyDateTime.Add(MyChild.TimeDifference);
                MyStringBuilder.AppendLine(MyChild.ToString() + "Calculated Timestamp: " + MyDateTime.ToString("MM/dd/yyyy HH:mm:ss.fffffff (UTC)"));
                MyStringBuilder.AppendLine();
            }

            // Passing false overwrites any existing file rather than appending, and the report is
            // written as UTF-8.
            using (StreamWriter MyStreamWriter = new StreamWriter(ExportPath, false, System.Text.Encoding.UTF8))
            {
                MyStreamWriter.Write(MyStringBuilder.ToString());
                MyStreamWriter.Flush();
                MyStreamWriter.Close();
            }
            MessageBox.Show("Report Saved", "Done");
        }

    }
}
