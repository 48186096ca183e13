using System;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;

namespace drabetia.share.utils
{
    public class CFormHelper
    {
        /// <summary>
        /// Hosts any control inside the panel so that it fills it, and turns a Form into a
        /// borderless child first, because a top-level form cannot be given a parent.
        /// </summary>
        public static void AddControlToPanel(Panel panel, Control control)
        {
            Form form = control as Form;
            if (form != null)
            {
                form.FormBorderStyle = FormBorderStyle.None;
                form.TopMost = false;
                form.TopLevel = false;
                // The panel scrolls once it shrinks below the form's minimum size, rather than
                // squeezing the form.
                panel.AutoScroll = true;
                panel.AutoScrollMinSize = control.MinimumSize;
            }

            control.Dock = DockStyle.Fill;
            control.Parent = panel;
            control.Show();

            panel.Controls.Add(control);
        }

        public static void AddControlToTabPage(TabPage tabPage, Control control)
        {
            Panel panel = new Panel();
            // TabPage derives from Panel, so this nests a fresh panel inside the tab page and then
            // the control inside that panel.
            AddControlToPanel(tabPage, panel);
            AddControlToPanel(panel, control);
        }

        public static TabPage CreateTabPage(TabControl tabControl, string name, string text, Control control)
        {
            // The size is read before docking, because Fill docking resizes the control; the tab
            // page then takes this original size.
            Size size = control.Size;
            TabPage tabPage = new TabPage();
            tabControl.TabPages.Add(tabPage);
            AddControlToTabPage(tabPage, control);
            tabPage.Name = name;
            tabPage.Padding = new Padding(3);
            tabPage.Size = size;
            tabPage.Text = text;
            tabPage.UseVisualStyleBackColor = true;
            return tabPage;
        }

        /// <summary>
        /// The percent argument is always overwritten by the larger of the width/1280 and
        /// height/1024 ratios, floored at 0.78, e.g. 1920x1080 gives 1.5 and 1.05, so 1.5.
        /// </summary>
        public static void ResizeControl(Control c, float percent)
        {
            float pw = SystemInformation.PrimaryMonitorSize.Width / (float)1280;
            float ph = SystemInformation.PrimaryMonitorSize.Height / (float)(1024);
            // At exactly 1280x1024 nothing is scaled, children included.
            if (ph == 1 && pw == 1)
            {
                return;
            }
            if (pw > ph)
            {
                percent = pw;
            }
            else
            {
                percent = ph;
            }

            if (percent < .78)
            {
                percent = 0.78f;
            }
            // Children are scaled first, then size, location and font of this control, so the
            // whole tree grows by one factor.
            if (c.Controls.Count > 0)
                foreach (Control c1 in c.Controls)
                    ResizeControl(c1, percent);

            c.Width = (int)Math.Ceiling((double)(c.Width * percent));
            c.Height = (int)Math.Ceiling((double)(c.Height * percent));
            c.Location = new Point((int)Math.Ceiling((double)(c.Location.X * percent)), (int)Math.Ceiling((double)(c.Location.Y * percent)));
            c.Font = new Font(c.Font.FontFamily.Name, c.Font.Size * percent, c.Font.Style);
        }
        public static void ResizeControl(Control c)
        {
            // The 0.8 start value is always replaced below; e.g. 1024x768 gives 0.8 and 0.75, so
            // 0.8. This overload does not recurse into children.
            float rescale = 0.8f;

            float pw = SystemInformation.PrimaryMonitorSize.Width / (float)1280;
            float ph = SystemInformation.PrimaryMonitorSize.Height / (float)(1024);
            if (pw > ph)
            {
                rescale = pw;
            }
            else
            {
                rescale = ph;
            }

            if (rescale < .78)
            {
                rescale = 0.78f;
            }

            // Flags ToString lists the set values in this order when all four anchors are set, and
            // such controls keep their size.
            if (c.Anchor.ToString() != "Top, Bottom, Left, Right")
                c.Size = new Size((int)Math.Ceiling((double)(c.Width * rescale)), (int)Math.Ceiling((double)(c.Height * rescale)));

            c.Location = new Point((int)Math.Ceiling((double)(c.Location.X * rescale)), c.Location.Y);

            // Bottom-anchored controls keep their Y position.
            if (!c.Anchor.ToString().Contains("Bottom"))
                c.Location = new Point(c.Location.X, (int)Math.Ceiling((double)(c.Location.Y * rescale)));

            c.Font = new Font(c.Font.FontFamily.Name, c.Font.Size * rescale, c.Font.Style);


        }
    }
}
