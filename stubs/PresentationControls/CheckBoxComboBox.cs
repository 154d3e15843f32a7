using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace PresentationControls
{
    /// <summary>
    /// Stand-in for the third-party CheckBoxComboBox control (a combo box whose list has a check box
    /// per item), with the members 006 ClientGenerator's Printers page uses. The list opens as a
    /// drop-down of check boxes, one per item of Items in their order; the box shows the checked
    /// items' texts joined by ", ", which is also its Text.
    /// </summary>
    public class CheckBoxComboBox : ComboBox
    {
        readonly List<CheckBoxComboBoxItem> _checkBoxItems = new List<CheckBoxComboBoxItem>();
        readonly ToolStripDropDown _popup = new ToolStripDropDown { AutoSize = true, Padding = Padding.Empty };
        readonly FlowLayoutPanel _list = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, WrapContents = false, AutoSize = true, AutoScroll = true, BackColor = SystemColors.Window };

        public CheckBoxComboBox()
        {
            DrawMode = DrawMode.OwnerDrawFixed;
            _popup.Items.Add(new ToolStripControlHost(_list) { Padding = Padding.Empty, Margin = Padding.Empty, AutoSize = true });
        }

        /// <summary>The look of the check boxes in the list.</summary>
        public CheckBoxProperties CheckBoxProperties { get; set; } = new CheckBoxProperties();

        /// <summary>The member of a data-bound item shown for it in the list (not used for plain items).</summary>
        public string DisplayMemberSingleItem { get; set; } = "";

        /// <summary>Raised when an item is checked or unchecked, with the item as sender.</summary>
        public event EventHandler CheckBoxCheckedChanged;

        /// <summary>One check box item for each of Items, in the same order.</summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IList<CheckBoxComboBoxItem> CheckBoxItems
        {
            get
            {
                if (_checkBoxItems.Count != Items.Count || _checkBoxItems.Where((item, i) => item.ComboBoxItem != Items[i]).Any())
                {
                    _checkBoxItems.Clear();
                    _list.Controls.Clear();
                    foreach (object comboBoxItem in Items)
                    {
                        var item = new CheckBoxComboBoxItem(comboBoxItem) { ForeColor = CheckBoxProperties.ForeColor, Font = Font, AutoSize = true };
                        item.CheckedChanged += (sender, e) =>
                        {
                            Invalidate();
                            CheckBoxCheckedChanged?.Invoke(sender, e);
                        };
                        _checkBoxItems.Add(item);
                        _list.Controls.Add(item);
                    }
                }
                return _checkBoxItems.AsReadOnly();
            }
        }

        /// <summary>The checked items' texts, e.g. "C:, D:".</summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override string Text
        {
            get { return string.Join(", ", CheckBoxItems.Where(item => item.Checked).Select(item => item.Text)); }
            set { }
        }

        protected override void OnDropDown(EventArgs e)
        {
            base.OnDropDown(e);
            // The list of check boxes opens in place of the combo box's own list.
            BeginInvoke((Action)(() => DroppedDown = false));
            _list.MaximumSize = new Size(0, Math.Max(DropDownHeight, ItemHeight * 4));
            _list.MinimumSize = new Size(Width, 0);
            if (CheckBoxItems.Count > 0)
                _popup.Show(this, 0, Height);
        }

        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            e.DrawBackground();
            string text = e.Index < 0 || (e.State & DrawItemState.ComboBoxEdit) != 0 ? Text : GetItemText(Items[e.Index]);
            TextRenderer.DrawText(e.Graphics, text, Font, e.Bounds, Enabled ? ForeColor : SystemColors.GrayText, TextFormatFlags.Left | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                _popup.Dispose();
            base.Dispose(disposing);
        }
    }

    /// <summary>An item of a <see cref="CheckBoxComboBox"/>: the check box shown for one of its Items.</summary>
    public class CheckBoxComboBoxItem : CheckBox
    {
        internal CheckBoxComboBoxItem(object comboBoxItem)
        {
            ComboBoxItem = comboBoxItem;
            Text = Convert.ToString(comboBoxItem);
        }

        /// <summary>The item of the combo box's Items this check box stands for.</summary>
        public object ComboBoxItem { get; }
    }

    /// <summary>The look of the check boxes of a <see cref="CheckBoxComboBox"/>.</summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class CheckBoxProperties
    {
        public Color ForeColor { get; set; } = SystemColors.ControlText;
    }
}
