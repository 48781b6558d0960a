/*
 * Static WinForms helpers for switching the mouse pointer, showing message boxes, working with
 * CheckedListBox items and finding child controls of one exact type. Every message box goes
 * through ShowMessageBox or ShowQuestionBox. By default these lay the text out right to left, and
 * they use Application.ProductName when no title is given. The list helpers walk Items by index
 * and compare each item's ToString text against a case-insensitive regex.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace EvdaRex.Classes
{
    public class FormUtils
    {
        /// <summary>
        /// Call SetMousePointerNormal once the long operation ends to put the default pointer back.
        /// </summary>
        public static void SetMousePointerWorking()
        {
            Cursor.Current = Cursors.WaitCursor;
        }

        public static void SetMousePointerNormal()
        {
            Cursor.Current = Cursors.Default;
        }

        /// <summary>
        /// Only ex.Message is shown, so the stack trace and inner exceptions are left out, and the
        /// layout is always right to left.
        /// </summary>
        public static void ShowErrorBox(Exception ex, string title = "")
        {
            ShowErrorBox(ex.Message, title, true);
        }

        public static void ShowErrorBox(string text, string title = "", bool rtl = true)
        {
            ShowMessageBox(text, title, MessageBoxIcon.Hand, rtl);
        }

        public static void ShowExclamationBox(string text, string title = "", bool rtl = true)
        {
            ShowMessageBox(text, title, MessageBoxIcon.Exclamation, rtl);
        }

        /// <summary>
        /// With rtl set, RightAlign and RtlReading are combined so the text is both right-aligned
        /// and read right to left.
        /// </summary>
        public static void ShowMessageBox(string text, string title = "", MessageBoxIcon icon = MessageBoxIcon.Asterisk, bool rtl = true)
        {
            if (String.IsNullOrEmpty(title))
                title = Application.ProductName;

            if (rtl)
                MessageBox.Show(text, title, MessageBoxButtons.OK, icon, MessageBoxDefaultButton.Button1,
                    MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading);
            else
                MessageBox.Show(text, title, MessageBoxButtons.OK, icon, MessageBoxDefaultButton.Button1);
        }

        /// <summary>
        /// Button1 (Yes) is the default, so pressing Enter answers yes, and the method returns true
        /// only for a Yes result.
        /// </summary>
        public static bool ShowQuestionBox(string text, string title = "", MessageBoxIcon icon = MessageBoxIcon.Question, bool rtl = true)
        {
            DialogResult result = DialogResult.None;
            if (String.IsNullOrEmpty(title))
                title = Application.ProductName;

            if (rtl)
                result = MessageBox.Show(text, title, MessageBoxButtons.YesNo, icon, MessageBoxDefaultButton.Button1,
                    MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading);
            else
                result = MessageBox.Show(text, title, MessageBoxButtons.YesNo, icon, MessageBoxDefaultButton.Button1);

            return result == DialogResult.Yes;
        }

        public static void CheckListBox(CheckedListBox list, bool check)
        {
            for (int i = 0; i < list.Items.Count; i++)
                list.SetItemChecked(i, check);
        }

        /// <summary>
        /// Regex.Match is unanchored, so the pattern can match anywhere in the item text. For
        /// example, with checked "a.pdf", unchecked "b.PDF" and checked "c.txt", the pattern
        /// "\.pdf$" gives 1.
        /// </summary>
        public static int GetTotal(CheckedListBox list, string pattern)
        {
            int total = 0;
            for (int i = 0; i < list.Items.Count; i++)
            {
                string item = list.Items[i].ToString();
                Match match = Regex.Match(item, pattern, RegexOptions.IgnoreCase);
                if (match.Success && list.GetItemCheckState(i) == CheckState.Checked)
                    total++;
            }
            return total;
        }

        /// <summary>
        /// Only matching items change, and all other items keep their current check state.
        /// </summary>
        public static void CheckListBox(CheckedListBox list, bool check, string pattern)
        {
            for (int i = 0; i < list.Items.Count; i++)
            {
                string item = list.Items[i].ToString();
                Match match = Regex.Match(item, pattern, RegexOptions.IgnoreCase);
                if (match.Success)
                    list.SetItemChecked(i, check);
            }
        }

        /// <summary>
        /// Only CheckState.Checked is counted, so Indeterminate items are left out.
        /// </summary>
        public static int GetTotalChecked(CheckedListBox list)
        {
            int total = 0;
            for (int i = 0; i < list.Items.Count; i++)
                if (list.GetItemCheckState(i) == CheckState.Checked)
                    total++;
            return total;
        }

        public static void SelectList(CheckedListBox list, bool selected)
        {
            if (list == null)
                return;
            for (int i = 0; i < list.Items.Count; i++)
                list.SetSelected(i, selected);
        }

        /// <summary>
        /// Returns true when the combo text contains any entry as a substring, using
        /// culture-sensitive IndexOf. A null combo or an empty list gives false.
        /// </summary>
        public static bool ComboIndexOf(ComboBox combo, List<string> list)
        {
            if (combo == null)
                return false;

            string text = combo.Text;
            foreach (string item in list)
                if (text.IndexOf(item) >= 0)
                    return true;
            return false;
        }

        /// <summary>
        /// Returns the ToString text of each Checked item, in list order.
        /// </summary>
        public static List<string> GetCheckedItems(CheckedListBox list)
        {
            List<string> items = new List<string>();
            for (int i = 0; i < list.Items.Count; i++)
                if (list.GetItemCheckState(i) == CheckState.Checked)
                    items.Add(list.Items[i].ToString());
            return items;
        }

        /// <summary>
        /// Returns descendants of control, but not control itself, whose runtime type equals type
        /// exactly, so subclasses are excluded. Each child's subtree comes before the direct
        /// children, and the query is evaluated lazily when enumerated.
        /// </summary>
        public static IEnumerable<Control> GetAll(Control control, Type type)
        {
            IEnumerable<Control> controls = control.Controls.Cast<Control>();
            return controls.SelectMany(ctrl => GetAll(ctrl, type))
                           .Concat(controls)
                           .Where(c => c.GetType() == type);
        }
    }
}
