/*
 * A property-grid type editor that asks for drop-down editing. When given a provider it looks up
 * the Windows Forms editor service, then hands the value back unchanged.
 */
using System;
using System.ComponentModel.Design;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace TE
{
    public class ScriptTextEditorController : UITypeEditor
    {
        private IWindowsFormsEditorService editorService;

        public override System.Drawing.Design.UITypeEditorEditStyle GetEditStyle(System.ComponentModel.ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.DropDown;
        }
        public override object EditValue(System.ComponentModel.ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            if (provider != null)
            {
                // Access the Windows Forms editor service.
                editorService = provider.GetService(
                    typeof(IWindowsFormsEditorService)) as IWindowsFormsEditorService;
            }
            return value;
        }

        public override bool GetPaintValueSupported(System.ComponentModel.ITypeDescriptorContext context)
        {
            return false;
        }
        /// <summary>
        /// Casts the value to ColorF and outlines the bounds with a 6-pixel pen of that colour.
        /// GetPaintValueSupported returns false, so the property grid does not ask for this
        /// painting.
        /// </summary>
        public override void PaintValue(PaintValueEventArgs e)
        {
            ColorF color = (ColorF)e.Value;
            using (Pen p = new Pen(color.ToColor(), 6))
            {
                e.Graphics.DrawRectangle(p, e.Bounds);
            }
        }
    }
}
