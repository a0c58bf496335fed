using System;
using System.Drawing.Design;
using System.Windows.Forms.Design;

namespace TE
{
    public class EditorNames
    {
        public const string EDITOR_MULTILINE = "System.ComponentModel.Design.MultilineStringEditor, System.Design, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a";
    }
}
