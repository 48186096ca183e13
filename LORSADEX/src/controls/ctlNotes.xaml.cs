/*
 * Notes editor wrapped around ctlNotesTextBox. NotesText reads and writes the box's text,
 * returning empty for blank text. InsertFile and SaveFile both build a path under the notes
 * settings directory plus a subfolder, creating that directory first. InsertFile reads a saved
 * file and inserts its text at the caret, doing nothing if the file is missing. SaveFile writes
 * the current notes after confirming any overwrite. Focus given to the control is forwarded to the
 * text box.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using drabetia.share.utils;

namespace lorsadex.controls
{
    /// <summary>
    /// Interaction logic for ctlNotes.xaml
    /// </summary>
    public partial class ctlNotes : UserControl
    {
        public ctlNotes()
        {
            InitializeComponent();

            // The control binds against its own properties.
            this.DataContext = this;
        }


        public string NotesText
        {
            get
            {
                // Whitespace-only text reads back as empty; "  \n" gives "".
                if (!string.IsNullOrWhiteSpace(ctlNotesTextBox.Text))
                {
                    return ctlNotesTextBox.Text;
                }
                return String.Empty;
            }
            set
            {
                ctlNotesTextBox.Text = value;
                // The caret moves to the end of the new text, or to 0 when it is blank.
                ctlNotesTextBox.CaretIndex = string.IsNullOrWhiteSpace(ctlNotesTextBox.Text)? 0:ctlNotesTextBox.Text.Length;
            }
        }

 
        /// <summary>
        /// Maps ".txt" to DataFormats.Text. ".xaml", any other extension, and an empty or null name
        /// all map to DataFormats.Xaml. The name is lower-cased first, so ".TXT" also matches.
        /// </summary>
        string ParseFormatFromExt(string filename)
        {
            string fileExtension = "";

            //default format
            if (!string.IsNullOrEmpty(filename))
            {
                switch (System.IO.Path.GetExtension(filename.ToLower()))
                {
                    case ".txt":
                        fileExtension = DataFormats.Text;
                        break;
                    case ".xaml":
                        fileExtension = DataFormats.Xaml;
                        break;
                }
            }

            if (string.IsNullOrEmpty(fileExtension))
            {
                fileExtension = DataFormats.Xaml;
            }
            return fileExtension;
        }

        public void InsertFile(string subPath, string FileName)
        {
            string fileSave = CBaseDir.BuildPath(CGlobalsLORSADEX.DirLORSADEX.DirSettingsNotes, subPath);
            // Ensures the directory exists, even on this read-only path, before the file name is
            // joined on.
            CBaseDir.VerifyPathExist(fileSave);
            fileSave = CBaseDir.BuildPath(fileSave, FileName);

            // A missing file is a silent no-op.
            if (!File.Exists(fileSave))
            {
                return;
            }

            using(var mb = new CMyBuf(fileSave))
            {
                var strText = mb.ToString();
                if (!string.IsNullOrWhiteSpace(strText))
                {
                    // The caret is captured first because replacing Text resets it. With the caret
                    // at 4 and a 10-character file, the caret ends at 14, right after the inserted
                    // text.
                    int intCaret                = ctlNotesTextBox.CaretIndex;
                    ctlNotesTextBox.Text        = ctlNotesTextBox.Text.Insert(ctlNotesTextBox.CaretIndex, strText);
                    ctlNotesTextBox.CaretIndex  = intCaret + strText.Length;
                }
            }

 
        }

        public void SaveFile(string subPath, string FileName)
        {
            string fileSave = CBaseDir.BuildPath(CGlobalsLORSADEX.DirLORSADEX.DirSettingsNotes, subPath);
            CBaseDir.VerifyPathExist(fileSave);
            fileSave = CBaseDir.BuildPath(fileSave, FileName);

            if (File.Exists(fileSave))
            {
                // No is the default button, so pressing Enter keeps the existing file.
                var result = MessageBox.Show(
                    "File Exist. \nDo you want to overwrite?",
                    "Overwrite File",
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Question,
                    MessageBoxResult.No
                    );
                if (result != MessageBoxResult.Yes)
                {
                    return;
                }
            }
            // save the file
            using (var mb = new CMyBuf())
            {
                // A write failure is logged and reported to the user; nothing is thrown to the
                // caller.
                try
                {
                    // Goes through NotesText, so blank notes are saved as an empty string.
                    mb.WriteString(NotesText);
                    mb.Dump(fileSave);
                }
                catch (Exception exc)
                {
                    CLogger.Log.Error(exc);
                    MessageBox.Show(
                        "Failed to save file",
                        "Save Text As File",
                        MessageBoxButton.OK,
                        MessageBoxImage.Error);
                }
            }


        }

        private void UserControl_GotFocus(object sender, RoutedEventArgs e)
        {
            ctlNotesTextBox.Focus();
            // Marking the event handled stops it bubbling further after focus is moved to the text
            // box.
            e.Handled = true;
        }
    }
}
