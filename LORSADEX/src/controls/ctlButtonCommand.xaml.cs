/*
 * User control meant to sit inside a button, showing a command's text and its key gesture text.
 * Loaded queues LoadComplete at Background priority. LoadComplete then fills TextButton and
 * TextGesture from the parent button's RoutedUICommand when they are blank, and falls back to
 * TextButtonDefault and TextGestureDefault. It also copies the parent's font size, stretches the
 * button content and can focus the button. A property-changed callback pushes each TextButton
 * change into the inner ctrlButton element.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace lorsadex.controls
{
    public partial class ctlButtonCommand : UserControl
    {
        //-------------------------------------------

        //-----------------------------------------------
        #region dependency_properties
        //-----------------------------------------------
        public static readonly DependencyProperty FontFamilyButtonProperty =
            DependencyProperty.Register("FontFamilyButton",
              typeof(FontFamily),
              typeof(ctlButtonCommand),
             new PropertyMetadata(new FontFamily("Segoe UI Emoji, Calibri, Arial")));
        //----------------
        public static readonly DependencyProperty TextButtonProperty =
            DependencyProperty.Register("TextButton",
                                        typeof(string),
                                        typeof(ctlButtonCommand),
                                        new PropertyMetadata("",new PropertyChangedCallback(TextButtonPropertyChanged)));

        //----------------
        public static readonly DependencyProperty TextGestureProperty =
            DependencyProperty.Register("TextGesture",
                                        typeof(string),
                                        typeof(ctlButtonCommand),
                                        new PropertyMetadata(""));
        //---------------------
        public static readonly DependencyProperty WidthGestureProperty =
            DependencyProperty.Register("WidthGesture",
                                        typeof(int),
                                        typeof(ctlButtonCommand),
                                        new PropertyMetadata(90));

        #endregion //dependency properties

        //-----------------------------------------------
        #region public_properties
        //-----------------------------------------------
        public FontFamily FontFamilyButton
        {
            get{return (FontFamily)GetValue(FontFamilyButtonProperty); }
            set{SetValue(FontFamilyButtonProperty, value); }
        }
        //-------------------
        public string  TextButton
        {
            get { return (string)GetValue(TextButtonProperty); }
            // Null or whitespace text is stored as an empty string when set through this property.
            set { SetValue(TextButtonProperty, String.IsNullOrWhiteSpace(value)?"":value); }
        }
        /// <summary>
        /// Runs only when the stored value actually changes, and copies it into the inner
        /// ctrlButton element.
        /// </summary>
        private static void TextButtonPropertyChanged(DependencyObject source,DependencyPropertyChangedEventArgs e)
        {
            ctlButtonCommand me = source as ctlButtonCommand;
            if (me != null)
            {
                me.ctrlButton.Text = me.TextButton;
            }
        }
        //---------------------
        public string TextButtonDefault { get; set; }

        //-------------------
        public string TextGesture
        {
            get { return (string)GetValue(TextGestureProperty); }
            set { SetValue(TextGestureProperty, value); }
        }
        //--------------------
        public int WidthGesture
        {
            get { return (int)GetValue(WidthGestureProperty); }
            set { SetValue(WidthGestureProperty, value); }
        }
        //--------------------
        public string TextGestureDefault { get; set; }
        //--------------------
        public bool ForceFocus { get; set; }
        #endregion //public_properties

        //----------------------------------
        public static string ExtractInputGester(RoutedUICommand cmd)
        {
            // Joins the display strings of the command's KeyGesture entries with ", ", skipping
            // other gesture types and blank display strings. Gestures Ctrl+S and F2 give "Ctrl+S,
            // F2"; a null command or no key gestures gives "".
            string strOut = "";
            //display key gestures
            if(cmd != null)
            {
                foreach(InputGesture inputGesture in cmd.InputGestures)
                {
                    KeyGesture keyGesture = inputGesture as KeyGesture;
                    if(keyGesture != null)
                    {
                        string strKey        = String.IsNullOrWhiteSpace(keyGesture.DisplayString) ? "" : keyGesture.DisplayString;
                        string strToAdd      = strKey;
                        if (!String.IsNullOrWhiteSpace(strToAdd))
                        {
                            // The separator is added only after something is already in strOut, so
                            // the result never starts with a comma.
                            if(!String.IsNullOrWhiteSpace(strOut))
                            {
                                strOut += ", ";
                            }
                            strOut += strToAdd;
                        }
                    }
                }
            }

            return strOut;
        }
        //-------------------------------------------
        #region button-user_control
        //-------------------------------------------
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if(FontFamilyButton == null)
            {
                FontFamilyButton = null;
            }
            // Background priority runs LoadComplete after work queued at higher dispatcher
            // priorities, such as the rest of loading and data binding.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new LoadDelegate(LoadComplete));
        }
        //---------------------------------------------
        private delegate void LoadDelegate();
        //----------------------------
        private void LoadComplete()
        {
            // Only a ButtonBase that is this control's direct logical parent is used, such as a
            // Button whose Content is this control. Otherwise the command lookup, font copy and
            // focus are skipped and only the defaults apply.
            ButtonBase btn = this.Parent as ButtonBase;
            if (btn != null)
            {
                if(btn.Command != null)
                {
                    RoutedUICommand cmd =  btn.Command as RoutedUICommand;
                    if (cmd != null)
                    {
                        // Text already given to the control takes precedence over the command's
                        // Text.
                        if (String.IsNullOrWhiteSpace(TextButton))
                        {
                            TextButton = cmd.Text;
                        }

                        //display key gestures
                        string text = ExtractInputGester(cmd);

                        // Same precedence for the gesture text: a value already set is kept.
                        if (String.IsNullOrWhiteSpace(TextGesture))
                        {
                            TextGesture = text;
                        }
                        
                    }
                }

            }

            // The defaults are a last resort, applied after the command-derived text. A button
            // without a RoutedUICommand shows TextButtonDefault.
            if (String.IsNullOrWhiteSpace(TextButton))
            {
                TextButton = TextButtonDefault;
            }
            if (String.IsNullOrWhiteSpace(TextGesture))
            {
                TextGesture = TextGestureDefault;
            }
            
            
            if (btn != null)
            {
                // The button text follows the parent button's font size, while the gesture text is
                // fixed at 18.
                ctrlButton.FontSize = btn.FontSize;
                ctrlGesture.FontSize = 18;
                // Stretch lets this control fill the button's width rather than being centered in
                // it.
                btn.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch;

                // ForceFocus is read only here, so it must be set before this deferred step runs.
                if (ForceFocus)
                {
                    btn.Focus();
                }
            }

        }
        #endregion button-user_control
        //------------------------------------------------------------

        //------------------------------------
        public ctlButtonCommand()
        {
            InitializeComponent();
        }
    }
}
