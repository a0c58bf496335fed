/*
 * Lets callers remove an entity without a null check; a null entity is ignored.
 */
using System.Collections.Generic;
using AdvanceMath;

namespace TE
{
    public static class EntityExtensions
    {
        public static void RemoveIfIsNotNull(this Entity entity)
        {
            if (entity != null)
            {
                entity.Remove();
            }
        }
    }
}
