#region Using Directives

using System;

#endregion

namespace TE
{
    public static class DoorMapIconProvider
    {
        #region Static Fields
        static Type type;
        #endregion

        #region Static Methods

        #region Public
        /// <param name="type">Type of class you want to use for showing door icons on visualized doors.</param>
        public static void SetIconType(Type type)
        {
            DoorMapIconProvider.type = type;
        }
        #endregion
        #region Internal
        internal static IMapRenderableObject GetDoorIcon()
        {
            if (type != null)
            {
                return (IMapRenderableObject)Activator.CreateInstance(type);
            }
            return null;
        }
        #endregion
        #endregion
    }
}
