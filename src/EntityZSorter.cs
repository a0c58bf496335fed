using AdvanceMath;
using System;
using System.Collections.Generic;

namespace TE
{
    /// <summary>
    /// A Class capable of a fast sort Entities by Z value.
    /// </summary>
    public class EntityZSorter : IComparer<Entity>
    {
        public EntityZSorter()
        {
        }

        int IComparer<Entity>.Compare(Entity a, Entity b)
        {
            if (Object.ReferenceEquals(a, b))
                return 0;

            int sign = Math.Sign(b.Position.Z - a.Position.Z);
            if (sign != 0)
                return sign;

            return -1;
        }
    }

}
