namespace TE
{
    public static class GuiManager
    {
        /// <summary>
        /// Hold the style of all the gui controls at the start of the program
        /// </summary>
        public static GuiStyle CurrentGuiStyle { get; set; }

        /// <summary>
        /// Gets or sets the currently focused Gui widget.
        /// </summary>
        public static GuiWidget FocusedWidget { get; private set; }

        /// <summary>
        /// Specifies whether the gui widgets are enabled.
        /// </summary>
        static bool areWidgetsEnabled = false;

        /// <summary>
        /// Initializes GuiManager.
        /// </summary>
        public static void Init()
        {
            CurrentGuiStyle = new GuiStyleTransparentDark();
        }


        /// <summary>
        /// Sets the currently focused Gui widget.
        /// </summary>
        /// <param name="gui">the Gui widget to be focused</param>
        internal static void SetWidgetAsFocused(GuiWidget widget)
        {
            FocusedWidget = widget;
        }

        /// <summary>
        /// Check if widget has/can have a focus
        /// </summary>
        /// <param name="widget"></param>
        /// <returns>returns True if widget can get focus.</returns>
        public static bool CanWidgetGetFocus(GuiWidget widget)
        {
            if (FocusedWidget == null || !FocusedWidget.IsWidgetEnabled)
                return true;

            if (FocusedWidget.IsRemoved)
            {
                FocusedWidget = null;
                return true;
            }

            if (FocusedWidget is GuiContainer)
            {
                if (widget.Parent == FocusedWidget || (FocusedWidget as GuiContainer).ReleasesFocusEasily)
                    return true;
            }

            else
            {
                if (FocusedWidget == widget)
                    return true;

                if (FocusedWidget.Parent == widget.Parent)
                {
                    return true;
                }
            }

            return false;
        }


        /// <summary>
        /// Check if the specified widget is the focused widget.
        /// </summary>
        /// <param name="widget">the gui widget to be checked</param>
        /// <returns>true if the specified widget is the focused widget</returns>
        internal static bool IsWidgetFocused(GuiWidget widget)
        {
            return FocusedWidget == widget;
        }


        /// <summary>
        /// Releases the currently focused Gui widget.
        /// </summary>
        public static void ReleaseWidgetFocus()
        {
            FocusedWidget = null;
        }

        /// <summary>
        /// Each gui widget has its own isWidgetEnabled property which can be toggled by the user.
        /// This method is for disabling all the gui-widgets.
        /// </summary>
        public static bool AreWidgetsEnabled
        {
            get { return areWidgetsEnabled; }
            set { areWidgetsEnabled = value; }
        }
    }
}
