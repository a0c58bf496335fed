/*
 * Orders lights by their Z position, smallest first. A light compared with itself gives 0.
 */
using System;
using System.Collections.Generic;

namespace TE.OpenGL
{
    public class LightSorter : IComparer<Light>
    {
        int IComparer<Light>.Compare(Light a, Light b)
        {
            if (a.Equals(b)) //suomi: sama sama, ei järjestelyä
            {
                return 0;
            }

            int ZDiff = a.Position.Z.CompareTo(b.Position.Z);

            if (ZDiff != 0)
            {
                return ZDiff;
            }

            // When the Z values are equal, -1 is returned and a is put first.
            return -1;
        }

    }
}
