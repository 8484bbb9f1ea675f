using System;
using System.Windows;
using RalreRen.Conversation_Index_Parser;

namespace Conversation_Index_Parser
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ConversationIndex MyConversationIndex = new ConversationIndex(txtConversationIndex.Text);
                new ResultsWindow(MyConversationIndex).Show();
            }
            catch (Exception ex)
            {
                // The main window stays open so the user can correct the index and try again.
                MessageBox.Show(ex.Message, "Error");
            }
        }
    }
}
