/*
 * Builds a button whose content is a one-row, two-column grid: an AccessText label in a stretching
 * left column and a TextBlock for the shortcut text in an auto-sized right column. Four dependency
 * properties, FontFamilyButton, TextButton, TextGesture and WidthGesture, each copy their value
 * into one of these inner elements through a change callback. The constructor creates both
 * elements before any property can change, which the callbacks rely on because they dereference
 * them without a check.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Markup;

namespace lorsadex.controls
{
    /// <summary>
    /// Command Control with a button and the shortcut.
    /// </summary>
    public class CctlButtonCommand : Button
    {
        /// <summary>
        /// gridColumn is post-incremented after each placement, so the label lands in column 0 and
        /// the gesture in column 1, matching the order in which the two ColumnDefinitionX calls
        /// append columns.
        /// </summary>
        public CctlButtonCommand()
        {
            CctlBaseGrid grid = new CctlBaseGrid();
            int gridColumn = 0;

            // The Star column takes whatever width the Auto column leaves, so a long label is
            // squeezed before the shortcut text is.
            grid.ColumnDefinitionX(GridUnitType.Star, 1);
            // AccessText treats an underscore in its text as an access-key marker, so "_Save"
            // shows Save with S as the key.
            ctlTextButton = new AccessText();
            grid.AddSiteElement(ctlTextButton, 0, gridColumn++);
            this.ctlTextButton.TextAlignment = TextAlignment.Left;
            this.ctlTextButton.VerticalAlignment = VerticalAlignment.Center;
            this.ctlTextButton.Margin = new Thickness(0);

            // The Auto column sizes to ctlTextGesture, whose Width comes from WidthGesture, so
            // buttons with the same WidthGesture line up their shortcut text.
            grid.ColumnDefinitionX(GridUnitType.Auto, 1);
            ctlTextGesture = new TextBlock();
            grid.AddSiteElement(ctlTextGesture, 0, gridColumn++);
            this.ctlTextGesture.TextAlignment = TextAlignment.Left;
            this.ctlTextGesture.VerticalAlignment = VerticalAlignment.Center;
            this.ctlTextGesture.Margin = new Thickness(5, 0, 0, 0);
            this.ctlTextGesture.FontSize = 18;

            grid.RowDefinitionX(GridUnitType.Auto, 1);
            this.Content = grid;

            // Stretch lets the grid fill the button's width so the Star column pushes the shortcut
            // text to the right edge; otherwise the grid would shrink to its content.
            this.HorizontalContentAlignment = HorizontalAlignment.Stretch;
        }
        private void CctlButtonCommand_Loaded(object sender, RoutedEventArgs e)
        {
            ButtonBase parent = this.Parent as ButtonBase;
            if (parent != null)
            {
                parent.HorizontalContentAlignment = HorizontalAlignment.Stretch;
                ctlTextButton.FontSize = parent.FontSize;
            }
        }

        #region Text Controls
        /// <summary>
        /// Public getters with private setters let callers adjust the inner elements but not
        /// replace them; the property callbacks depend on these references staying fixed.
        /// </summary>
        public AccessText ctlTextButton { get; private set; }
        public TextBlock ctlTextGesture { get; private set; }
        #endregion

        #region FontFamilyButton Dependency Property

        public FontFamily FontFamilyButton
        { 
            get { return (FontFamily)GetValue(FontFamilyButtonProperty); } 
            set { SetValue(FontFamilyButtonProperty, value); }
        }
        /// <summary>
        /// Change callbacks run only when the value changes, so this default does not reach
        /// ctlTextButton until FontFamilyButton is set to another value.
        /// </summary>
        public static readonly DependencyProperty FontFamilyButtonProperty =
            DependencyProperty.Register("FontFamilyButton", typeof(FontFamily), typeof(CctlButtonCommand),
                new PropertyMetadata(new FontFamily("Segoe UI Emoji, Calibri, Arial"), new PropertyChangedCallback(FontFamilyButtonPropertyChanged)));
        static void FontFamilyButtonPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            CctlButtonCommand instance = source as CctlButtonCommand;
            if (instance != null)
            {
                instance.ctlTextButton.FontFamily = instance.FontFamilyButton;
            }
        }
        #endregion

        #region TextButton Dependency Property
        public string TextButton
        { 
            get { return (string)GetValue(TextButtonProperty); } 
            // Null, empty or whitespace is stored as "", so this setter never stores null;
            // bindings and direct SetValue calls bypass this wrapper and its check.
            set { SetValue(TextButtonProperty, string.IsNullOrWhiteSpace(value) ? "" : value); }
        }
        public static readonly DependencyProperty TextButtonProperty =
            DependencyProperty.Register("TextButton", typeof(string), typeof(CctlButtonCommand), 
                new PropertyMetadata("", new PropertyChangedCallback(TextButtonPropertyChanged)));
        static void TextButtonPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            CctlButtonCommand instance = source as CctlButtonCommand;
            if (instance != null)
            {
                instance.ctlTextButton.Text = instance.TextButton;
            }
        }
        #endregion

        #region TextGesture Dependency Property
        public string TextGesture
        { 
            get { return (string)GetValue(TextGestureProperty); } 
            set { SetValue(TextGestureProperty, value); }
        }
        public static readonly DependencyProperty TextGestureProperty =
            DependencyProperty.Register("TextGesture", typeof(string), typeof(CctlButtonCommand), 
                new PropertyMetadata("", new PropertyChangedCallback(TextGesturePropertyChanged)));
        static void TextGesturePropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            CctlButtonCommand instance = source as CctlButtonCommand;
            if (instance != null)
            {
                instance.ctlTextGesture.Text = instance.TextGesture;
            }
        }
        #endregion

        #region WidthGesture Dependency Property
        public int WidthGesture
        { 
            get { return (int)GetValue(WidthGestureProperty); } 
            set { SetValue(WidthGestureProperty, value); }
        }
        /// <summary>
        /// The int value is assigned to the TextBlock's double Width; as with FontFamilyButton, the
        /// default of 90 is copied only once a different value is set.
        /// </summary>
        public static readonly DependencyProperty WidthGestureProperty =
            DependencyProperty.Register("WidthGesture", typeof(int), typeof(CctlButtonCommand), 
                new PropertyMetadata(90, new PropertyChangedCallback(WidthGesturePropertyChanged)));
        static void WidthGesturePropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            CctlButtonCommand instance = source as CctlButtonCommand;
            if (instance != null)
            {
                instance.ctlTextGesture.Width = instance.WidthGesture;
            }
        }
        #endregion
    }
}
