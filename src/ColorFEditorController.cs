/*
 * Property-grid editor for ColorF values: it reports a drop-down edit style and paints each value
 * as a coloured outline in the grid's preview box. EditValue stores the editor service from the
 * provider and hands back the value it was given.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Design;
using System.Drawing.Drawing2D;
using System.Windows.Forms.Design;
using System.ComponentModel.Design;

namespace TE
{
    public class ColorFEditorController : UITypeEditor
    {
        IWindowsFormsEditorService editorService;

        public override UITypeEditorEditStyle GetEditStyle(System.ComponentModel.ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.DropDown;
        }

        public override object EditValue(System.ComponentModel.ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            if (provider != null)
            {
                this.editorService = provider.GetService(typeof(IWindowsFormsEditorService)) as IWindowsFormsEditorService;
            }

            // The incoming value is returned untouched, so the property keeps what it had.
            return value;
        }

        public override bool GetPaintValueSupported(System.ComponentModel.ITypeDescriptorContext context)
        {
            return true;
        }

        public override void PaintValue(PaintValueEventArgs e)
        {
            ColorF coloraa = (ColorF)e.Value;

            // The cast above throws for a value that is not a ColorF. The 6-pixel pen is centred
            // on the bounds edge, so part of the stroke falls outside them.
            using (Pen p = new Pen(coloraa.ToColor(), 6))
            {
                e.Graphics.DrawRectangle(p, e.Bounds);
            }
        }
    }
}
